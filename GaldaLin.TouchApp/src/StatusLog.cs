namespace GaldaLin.TouchApp
{
    /// <summary>
    /// Status log.
    /// </summary>
    public class StatusLog
	{
		/// <summary>
		/// Gets or sets the URL.
		/// </summary>
		/// <value>The URL.</value>
		public string Url { get; set;}

		/// <summary>
		/// Gets or sets the status code.
		/// </summary>
		/// <value>The status code.</value>
		public string StatusCode { get; set;}

		/// <summary>
		/// Gets or sets the status message.
		/// </summary>
		/// <value>The status message.</value>
		public string StatusMessage { get; set; }

		public StatusLog() { }

		/// <summary>
		/// All three values are stored as given, with no validation.
		/// </summary>
		public StatusLog(string url, string statusCode, string statusMsg)
		{
			Url = url;
			StatusCode = statusCode;
			StatusMessage = statusMsg;
		}
	}
}

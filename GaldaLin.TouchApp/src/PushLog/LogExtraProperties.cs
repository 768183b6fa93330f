namespace GaldaLin.TouchApp.PushLog
{
	/// <summary>
	/// An object that can be serialized to and from JSON and will deserialized the string extra properties of a push notification.
	/// </summary>
	public class LogExtraProperties
	{
		/// <summary>
		/// Set by JSON deserialisation from the notification's extra properties. Missing keys leave
		/// the default false.
		/// </summary>
		public bool IsExternal { get; set; }
		public bool IsPreview { get; set; }

		/// <summary>
		/// A URL based path to an icon
		/// </summary>
		/// <value>The media image.</value>
		public string MediaImage { get; set; }
	}
}

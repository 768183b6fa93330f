using System;
using SQLite;

namespace GaldaLin.TouchApp.PushLog
{
	/// <summary>
	/// Row for a stored push notification, mapped to a table by SQLite-net. Id is the primary key
	/// but is not auto-incremented, so the caller must supply a unique value.
	/// </summary>
	public class Logs
	{
		/// <summary>
		/// Unique identifier, used as the primary key.
		/// </summary>
		/// <value>The identifier.</value>
		[PrimaryKey] public int Id { get; set; }

		/// <summary>
		/// Gets or sets the application identifier.
		/// </summary>
		/// <value>The application identifier.</value>
		public int ApplicationId { get; set; }

		/// <summary>
		/// Gets or sets the title.
		/// </summary>
		/// <value>The title.</value>
		public string Title { get; set; }

		/// <summary>
		/// Gets or sets the URL.
		/// </summary>
		/// <value>The URL.</value>
		public string Url { get; set; }

		/// <summary>
		/// Gets or sets the page URL.
		/// </summary>
		/// <value>The page URL.</value>
		public string PageUrl { get; set; }

		/// <summary>
		/// Gets or sets the message.
		/// </summary>
		/// <value>The message.</value>
		public string Message { get; set; }

		/// <summary>
		/// A collection of data that the host will send with the notification.
		/// </summary>
		/// <value>The data.</value>
		public string Data { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is read.
		/// </summary>
		/// <value><c>true</c> if this instance is read; otherwise, <c>false</c>.</value>
		public bool IsRead { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is deleted.
		/// </summary>
		/// <value><c>true</c> if this instance is deleted; otherwise, <c>false</c>.</value>
		public bool IsDeleted { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is tenant.
		/// </summary>
		/// <value><c>true</c> if this instance is tenant; otherwise, <c>false</c>.</value>
		public bool IsTenant { get; set; }

		/// <summary>
		/// Gets or sets the date sent.
		/// </summary>
		/// <value>The date sent.</value>
		public DateTime DateSent { get; set; }
	}
}

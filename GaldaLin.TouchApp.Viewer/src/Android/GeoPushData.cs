using System;
using System.Xml.Serialization;
using Android.Util;
using Newtonsoft.Json;

namespace GaldaLin.TouchApp.Viewer.Android
{
	/// <summary>
	/// Short JSON keys keep the payload small; the properties map them back by JsonProperty, so
	/// renaming a property is safe but changing a key string breaks parsing.
	/// </summary>
	public class GeoPushData
	{
		public GeoPushData ()
		{
		}

		/// <summary>
		/// m = message
		/// </summary>
		/// <value>The message.</value>
		[JsonProperty("m")]
		public string Message { get; set;}

		/// <summary>
		/// r = Radius
		/// </summary>
		/// <value>The radius.</value>
		[JsonProperty("r")]
		public double Radius { get; set; }

		/// <summary>
		/// ln = Longitude
		/// </summary>
		/// <value>The longitude.</value>
		[JsonProperty("ln")]
		public double Longitude { get; set; }

		/// <summary>
		/// lt = Latitude
		/// </summary>
		/// <value>The latitude.</value>
		[JsonProperty("lt")]
		public double Latitude { get; set; }

		public static GeoPushData FromJson(string json)
		{
			// Only null is rejected here; malformed JSON still throws from the deserializer, and
			// the literal JSON "null" returns null.
			if (json == null)
			{
				throw new ArgumentNullException ("Geo json");
			}

			return JsonConvert.DeserializeObject<GeoPushData>(json);
		}

	}
}

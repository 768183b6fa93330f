using System;
using Newtonsoft.Json;

namespace GaldaLin.TouchApp.PushLog
{
	/// <summary>
	/// Class with common operations on the Json format.
	/// </summary>
	[Obsolete("This class was unnecessary, use Newtonsoft.Json.JsonConvert", true)]
	public class JsonUtility
	{
		/// <summary>
		/// Marked obsolete with error set to true, so any call fails at compile time.
		/// </summary>
		[Obsolete("This method simply called Newtonsoft.Json.JsonConvert.DeserializeObject, use it instead", true)]
		public static T Deserialize<T>(string jsonString)
		{
			return JsonConvert.DeserializeObject<T>(jsonString);
		}
	}
}

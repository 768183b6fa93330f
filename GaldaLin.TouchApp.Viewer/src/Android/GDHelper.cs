/*
 * Both helpers carry Conditional("GOOD_DYNAM"), so calls to them are dropped at compile time
 * unless the calling code defines that symbol; if a call does survive, the helper only logs a
 * warning.
 */
using Android.Content;
using Android.App;

namespace GaldaLin.TouchApp.Viewer.Android
{
	internal static class GDHelper
	{
		private const string TAG = "GDHelper";

		[System.Diagnostics.Conditional("GOOD_DYNAM")]
		public static void ActivityInit(Activity activity)
		{
			TraceLog.Warn(TAG, "Ignoring ActivityInit call, not compiled with GOOD_DYNAM. This shouldn't happen");
		}

		[System.Diagnostics.Conditional("GOOD_DYNAM")]
		public static void AppSetupGD()
		{
			TraceLog.Warn(TAG, "Ignoring AppSetupGD call, not compiled with GOOD_DYNAM. This shouldn't happen");
		}
	}
}

using Android.App;
using Android.Content;

namespace GaldaLin.TouchApp.Viewer.Android
{
    internal static class Shared
    {
        /// <summary>
        /// Shows a cancelable progress dialog with the given text.
        /// </summary>
        public static ProgressDialog CreateProgressDialog(Context context, string text)
        {
            var dialog = new ProgressDialog(context);
            dialog.SetMessage(text);
            dialog.SetCancelable(true);
            dialog.Show();
            return dialog;
        }
    }
}

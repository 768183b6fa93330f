/*
 * Adapters that turn Java-side callbacks into .NET events carrying a string in JSEventArgs.
 * JSCallback forwards the value it receives, and JSRunnable forwards the fixed string it was built
 * with.
 */
using System;

using Android.Webkit;

namespace GaldaLin.TouchApp.Viewer.Android
{
	/// <summary>
	/// JSCallback class handles the value callback of javascript.
	/// </summary>
    public class JSCallback : Java.Lang.Object, IValueCallback
    {
        public System.EventHandler<JSEventArgs> OnReceiveCallback;


        #region IValueCallback Implementation

        public void OnReceiveValue(Java.Lang.Object value)
        {
            // Expects a Java string; any other value type fails this cast.
            var res = (Java.Lang.String)value;

            if (OnReceiveCallback != null)
            {
                OnReceiveCallback(this, new JSEventArgs{Result = res.ToString()});
            }

        }

        #endregion
    }

	/// <summary>
	/// JSRunnable class handles the execution callback of the javascript.
	/// </summary>
    public class JSRunnable : Java.Lang.Object, Java.Lang.IRunnable
    {
        string value;
        public System.EventHandler<JSEventArgs> OnReceiveCallback;

        public JSRunnable(string val)
        {
            // Kept unchanged and passed to handlers on every Run.
            value = val;
        }

        #region IRunnable Implementation

        public void Run()
        {
            if (OnReceiveCallback != null)
            {
                OnReceiveCallback(this, new JSEventArgs { Result = value });
            }
        }

        #endregion
    }
}

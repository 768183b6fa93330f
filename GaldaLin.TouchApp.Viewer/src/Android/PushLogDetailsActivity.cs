/*
 * Shows one push-log entry chosen by the "id" extra, marks it read, and lets the user open its
 * link, share its message or delete it. The entry comes from AppCore.PushLogDB in OnCreate.
 * Marking it read or deleting it calls SetRefresh, which sets an Ok result so PushLogListActivity
 * reloads. A link either opens in another app through ActionView or goes back to MainActivity as a
 * "url" extra, chosen by IsExternal in the entry's JSON Data. OnStart sends the user to
 * DisabledAppActivity when the app is disabled.
 */
using System;

using Android.App;
using Android.Widget;
using Android.OS;
using Android.Content;
using Android.Net;

using GaldaLin.TouchApp.PushLog;

namespace GaldaLin.TouchApp.Viewer.Android
{
    /// <summary>
    /// PushLog Details Activity.
    /// </summary>
    [Activity(ParentActivity=typeof(PushLogListActivity))]
    public class PushLogDetailsActivity : Activity
    {
        const string TAG = "PushLogDetailsActivity";
        int id;
        Logs data;
        LogExtraProperties extra;
        string url = string.Empty;
        /// <summary>
        /// Called on Activity Create.
        /// </summary>
        /// <param name="bundle"></param>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.pushlog_details);
            // A missing extra yields -1, and the next check also turns away 0, so only positive
            // ids go on.
            id = Intent.GetIntExtra("id",-1);

            if(id <= 0)
            {
                TraceLog.Error(TAG, "Log Id '{0}' was less than 0", id);
                Finish(); 
                return;
            }

            data = AppCore.PushLogDB.Get(id);

            if(data == null)
            {
                TraceLog.Error(TAG, "Message '{0}' Could Not Be Found in PushLogDB", id);
                Toast.MakeText(this, "Message Could Not Be Found", ToastLength.Long).Show();
                Finish(); 
                return;
            }

            // The entry is written back only on its first view, and only then is the refresh
            // result set.
            if(!data.IsRead)
            {
                data.IsRead = true;
                AppCore.PushLogDB.Update(data);
                SetRefresh();
            }

            var Title = FindViewById<TextView>(Resource.Id.txtTitle);
            var Date = FindViewById<TextView>(Resource.Id.txtDate);
            var Cat = FindViewById<TextView>(Resource.Id.txtCatName);
            var Msg = FindViewById<TextView>(Resource.Id.txtMessage);
            var LinkView = FindViewById<Button>(Resource.Id.lnkView);
            var Back = FindViewById<Button>(Resource.Id.btnBackButton);
            var DeleteBtn = FindViewById<ImageButton>(Resource.Id.imgDelete);
            var ShareBtn = FindViewById<ImageButton>(Resource.Id.imgShare);

            // With no URL the link button is hidden and OpenUrl is never attached, so url stays
            // empty.
            if(string.IsNullOrEmpty(data.Url))
            {
                LinkView.Visibility = global::Android.Views.ViewStates.Gone;
            }
            else
            {
				url = data.Url;
                LinkView.Text = data.Url;
                LinkView.Click += OpenUrl;
            }

            // OpenUrl reads extra.IsExternal, so this must run before the link can be clicked.
            extra = Newtonsoft.Json.JsonConvert.DeserializeObject<LogExtraProperties>(data.Data);

            Title.Text = data.Title;
            Date.Text = data.DateSent.ToShortDateString();
            Cat.Text = "CATEGORY : NA";
            Msg.Text = data.Message;

            // Title.Layout exists only after a layout pass, so the ellipsis check waits for the
            // first global layout.
            Title.ViewTreeObserver.GlobalLayout += ellipsize;

            Back.Click += OnBackBtnPress;

            DeleteBtn.Click += Delete;
            ShareBtn.Click += Share;

        }

        /// <summary>
        /// Removes the title padding once the title is ellipsized.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event Args.</param>
        public void ellipsize(Object sender, EventArgs e)
        {
            var title = FindViewById<TextView>(Resource.Id.txtTitle);
            // Counts characters cut from the first line; any count above zero means the title was
            // ellipsized.
            if(title.Layout.GetEllipsisCount(0) > 0)
            {
                title.SetPadding(0, 0, 0, 0);
            }
            // Unsubscribing makes the check run once rather than on every later layout.
            title.ViewTreeObserver.GlobalLayout -= ellipsize;
        }

        protected override void OnStart()
        {
            base.OnStart();
            HandleDisabled();
        }

        /// <summary>
        /// Delete Button Clicked List Event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event Args.</param>
        public void Delete(Object sender, EventArgs e)
        {
            // With no store the button does nothing and the activity stays open.
            if(AppCore.PushLogDB == null){return;}
            AppCore.PushLogDB.MarkDeleted(id);
            SetRefresh();
            Finish();
        }
        /// <summary>
        /// Share button clicked Event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event Args.</param>
        public void Share(Object sender, EventArgs e)
        {
            // Sends the message body as plain text with an empty subject, started directly without
            // a chooser.
            var sendIntent = new Intent(Intent.ActionSend);
            sendIntent.SetType("text/plain");

            sendIntent.PutExtra(Intent.ExtraText, data.Message);
            sendIntent.PutExtra(Intent.ExtraSubject, string.Empty);
            StartActivity(sendIntent);
        }

        /// <summary>
        /// Sets the parent activity to Refresh.
        /// </summary>
        public void SetRefresh()
        {
            // PushLogListActivity reloads on any Ok result; the "action" extra is not read there.
            var intent = new Intent(this, typeof(PushLogListActivity));
            intent.PutExtra("action","refresh");
            SetResult(Result.Ok, intent);
        }

        public void OpenUrl(Object sender, EventArgs e)
        {
			if(!url.Contains(":")){
				url = "http://" + url;
			}
			if(extra.IsExternal)
			{
				// External links go to whatever app handles ActionView for the URI; if none
				// exists, a toast and a warning replace the crash.
				var uri = global::Android.Net.Uri.Parse(url);
				var intent = new Intent(Intent.ActionView, uri);

				try
				{
					StartActivity(intent);
				}
				catch (ActivityNotFoundException)
				{
					Toast.MakeText (this, "No Activity found to handle link", ToastLength.Long).Show();
					TraceLog.Warn(TAG,"Unable to find an activity to view:{0}", uri);
				}
			}
			else
			{
	            // In-app links reopen MainActivity with the URL. ClearTop drops the activities
	            // above an existing MainActivity, and this one also finishes itself.
	            var sendIntent = new Intent(this, typeof(MainActivity));
	            sendIntent.PutExtra("url",url);
	            sendIntent.AddFlags(ActivityFlags.ClearTop);

	            StartActivity(sendIntent);
	            this.Finish();
			}
        }

		public void OnBackBtnPress(Object sender, EventArgs e) 
		{
            // Returns the incoming intent, which holds "id" but no "url", with Ok, so the list
            // reloads without navigating.
            SetResult(Result.Ok, Intent);
			OnBackPressed(); 
		}

        /// <summary>
        /// Check the software if the software should be disabled.
        /// </summary>
        /// <returns><c>true</c>, if app should be disabled, <c>false</c> otherwise.</returns>
        private bool HandleDisabled()
        {
            // Canceled keeps the list from reloading as this activity closes.
            if (AppCore.IsDisabled)
            {
                Intent intent = new Intent(this, typeof(DisabledAppActivity));
                intent.AddFlags(ActivityFlags.NoUserAction);
                this.StartActivity(intent);
                SetResult(Result.Canceled);
                this.Finish();
                return true;
            }
            return false;
        }
    }
}

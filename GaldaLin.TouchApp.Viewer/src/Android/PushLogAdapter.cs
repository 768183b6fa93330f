/*
 * Binds a list of push log entries to list rows: each row shows the title, the message and the
 * short sent date, with a lighter teal background for unread entries than for read ones. AddLogs
 * appends to the held list, while RefreshLogs swaps in the given list; both then tell the view to
 * redraw.
 */
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using GaldaLin.TouchApp.PushLog;

namespace GaldaLin.TouchApp.Viewer.Android
{
#pragma warning disable 1591
    public class PushLogAdapter : BaseAdapter<Logs>
    {
        Activity _ctx;
        List<Logs> _logs;


        public PushLogAdapter(Activity ctx, List<Logs> logs)
            : base()
        {
            _ctx = ctx;
            _logs = logs;
        }

        #region implemented abstract members of BaseAdapter

        public override Logs this[int index]
        {
            get { return _logs[index]; }
        }

        public override int Count { get { return _logs.Count; } }

        public override long GetItemId(int position)
        {
            // Ids are plain positions, so an entry's id changes whenever the list is replaced or
            // reordered.
            return position;
        }

        #endregion

		public void AddLogs(List<Logs> logs)
		{
			_logs.AddRange(logs);
			NotifyDataSetChanged();
		}

		public void RefreshLogs(List<Logs> logs)
		{
			// The caller's list is held by reference, not copied, so later AddLogs calls grow that
			// same list.
			_logs = logs;
			NotifyDataSetChanged();
		}

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View itemView = convertView;

            // convertView is a recycled row; a new one is inflated only when none is offered, and
            // every field and the background are set each time because recycled rows keep old
            // values.
            if (itemView == null)
            {
                itemView = _ctx.LayoutInflater.Inflate(Resource.Layout.PushLogTemplate, parent, false);
            }

            var rowData = this[position];

            itemView.FindViewById<TextView>(Resource.Id.title).Text = rowData.Title;
            itemView.FindViewById<TextView>(Resource.Id.message).Text = rowData.Message;
            itemView.FindViewById<TextView>(Resource.Id.date_time).Text = rowData.DateSent.ToShortDateString();
            if (!rowData.IsRead)
            {
                itemView.FindViewById<RelativeLayout>(Resource.Id.secondary_container).SetBackgroundColor(Color.Rgb(0, 81, 81));
            }
            else
            {

                itemView.FindViewById<RelativeLayout>(Resource.Id.secondary_container).SetBackgroundColor(Color.Rgb(0, 63, 63));
            }
            return itemView;
        }
    }
}

// Stand-in for Android.Views and Android.Widget: the views that the app's layouts name, built from
// Resources/layout/*.axml, with the ids of the app's Resource class; gestures from MotionEvents.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Host;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public class View : Java.Lang.Object
    {
        public interface IOnTouchListener { bool OnTouch(View v, MotionEvent e); }

        public View(Context context) { Context = context; }
        public Context Context { get; }
        public int Id { get; set; } = -1;
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public float Alpha { get; set; } = 1;
        public float Rotation { get; set; }
        public float TranslationY { get; set; }
        public Android.Graphics.Color? BackgroundColor { get; private set; }
        public ViewGroup Parent { get; internal set; }
        internal Android.App.Activity Owner;
        internal IOnTouchListener TouchListener;

        public event EventHandler Click;
        public void SetOnTouchListener(IOnTouchListener listener) => TouchListener = listener;
        public void SetBackgroundColor(Android.Graphics.Color color) => BackgroundColor = color;
        /// <summary>
        /// Padding is discarded; nothing in this stub lays views out.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom) { }
        public void Invalidate() { }

        public ViewTreeObserver ViewTreeObserver
        {
            get
            {
                View v = this;
                while (v.Parent != null) v = v.Parent;
                // A view with no owning activity at its root gets a new observer on each call, and
                // that observer's handlers are never raised; Android keeps one observer per
                // detached view and merges it into the window's observer on attach.
                return v.Owner?.Observer ?? new ViewTreeObserver();
            }
        }

        /// <summary>A tap, as a user makes it: only an enabled view reacts.</summary>
        public bool PerformClick()
        {
            // A disabled view refuses the click here, whereas Android's PerformClick calls the
            // click listener whatever Enabled is.
            if (!Enabled || Click == null) return false;
            Click(this, EventArgs.Empty);
            return true;
        }

        public bool DispatchTouch(MotionEvent e) => TouchListener?.OnTouch(this, e) ?? false;

        public virtual IEnumerable<View> Tree() { yield return this; }

        public T FindViewById<T>(int id) where T : View => Tree().FirstOrDefault(v => v.Id == id) as T;
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context) { }
        readonly List<View> _children = new List<View>();
        public IReadOnlyList<View> Children => _children;
        public int ChildCount => _children.Count;

        public void AddView(View child) { child.Parent = this; _children.Add(child); }
        public void RemoveView(View child) { if (_children.Remove(child)) child.Parent = null; }
        public void RemoveAllViews() { foreach (var c in _children) c.Parent = null; _children.Clear(); }
        public void RemoveAllViewsInLayout() => RemoveAllViews();

        public override IEnumerable<View> Tree() => base.Tree().Concat(_children.ToList().SelectMany(c => c.Tree()));
    }

    public class ViewTreeObserver
    {
        public event EventHandler GlobalLayout;
        internal void RaiseGlobalLayout() => GlobalLayout?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Builds the views that a layout file names.</summary>
    public class LayoutInflater
    {
        readonly Context _context;
        public LayoutInflater(Context context) { _context = context; }

        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        /// <summary>
        /// Returns the inflated view even when it is attached to root; Android's Inflate returns
        /// root in that case.
        /// </summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var file = Android.Content.Res.Resources.Instance.LayoutFile(resource);
            var view = Build(XDocument.Load(file).Root);
            if (root != null && attachToRoot) root.AddView(view);
            return view;
        }

        View Build(XElement e)
        {
            View view = e.Name.LocalName switch
            {
                "LinearLayout" => new Android.Widget.LinearLayout(_context),
                "FrameLayout" => new Android.Widget.FrameLayout(_context),
                "RelativeLayout" => new Android.Widget.RelativeLayout(_context),
                "TextView" => new Android.Widget.TextView(_context),
                "Button" => new Android.Widget.Button(_context),
                "EditText" => new Android.Widget.EditText(_context),
                "ImageView" => new Android.Widget.ImageView(_context),
                "ImageButton" => new Android.Widget.ImageButton(_context),
                "ProgressBar" => new Android.Widget.ProgressBar(_context),
                "ListView" => new Android.Widget.ListView(_context),
                "WebView" or "android.webkit.WebView" => new Android.Webkit.WebView(_context),
                "View" => new View(_context),
                var other => throw new InvalidOperationException("Unknown view in layout: " + other)
            };
            var id = (string)e.Attribute(AndroidNs + "id");
            if (id != null) view.Id = Android.Content.Res.Resources.Instance.IdOf(id.Substring(id.IndexOf('/') + 1));
            view.Visibility = (string)e.Attribute(AndroidNs + "visibility") switch
            {
                "gone" => ViewStates.Gone,
                "invisible" => ViewStates.Invisible,
                _ => ViewStates.Visible
            };
            // The text attribute is copied literally, so a @string/ reference is not looked up as
            // Android would.
            if (view is Android.Widget.TextView text && (string)e.Attribute(AndroidNs + "text") is string t)
                text.Text = t;
            if (view is ViewGroup group)
                foreach (var child in e.Elements()) group.AddView(Build(child));
            return view;
        }
    }

    public enum MotionEventActions { Down = 0, Up = 1, Move = 2 }
    public enum Axis { X = 0, Y = 1 }

    public class MotionEvent : Java.Lang.Object
    {
        public MotionEventActions Action { get; private set; }
        public float X { get; private set; }
        public float Y { get; private set; }
        public long EventTime { get; private set; }
        public static MotionEvent Obtain(long eventTime, MotionEventActions action, float x, float y) =>
            new MotionEvent { EventTime = eventTime, Action = action, X = x, Y = y };
        public float GetY() => Y;
        public float GetAxisValue(Axis axis) => axis == Axis.Y ? Y : X;
    }

    /// <summary>Scrolls on each move after a down; a fling on the up when the speed passes 50 pixels a second.</summary>
    public class GestureDetector : Java.Lang.Object
    {
        public interface IOnGestureListener
        {
            bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
        }

        public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener
        {
            public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) => false;
            public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) => false;
        }

        public class ScrollEventArgs : EventArgs
        {
            public ScrollEventArgs(bool handled, MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
            { Handled = handled; E1 = e1; E2 = e2; DistanceX = distanceX; DistanceY = distanceY; }
            public bool Handled { get; set; }
            public MotionEvent E1 { get; }
            public MotionEvent E2 { get; }
            public float DistanceX { get; }
            public float DistanceY { get; }
        }

        public class FlingEventArgs : EventArgs
        {
            public FlingEventArgs(bool handled, MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
            { Handled = handled; E1 = e1; E2 = e2; VelocityX = velocityX; VelocityY = velocityY; }
            public bool Handled { get; set; }
            public MotionEvent E1 { get; }
            public MotionEvent E2 { get; }
            public float VelocityX { get; }
            public float VelocityY { get; }
        }

        readonly IOnGestureListener _listener;
        MotionEvent _down, _last;

        public GestureDetector(Context context, IOnGestureListener listener) { _listener = listener; }

        public bool OnTouchEvent(MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    // A down is always accepted without any OnDown call, unlike Android's
                    // detector.
                    _down = _last = e;
                    return true;
                // Every move scrolls, with none of the touch-slop threshold that Android applies
                // before the first scroll.
                case MotionEventActions.Move when _down != null:
                    var handled = _listener.OnScroll(_down, e, _last.X - e.X, _last.Y - e.Y);
                    _last = e;
                    return handled;
                case MotionEventActions.Up when _down != null:
                    // Velocity is the average over the whole gesture rather than Android's
                    // velocity tracker over recent moves: a down at Y 0 and an up at Y -200 400 ms
                    // later give vy = -500 a second, which counts as a fling.
                    var seconds = Math.Max(1, e.EventTime - _down.EventTime) / 1000f;
                    float vx = (e.X - _down.X) / seconds, vy = (e.Y - _down.Y) / seconds;
                    var down = _down;
                    _down = null;
                    return Math.Abs(vy) > 50 || Math.Abs(vx) > 50 ? _listener.OnFling(down, e, vx, vy) : false;
            }
            return false;
        }
    }
}

namespace Android.Text
{
    public class Layout
    {
        /// <summary>
        /// Always 0 here, so text is never ellipsized.
        /// </summary>
        public int GetEllipsisCount(int line) => 0;
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class LinearLayout : ViewGroup { public LinearLayout(Context c) : base(c) { } }
    public class FrameLayout : ViewGroup { public FrameLayout(Context c) : base(c) { } }
    public class RelativeLayout : ViewGroup { public RelativeLayout(Context c) : base(c) { } }

    public class TextView : View
    {
        public TextView(Context c) : base(c) { }
        public string Text { get; set; } = "";
        public void SetText(int resId) => Text = Context.GetString(resId);
        public Android.Text.Layout Layout { get; } = new Android.Text.Layout();
    }

    public class Button : TextView { public Button(Context c) : base(c) { } }
    public class EditText : TextView { public EditText(Context c) : base(c) { } }

    public class ImageView : View
    {
        public ImageView(Context c) : base(c) { }
        public object Image { get; private set; }
        public void SetImageBitmap(Android.Graphics.Bitmap bitmap) => Image = bitmap;
        public void SetImageDrawable(Android.Graphics.Drawables.Drawable drawable) => Image = drawable;
        public void SetColorFilter(Android.Graphics.Color color) { }
        public void SetColorFilter(Android.Graphics.Color color, Android.Graphics.PorterDuff.Mode mode) { }
    }

    public class ImageButton : ImageView { public ImageButton(Context c) : base(c) { } }

    public class ProgressBar : View
    {
        public ProgressBar(Context c) : base(c) { }
        public int Max { get; set; } = 100;
        public int Progress { get; set; }
    }

    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast
    {
        readonly string _text;
        Toast(string text) { _text = text; }
        /// <summary>
        /// The duration is ignored; Show only records the text in Device.Toasts.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        public void Show() { lock (Device.Toasts) Device.Toasts.Add(_text); }
    }

    public enum ScrollState { Idle = 0, TouchScroll = 1, Fling = 2 }

    public abstract class BaseAdapter : Java.Lang.Object
    {
        internal event EventHandler Changed;
        public abstract int Count { get; }
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public void NotifyDataSetChanged() => Changed?.Invoke(this, EventArgs.Empty);
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
    }

    public class AdapterView : ViewGroup
    {
        public AdapterView(Context c) : base(c) { }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(int position, long id) { Position = position; Id = id; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    public class AbsListView : AdapterView
    {
        public AbsListView(Context c) : base(c) { }
        public interface IOnScrollListener
        {
            void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount);
            void OnScrollStateChanged(AbsListView view, ScrollState scrollState);
        }
    }

    /// <summary>Shows a row for every item of its adapter; a screen holds VisibleRows of them.</summary>
    public class ListView : AbsListView
    {
        public const int VisibleRows = 6;
        public ListView(Context c) : base(c) { }
        BaseAdapter _adapter;
        IOnScrollListener _scroll;
        int _first;
        public event EventHandler<ItemClickEventArgs> ItemClick;

        public BaseAdapter Adapter
        {
            get => _adapter;
            set
            {
                if (_adapter != null) _adapter.Changed -= Rebuild;
                _adapter = value;
                if (_adapter != null) _adapter.Changed += Rebuild;
                Rebuild(this, EventArgs.Empty);
            }
        }

        int Count => _adapter?.Count ?? 0;
        int Visible => Math.Min(VisibleRows, Count);
        int LastFirst => Math.Max(0, Count - Visible);

        void Rebuild(object sender, EventArgs e)
        {
            RemoveAllViews();
            // Every row is built at once with a null convertView, so an adapter never gets a view
            // to reuse; Android builds only the visible rows and recycles them.
            for (int i = 0; i < Count; i++) AddView(_adapter.GetView(i, null, this));
            _first = Math.Min(_first, LastFirst);
            _scroll?.OnScroll(this, _first, Visible, Count);
        }

        public void SetOnScrollListener(IOnScrollListener listener)
        {
            _scroll = listener;
            _scroll?.OnScroll(this, _first, Visible, Count);
        }

        /// <summary>A user's swipe to the end of the list.</summary>
        public void ScrollToEnd()
        {
            _scroll?.OnScrollStateChanged(this, ScrollState.TouchScroll);
            var last = LastFirst;
            for (int first = _first; first <= last; first++)
            {
                _first = first;
                _scroll?.OnScroll(this, _first, Visible, Count);
            }
            _scroll?.OnScrollStateChanged(this, ScrollState.Idle);
        }

        public void PerformItemClick(int position) => ItemClick?.Invoke(this, new ItemClickEventArgs(position, _adapter.GetItemId(position)));
    }
}

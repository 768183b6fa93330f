using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Net;

namespace GaldaLin.TouchApp.Viewer.Android
{
    /// <summary>
    /// Tracks network availability and tells weakly held listeners only when it actually changes.
    /// </summary>
    public class ConnectivityReceiver: BroadcastReceiver
    {
        const string TAG = "ConnectivityReceiver";

        /// <summary>
        /// Starting value, true by default. The first broadcast fires listeners only if it differs
        /// from this.
        /// </summary>
        protected bool isAvailable;

        public ConnectivityReceiver() : this(true, null)
        {			
		}
		
		public ConnectivityReceiver(bool available) : this(available, null)
		{
		}
		
		public ConnectivityReceiver(params IConnectivityListener[] listeners) : this(true, listeners)
		{
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ConnectivityReceiver"/> class.
		/// </summary>
		/// <param name="available">If set to <c>true</c> available.</param>
		/// <param name="listeners">Listeners.</param>
		public ConnectivityReceiver(bool available, params IConnectivityListener[] listeners)
		{
			isAvailable = available;
			if (listeners == null || listeners.Length == 0)
			{
				return;
			}
			
			// The lock is re-entrant, so AddListener taking it again on the same thread does not
			// block.
			lock (mListeners)
			{
				foreach (var handler in listeners)
				{
					if (handler == null)
					{
						continue;
					}
					AddListener(handler);
				}
			}
		}
		
		/// <summary>
		/// Weak references keep a registered listener, such as an activity, from being kept alive
		/// by this receiver.
		/// </summary>
		protected List<WeakReference> mListeners = new List<WeakReference>();
		
		public IEnumerable<IConnectivityListener> Listeners
		{
			get
			{
				lock (mListeners)
				{
					// Dead entries are pruned on every read so the list does not grow with
					// collected listeners. The copy is taken inside the lock, and a listener
					// collected meanwhile is left out.
					mListeners.RemoveAll(t => !t.IsAlive);
					return mListeners
						.Select(w => w.Target as IConnectivityListener)
						.Where(l => l != null).ToList();
				}
			}
		}
		
		
		#region implemented abstract members of BroadcastReceiver
        public override void OnReceive (Context context, Intent intent)
        {
			if (intent == null)
			{
				return;
			}

			// Registered broadcasts may carry other actions. Only connectivity changes are
			// handled.
			if (intent.Action != "android.net.conn.CONNECTIVITY_CHANGE")
			{
				return;
			}
			
			var connectivityManager = context.GetSystemService(Context.ConnectivityService) as ConnectivityManager;
			var connectivity = false;
			if (connectivityManager != null && connectivityManager.ActiveNetworkInfo != null)
			{
				// A network that is still connecting already counts as available. No active
				// network means unavailable.
				connectivity = connectivityManager.ActiveNetworkInfo.IsConnectedOrConnecting;
			}

            // process notifications
			SetNetworkAvailability(connectivity);
		}
		#endregion
		
		
		protected static readonly RefEqualityComparer<IConnectivityListener> s_refEquality = new RefEqualityComparer<IConnectivityListener>();
		
		/// <summary>
		/// Add a new listener
		/// </summary>
		/// <param name='listener'>
		/// Listener.
		/// </param>
		public void AddListener(IConnectivityListener listener)
		{
			if (listener == null)
			{
				throw new ArgumentNullException("listener");
			}
			
			lock (mListeners)
			{
				// Listeners are compared by reference, so the same instance is never added twice
				// even if it overrides Equals.
				if (Listeners.Contains(listener, s_refEquality))
				{
					return;
				}
				mListeners.Add(new WeakReference(listener));
			}
		}
		
		/// <summary>
		/// Remove the specified listener
		/// </summary>
		/// <param name='listener'>
		/// Listener.
		/// </param>
		public bool RemoveListener(IConnectivityListener listener)
		{
			if (listener == null)
			{
				throw new ArgumentNullException("listener");
			}

			lock (mListeners)
			{
				if (mListeners.Count == 0)
				{
					return false;
				}
				// Entries whose target was collected are skipped here and removed by the next
				// Listeners read.
				var count = mListeners.RemoveAll(w => w.IsAlive && ReferenceEquals(w.Target, listener));
				return count > 0;
			}
		}
		
		/// <summary>
		/// Remove any and all listeners
		/// </summary>
		public void ClearListeners()
		{
			lock (mListeners)
			{
				mListeners.Clear();
			}
		}
		
		/// <summary>
		/// Sets the network availability and notifies the listeners when it changes.
		/// </summary>
		/// <param name='connectivity'>
		/// true if network connectivity is available.
		/// </param>
		public void SetNetworkAvailability(bool connectivity)
		{
			if (connectivity != isAvailable)
			{
				isAvailable = connectivity;
				// This snapshot lets a listener add or remove listeners from inside its callback
				// without breaking the loop.
				var listeners = Listeners.ToList();
				foreach (var listener in listeners)
				{
					listener.ConnectivityChanged(connectivity);
				}
			}
		}
		
		/// <summary>
		/// Registers the self in the specified ctx for particular intent filtering
		/// </summary>
		/// <param name='ctx'>
		/// Ctx.
		/// </param>
		public void RegisterSelf(Context ctx)
		{
			var filter = new IntentFilter("android.net.conn.CONNECTIVITY_CHANGE");
			ctx.RegisterReceiver(this, filter);
		}
		
		/// <summary>
		/// Unregisters the self.
		/// </summary>
		/// <param name='ctx'>
		/// Ctx.
		/// </param>
		public void UnregisterSelf(Context ctx)
		{
			// Must follow a RegisterSelf on the same context. Android throws if the receiver is
			// not registered.
			ctx.UnregisterReceiver(this);
		}
    }
}

/*
 * Registers the device for push with GCM and then with an Azure Notification Hub, and turns
 * incoming pushes into notifications. RegisterGCM checks the device and manifest, then calls
 * GcmClient.Register only when the stored next-registration time has passed or a registration flag
 * is missing. The result comes back through OnRegistered, which stores a new deadline and calls
 * RegisterAzure. RegisterAzure takes its tags from its argument or from the persisted set, and the
 * PersistentLayer keys are the state these steps share. OnMessage drops pushes while the app is
 * disabled and otherwise passes them to customNotification.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.Content;
using Android.Views;
using Android.App;
using Android.OS;
using Android.Locations;
using Android.Util;
using Newtonsoft.Json;
using WindowsAzure.Messaging;
using Gcm.Client;
using Android.Graphics;
using System.Text;

namespace GaldaLin.TouchApp.Viewer.Android
{
	[Service] //DON'T SET exported = false
	public class GcmService : GcmServiceBase
	{
		private const string TAG = "GCMService";
		/// <summary>
		/// Seven days after each GCM registration callback, RegisterGCM registers again even when
		/// both registration flags are set.
		/// </summary>
		private static readonly TimeSpan GCM_REGISTRATION_LENGTH = TimeSpan.FromDays(7);

		//Azure
		public const string PREF_FILE = "gcm_azure";
		private const string KEY_TAGS = "tags";
		private const string KEY_NEXT_REGISTRATION = "next_registration";

		//GEO
		const double TORADIANS = 0.01745329251; // in radians 2pi/360
		/// <summary>
		/// Kilometres. CheckGeo divides geo.Radius by this to get an angle, so that radius must
		/// also be in kilometres.
		/// </summary>
		const double Re = 6371; // Average radius of Earth

		/// <summary>
		/// SenderIds is set only when the bundled info has both a project number and an Azure
		/// connection string. Otherwise it is left unassigned.
		/// </summary>
		public GcmService()
		{
			var info = AppCore.BundleAppInfo;
			if (info == null)
				return;

			if (string.IsNullOrWhiteSpace(info.GProjectNumber) || string.IsNullOrWhiteSpace(info.AzureConnectionString))
			{
				return;
			}
			SenderIds = new string[] { info.GProjectNumber };
		}

		internal static void RegisterGCM(Context context)
		{
			var info = AppCore.BundleAppInfo;
			if (info == null)
			{
				TraceLog.Warn(TAG, "Could not retrieve APK AppInfo, not registering");
				return;
			}

			if (string.IsNullOrWhiteSpace(info.GProjectNumber) || string.IsNullOrWhiteSpace(info.AzureConnectionString))
			{
				return;
			}

			try
			{
				//Check device for google services and make sure all manifest permissions are present (throws exception if fail)
				GcmClient.CheckDevice(context);
				GcmClient.CheckManifest(context);
			}
			catch
			{
				TraceLog.Warn(TAG, "Device or manifest not setup for push notifications, not registering with Azure");
				return; //Don't raise any exceptions to the user, just log it and return
			}
			// The MinValue default makes a missing key count as overdue, so the first run always
			// registers.
			DateTime next_needed = PersistentLayer.Instance.GetDateTime(KEY_NEXT_REGISTRATION, DateTime.MinValue);
			bool new_registration_required = next_needed < DateTime.UtcNow;
			// Registration is skipped only when it is not yet due and both the local and the
			// server flags are set.
			if (!new_registration_required && GcmClient.IsRegistered(context) && GcmClient.IsRegisteredOnServer(context))
			{
				return;
			}
			TraceLog.Debug(TAG, "Registering with GCM");
			GcmClient.Register(context, info.GProjectNumber);

		}

		internal static void RegisterAzure(Context context, IEnumerable<string> tags = null)
		{
			AppInfo info = AppCore.BundleAppInfo;
			if (info == null)
			{
				return;
			}

			if (string.IsNullOrWhiteSpace(info.GProjectNumber) || string.IsNullOrWhiteSpace(info.AzureConnectionString))
			{
				return;
			}
			string[] tags_arr = null;
			if (tags != null)
			{
				// Tags that are passed in replace the persisted set after removing duplicates. A
				// null argument reuses the last saved set, so the call from OnRegistered keeps
				// earlier tags.
				PersistentLayer.Instance.Edit().PutStringSet(KEY_TAGS, tags.Distinct().ToList()).Commit();
				tags_arr = tags.Distinct().ToArray();
			}
			else
			{
				ICollection<string> temp_tags = PersistentLayer.Instance.GetStringSet(KEY_TAGS, null);
				if (temp_tags != null)
					tags_arr = temp_tags.Distinct().ToArray();
			}

			string registration_id = GcmClient.GetRegistrationId(context);
			// Without a GCM registration id nothing is sent to Azure. OnRegistered calls this
			// method again once the id exists.
			if (string.IsNullOrWhiteSpace(registration_id))
			//not registered yet
			{
				return;
			}

			try
			{
				var hub = new NotificationHub(info.AzureHubPath, info.AzureConnectionString, context);
				if (tags_arr == null || tags_arr.Length == 0)
				{
					hub.Register(registration_id);
				}
				else
				{
					hub.Register(registration_id, tags_arr);
				}
				// Setting this flag lets later RegisterGCM calls skip re-registration. Any failure
				// is logged here and rethrown to the caller.
				GcmClient.SetRegisteredOnServer(context, true);
			}
			catch (Exception)
			{
				TraceLog.Error(TAG, "Exception registering with Azure");
				throw;
			}
		}


		protected override void OnRegistered(Context context, string registrationId)
		{
			//Once regID is ready, we need to store it and then trigger the hub to register
			DateTime next_registration_needed = DateTime.UtcNow.Add(GCM_REGISTRATION_LENGTH);
			// The deadline is committed before RegisterAzure runs, so an Azure failure still
			// postpones the next GCM registration by seven days.
			PersistentLayer.Instance.Edit().PutDateTime(KEY_NEXT_REGISTRATION, next_registration_needed).Commit();

			//Bug in gcm maybe where onRegisteredOnServer is set but really shouldnt be, we are caching azure data so not an issue right here
			GcmClient.SetRegisteredOnServer(context, false);
			RegisterAzure(context);
		}

		protected override void OnMessage(Context context, Intent intent)
		{
			if (AppCore.IsDisabled)
			{
				return;
			}

			AppCore.PushLogDB.ResetRefreshTimeout();

			customNotification(context, intent);
		}

		async void customNotification(Context context, Intent intent)
		{
			Bundle bundle = intent.Extras;
			if (bundle == null)
			{
				//received an empty bundle, stop evaluating
				return;
			}

			int pushLogId;
			// The id defaults to "-1", and a non-numeric value parses to 0. Both are non-positive,
			// so the server log is never fetched for them.
			int.TryParse(bundle.GetString("id", "-1"), out pushLogId);

			string geo_data = bundle.GetString("geo", null);
			string msg;
			// For a geo push the text comes from the geo payload, and "msg" is ignored. It is
			// shown only if CheckGeo places the device inside the circle.
			if (geo_data != null)
			{
				try
				{
					var geo = GeoPushData.FromJson(geo_data);
					if (!CheckGeo(context, geo))
					{
						return;
					}
					msg = geo.Message;
				}
				catch (JsonException)
				{
					TraceLog.Warn(TAG, "Error deserializing GeoPush data, ignoring push");
					return;
				}
			}
			else
			{
				msg = bundle.GetString("msg", null);
			}

			// A push with no message produces no notification.
			if (msg == null)
			{
				return;
			}
			string exturl = bundle.GetString("exturl", null);
			if (exturl != null)
			{
				exturl = exturl.ToLowerInvariant();
			}
			string title = bundle.GetString("title", null);
			if (title == null)
			{
				title = context.GetString(Resource.String.new_notification);
			}

			string ticker = bundle.GetString("ticker", msg);

			//pull out the log now
			if (pushLogId > 0)
			{
				try
				{
					TraceLog.Debug(TAG, "Fetching notification {0} from the server as a result of the push", pushLogId);
					await AppCore.PushLogDB.FetchLogAsync(pushLogId).ConfigureAwait(false);
				}
				catch (Exception ex)
				{
					TraceLog.Error(TAG, "ERROR fetching the notification log from the server - {0} {1}", ex.GetType().Name, ex.Message);
					// the notification falls back to the push url or the app's start
					pushLogId = -1;
				}
			}

			//attempt to navigate to the log, a failure should fallback to the push url or no url and app default
			Intent target_intent = null;
			PendingIntent contentIntent = null;
			// With a fetched log, the details activity opens on a back stack built from its parent
			// chain. The first intent carries the task flags.
			if (pushLogId > 0)
			{
				//generate a backstack to the details view from main
				var st_builder = TaskStackBuilder.Create(context);
				target_intent = new Intent(context, typeof(PushLogDetailsActivity));
				target_intent.PutExtra("id", pushLogId);
				st_builder.AddNextIntentWithParentStack(target_intent);

				var intents = st_builder.GetIntents();
				intents[0].SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop | ActivityFlags.TaskOnHome);

				contentIntent = PendingIntent.GetActivities(context, 0, intents, PendingIntentFlags.UpdateCurrent);
			}
			else
			{
				//initialize to path into main with an optional url (legacy "url" params)
				string push_url = bundle.GetString("url", null);
				target_intent = new Intent(context, typeof(MainActivity));
				if (push_url != null)
				{
					if (!Uri.IsWellFormedUriString(push_url, UriKind.Absolute))
					{
						TraceLog.Warn(TAG, "Push notification url '{0}' is not well formed, notification will only open the application", push_url);
					}
					else
					{
						target_intent.PutExtra("url", push_url);
						// exturl was lowercased, so "TRUE" also matches. Any other value leaves
						// the extra unset.
						if (exturl == "true" && exturl != "0")
						{
							target_intent.PutExtra("exturl", true);
						}
					}
				}
				target_intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop | ActivityFlags.TaskOnHome);
				// CancelCurrent replaces any earlier pending intent that used request code 0.
				contentIntent = PendingIntent.GetActivity(context, 0, target_intent, PendingIntentFlags.CancelCurrent);
			}

			var builder = new Notification.Builder(context)
				.SetSmallIcon(global::Android.Resource.Drawable.SymDefAppIcon)
				.SetLargeIcon(BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.Icon))
				.SetContentTitle(title)
				.SetContentText(msg)
				.SetTicker(ticker)
				.SetAutoCancel(true)
				.SetDefaults(NotificationDefaults.Sound)
				.SetContentIntent(contentIntent);


			var inboxStyle = new Notification.InboxStyle();
			inboxStyle.SetBigContentTitle(title);
			int maxCharactersPerLine = 40;
			string[] words = msg.Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);
			StringBuilder sb = new StringBuilder();
			foreach (string word in words)
				{
				// Each word is appended with a trailing space, and a line is emitted once adding
				// the next word would pass 40 characters. For example, 38 buffered characters plus
				// a 5-letter word gives 43, so the buffer is flushed first. A word longer than 40
				// characters gets a line of its own.
				if( sb.Length > 0 && sb.Length + word.Length > maxCharactersPerLine)
				{
					inboxStyle.AddLine(sb.ToString() );
					sb.Clear();
				}
				sb.Append(word).Append(" ");
				}
			if( sb.Length > 0 )
				inboxStyle.AddLine(sb.ToString() );

			builder.SetStyle(inboxStyle);
			var notification = builder.Build();


			var notificationManager = context.GetSystemService(Context.NotificationService) as NotificationManager;
			// The fixed id 1 makes each new push replace the previous notification.
			notificationManager.Notify(1, notification);
		}

		protected override void OnError(Context context, string errorId)
		{
			TraceLog.Warn(TAG, "Error: {0}", errorId);
		}

		protected override void OnUnRegistered(Context context, string registrationId)
		{
		}

		/// <summary>
		/// Returns false when there is no message, no enabled provider or no last known location.
		/// Otherwise the device's last fix is compared with the push circle.
		/// </summary>
		private static bool CheckGeo(Context context, GeoPushData geo)
		{
			if (string.IsNullOrWhiteSpace(geo.Message))
			{
				//no message to send! Who cares about a notice to nobody?
				return false;
			}

			double geoRadius = geo.Radius;
			double geoLatitude = geo.Latitude;
			double geoLongitude = geo.Longitude;

			LocationManager locationManager;
			locationManager = (LocationManager)context.GetSystemService(Context.LocationService);

			var locationCriteria = new Criteria();
			// Passing true limits the choice to enabled providers, and the result is null when
			// none qualifies.
			string strLocationProvider = locationManager.GetBestProvider(locationCriteria, true);
			if (strLocationProvider == null)
			{
				return false;
			}

			Location locLocation = locationManager.GetLastKnownLocation(strLocationProvider);
			if (null == locLocation)
			{
				return false;
			}

			double latitude = locLocation.Latitude;
			double longitude = locLocation.Longitude;

			// Spherical law of cosines. Cosine falls as the angle grows from 0 to pi, so a larger
			// cosDistance means a smaller distance. A 10 km radius gives an angle of 10/6371 ≈
			// 0.00157 rad, and cosRadius ≈ 0.9999988.
			var cosRadius = Math.Cos(geoRadius / Re);
			var cosDistance = Math.Sin((geoLatitude) * TORADIANS) * Math.Sin((latitude) * TORADIANS) + Math.Cos((geoLatitude) * TORADIANS) * Math.Cos((latitude) * TORADIANS) * Math.Cos(((longitude) - (geoLongitude)) * TORADIANS);
			return cosRadius < cosDistance;
		}
	}
}

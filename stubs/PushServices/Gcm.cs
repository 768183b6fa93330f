// Stand-in for the GCM client component (Gcm.Client): no Google server is reached. A registration
// id is issued here and handed to the app's GcmServiceBase subclass, as GCM's callback would.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Host;

namespace Gcm.Client
{
    public static class Constants
    {
        public const string PERMISSION_GCM_INTENTS = "com.google.android.c2dm.permission.SEND";
        public const string INTENT_FROM_GCM_MESSAGE = "com.google.android.c2dm.intent.RECEIVE";
        public const string INTENT_FROM_GCM_REGISTRATION_CALLBACK = "com.google.android.c2dm.intent.REGISTRATION";
        public const string INTENT_FROM_GCM_LIBRARY_RETRY = "com.google.android.gcm.intent.RETRY";
    }

    public static class Resource
    {
        public static class String
        {
            public static int library_name;
        }
    }

    public abstract class GcmServiceBase : Service
    {
        public string[] SenderIds { get; protected set; }
        protected abstract void OnRegistered(Context context, string registrationId);
        protected abstract void OnMessage(Context context, Intent intent);
        protected abstract void OnError(Context context, string errorId);
        protected abstract void OnUnRegistered(Context context, string registrationId);

        internal void Registered(Context context, string id) => OnRegistered(context, id);
        internal void Message(Context context, Intent intent) => OnMessage(context, intent);
    }

    public abstract class GcmBroadcastReceiverBase<T> : BroadcastReceiver where T : GcmServiceBase, new()
    {
        public override void OnReceive(Context context, Intent intent)
        {
            // Only message intents reach the service here. Registration and retry intents are
            // ignored, unlike Gcm.Client, which hands them to the service too.
            if (intent.Action == Constants.INTENT_FROM_GCM_MESSAGE)
                new T().Message(context, intent);
        }
    }

    public static class GcmClient
    {
        const string PREFS = "com.google.android.gcm";
        static ISharedPreferences Prefs(Context context) => context.GetSharedPreferences(PREFS, FileCreationMode.Private);

        /// <summary>
        /// Checks nothing here, unlike Gcm.Client, which throws when the device cannot use GCM.
        /// </summary>
        public static void CheckDevice(Context context) { }

        /// <summary>Throws unless the app's manifest asks for the permissions that GCM needs.</summary>
        public static void CheckManifest(Context context)
        {
            var file = Path.Combine(Device.AppDirectory, "Properties", "AndroidManifest.xml");
            if (!File.Exists(file)) throw new InvalidOperationException("No AndroidManifest.xml");
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var asked = XDocument.Load(file).Descendants("uses-permission").Select(e => (string)e.Attribute(android + "name")).ToList();
            foreach (var needed in new[] { "com.google.android.c2dm.permission.RECEIVE", "android.permission.WAKE_LOCK", "android.permission.INTERNET" })
                if (!asked.Contains(needed)) throw new InvalidOperationException("Manifest lacks permission " + needed);
        }

        public static void Register(Context context, params string[] senderIds)
        {
            // The sender ids are ignored, and the id is made locally.
            var id = "gcm-" + Guid.NewGuid().ToString("N");
            Prefs(context).Edit().PutString("regId", id).PutBoolean("onServer", false).Commit();
            var serviceType = Device.App.GetTypes().FirstOrDefault(t => typeof(GcmServiceBase).IsAssignableFrom(t) && !t.IsAbstract);
            if (serviceType == null) return;
            Device.Ui.Track(Task.Run(() => ((GcmServiceBase)Activator.CreateInstance(serviceType)).Registered(context, id)));
        }

        public static bool IsRegistered(Context context) => !string.IsNullOrEmpty(GetRegistrationId(context));
        public static bool IsRegisteredOnServer(Context context) => Prefs(context).GetBoolean("onServer", false);
        public static void SetRegisteredOnServer(Context context, bool registered) => Prefs(context).Edit().PutBoolean("onServer", registered).Commit();
        public static string GetRegistrationId(Context context) => Prefs(context).GetString("regId", string.Empty);
    }
}

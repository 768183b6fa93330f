// Stand-in for Azure Notification Hubs (WindowsAzure.Messaging): no hub is reached; each
// registration is recorded in <data>/hub_registrations.log, where the device shows it.
using System;
using System.IO;
using Android.Content;
using Android.Host;

namespace WindowsAzure.Messaging
{
    public class NotificationHub
    {
        readonly string _path;
        public NotificationHub(string notificationHubPath, string connectionString, Context context)
        {
            if (string.IsNullOrWhiteSpace(connectionString)) throw new ArgumentException("connectionString");
            _path = notificationHubPath;
        }

        public static string LogFile => Path.Combine(Device.DataDirectory, "hub_registrations.log");

        public void Register(string gcmRegistrationId, params string[] tags)
        {
            lock (typeof(NotificationHub))
                File.AppendAllText(LogFile, $"hub={_path} id={gcmRegistrationId} tags={string.Join(",", tags)}{Environment.NewLine}");
        }
    }
}

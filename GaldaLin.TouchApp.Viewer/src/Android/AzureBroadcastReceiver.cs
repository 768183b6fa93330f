/*
 * Declares the broadcast receiver for boot-completed intents and the GCM message,
 * registration-callback and library-retry intents; it adds no handling of its own and leaves each
 * intent to the generic base class typed with GcmService.
 */
using Android.App;
using Android.Content;
using Gcm.Client;

namespace GaldaLin.TouchApp.Viewer.Android
{
    [BroadcastReceiver(Permission = Constants.PERMISSION_GCM_INTENTS)]
    [IntentFilter(new string[] { Intent.ActionBootCompleted })]
    [IntentFilter(new string[] { Constants.INTENT_FROM_GCM_MESSAGE }, Categories = new string[] { "@PACKAGE_NAME@" })]
    [IntentFilter(new string[] { Constants.INTENT_FROM_GCM_REGISTRATION_CALLBACK }, Categories = new string[] { "@PACKAGE_NAME@" })]
    [IntentFilter(new string[] { Constants.INTENT_FROM_GCM_LIBRARY_RETRY }, Categories = new string[] { "@PACKAGE_NAME@" })]
    public class AzureBroadcastReceiver : GcmBroadcastReceiverBase<GcmService>
    {

    }
}

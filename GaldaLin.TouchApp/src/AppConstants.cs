/*
 * Collects the string keys, tag prefixes and integer codes that the app shares for screen
 * orientation, push notification payloads, branch link tenant data and app type. Nothing here
 * runs; other code reads these constants by name, so changing a value changes what that code
 * writes or matches. AppType takes its values from the integer codes, so the two stay in step.
 */
namespace GaldaLin.TouchApp
{
    public static class AppConsts
    {
        public const string ORIENT_BOTH = "auto";
        public const string ORIENT_LANDSCAPE = "landscape";
        public const string ORIENT_PORTRAIT = "portrait";

        public const string PUSH_MESSAGE = "msg";
        public const string PUSH_TITLE = "title";
        public const string PUSH_URL = "url";
        public const string PUSH_TICKER = "ticker";
        public const string PUSH_TYPE = "type";
        public const string PUSH_TARGET = "target";
        [System.Obsolete("Popup Push Notification code for Android has been removed and no longer processed")]
        public const string PUSH_ISPOPUP = "ispop";
        public const string PUSH_ISEXTERNAL = "exturl";
        public const string PUSH_ID = "id";
        /// <summary>
        /// The geo keys are one- or two-letter strings that differ from every top-level PUSH key;
        /// keep them distinct if more are added.
        /// </summary>
        public const string PUSH_GEO = "geo";
        public const string PUSH_GEO_RADIUS = "r";
        public const string PUSH_GEO_LAT = "lt";
        public const string PUSH_GEO_LNG = "ln";
        public const string PUSH_GEO_MESSAGE = "m";
        public const string PUSH_TARGET_DISTRIBUTOR = "distributor";
        public const string PUSH_TARGET_ALL = "both";

        /// <summary>
        /// The preview and tenant tag prefixes differ, so a tag built from one can never equal a
        /// tag built from the other with the same suffix.
        /// </summary>
        public const string PREVIEW_PUSH_TAG_PREFIX = "appId_";

        public const string TENANT_PUSH_TAG_PREFIX = "tenant_";

        /// <summary>
        /// The two codes are separate single bits (1 and 2), so they never overlap if combined in
        /// one int.
        /// </summary>
        public const int APPTYPE_ONLINE = 0x1;
        public const int APPTYPE_OFFLINE = 0x2;

        public const string CUR_EXTERNAL_MEMBER_EMAIL = "CurExternalMemberEmail";

        public static class BranchLink
        {
            public const string TENANT_ID = "Id";
            public const string TENANT_URL = "Url";
            public const string TENANT_AVATAR = "Avatar";
            public const string TENANT_SPLASH = "SplashImage";
            public const string TENANT_FOOTER = "FooterUrl";
        }

        [System.Obsolete("Footer Type is not used by the native application")]
        public enum FooterType
        {
            None = 0,
            Large = 1,
            Small = 2,
        }

        /// <summary>
        /// Numbering starts at 0, so Normal is also default(PushType) when no type is set.
        /// </summary>
        public enum PushType
        {
            Normal = 0,
            Geo = 1,
            BadgeUpdate = 2,
            Event = 3,
        }
    }

    /// <summary>
    /// Each member equals its APPTYPE constant, so casting the int gives the matching member; for
    /// example, (AppType)2 is Offline.
    /// </summary>
    public enum AppType
    {
        Online = AppConsts.APPTYPE_ONLINE,
        Offline = AppConsts.APPTYPE_OFFLINE,
    }
}

namespace GaldaLin.TouchApp.Footer
{
    public static class FooterCommands
    {
        /// <summary>
        /// The scheme without its ':' delimiter; FooterNativeUri.SCHEME_WITH_DELIM is the prefixed
        /// form.
        /// </summary>
        public const string URI_SCHEME = "native";
        /// <summary>
        /// Action names are matched after FooterNativeUri.Parse lowercases them, so these must stay
        /// lowercase.
        /// </summary>
        public const string ACTION_PUSHLOG = "pushlog";
        /// <summary>
        /// Open the url within the data property in an <see cref="Android.Webkit.WebView"/>
        /// </summary>
        public const string ACTION_BROWSE = "browse";
        /// <summary>
        /// Invoke the users cameraForm 
        /// </summary>
        public const string ACTION_CAMERA = "camera";
        /// <summary>
        /// Open the native share application
        /// </summary>
        public const string ACTION_SHARE = "share";
        /// <summary>
        /// Open the native SMS application
        /// </summary>
        public const string ACTION_SMS = "sms";
        /// <summary>
        /// Open the native calendar application
        /// </summary>
        public const string ACTION_EVENTS = "event";

        /// <summary> see <see cref="ACTION_CAMERA"/> </summary>
        public const string CAMERA_EMAIL = "email";
        /// <summary> see <see cref="ACTION_CAMERA"/> </summary>
        public const string CAMERA_SUBJECT = "subject";
        /// <summary> see <see cref="ACTION_CAMERA"/> </summary>
        public const string CAMERA_MESSAGE = "message";
        /// <summary> see <see cref="ACTION_CAMERA"/> </summary>
        public const string CAMERA_PROMPT = "prompt";
    }
}

/*
 * Asks the user whether a web origin may use geolocation and passes the answer to a
 * GeolocationPermissions.ICallback. NewInstance puts the origin in the Arguments bundle and keeps
 * the callback in a property. OnCreateView shows the origin in the prompt text and attaches a
 * handler to each of three buttons. Each handler calls the callback with the origin plus allow and
 * retain flags, then asks the host MainActivity to remove the fragment.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using Android.Util;

namespace GaldaLin.TouchApp.Viewer.Android
{
    public class GeoLocPromptFragment : Fragment
    {
        const string TAG = "GeoLocPrompt";
       
        public GeoLocPromptFragment()
        {
        }

        //Used to call back to Web or Native Code.
        public GeolocationPermissions.ICallback GeoCallback { get; set; }

        /// <summary>
        /// Reads from Arguments, so the fragment must be built through NewInstance or given an
        /// "origin" entry before this is read.
        /// </summary>
        public string Origin
        {
            get
            {
                return Arguments.GetString("origin");
            }
        }

        public static GeoLocPromptFragment NewInstance(string origin, GeolocationPermissions.ICallback callback)
        {
            var fragment = new GeoLocPromptFragment { Arguments = new Bundle() };

            fragment.Arguments.PutString("origin", origin);
            // Unlike the origin, the callback is not in the Arguments bundle, so a fragment the
            // system recreates has a null GeoCallback; the handlers then skip the call and only
            // dismiss.
            fragment.GeoCallback = callback;
            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.geo_loc_fragment, container, false);

            var tView = view.FindViewById<TextView>(Resource.Id.txtOrigin);
            tView.Text = GetString(Resource.String.geoloc_prompt, Origin);

            Button button = view.FindViewById<Button>(Resource.Id.btnRejectSite);
            button.Click += buttonNoClick;
            button = view.FindViewById<Button>(Resource.Id.btnApproveOnce);
            button.Click += buttonOnceClick;
            button = view.FindViewById<Button>(Resource.Id.btnApproveAlways);
            button.Click += buttonAlwaysClick;

            return view;
        }
        
        protected void buttonNoClick(object sender, System.EventArgs e)
        {
            if (GeoCallback != null)
            {
                // Arguments are origin, allow, retain: deny, and do not remember the choice.
                GeoCallback.Invoke(Origin, false, false);
            }
            Dismiss();
        }

        protected void buttonOnceClick(object sender, System.EventArgs e)
        {
            if (GeoCallback != null)
            {
                // Allows this request only; retain false means the choice is not remembered.
                GeoCallback.Invoke(Origin, true, false);
            }
            Dismiss();
        }

        protected void buttonAlwaysClick(object sender, System.EventArgs e)
        {
            if (GeoCallback != null)
            {
                // Allows and retains the grant, so later requests from this origin need not reach
                // the prompt again.
                GeoCallback.Invoke(Origin, true, true);
            }
            Dismiss();
        }

        protected void Dismiss() 
        {
            // The host must be a MainActivity; any other host makes the cast null and the next
            // call throws.
            var mainAct = Activity as MainActivity;
            mainAct.RemoveFragment(this);
        }
    }
}

#pragma warning disable 1591

namespace GaldaLin.TouchApp.Viewer.Android {
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource {
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		public static void UpdateIdValues() {
			global::Gcm.Client.Resource.String.library_name = 2130968578;
			global::SQLite.Net.Platform.XamarinAndroid.Resource.String.ApplicationName = 2130968577;
			global::SQLite.Net.Platform.XamarinAndroid.Resource.String.Hello = 2130968576;
		}
		public partial class Attribute {
			static Attribute() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			private Attribute() {
			}
		}
		public partial class Color {
			public const int geoloc_prompt_bkg = 2131099648;
			public const int push_new_item_bkg = 2131099649;
			static Color() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			private Color() {
			}
		}
		public partial class Drawable {
			// aapt resource value: 0x7f020000
			public const int AppNotchBanner = 2130837504;
			// aapt resource value: 0x7f020001
			public const int delete = 2130837505;
			// aapt resource value: 0x7f020002
			public const int gear = 2130837506;
			// aapt resource value: 0x7f020003
			public const int Icon = 2130837507;
			// aapt resource value: 0x7f020004
			public const int navBack = 2130837508;
			// aapt resource value: 0x7f020005
			public const int navRight = 2130837509;
			// aapt resource value: 0x7f020006
			public const int refresh = 2130837510;
			// aapt resource value: 0x7f020007
			public const int share = 2130837511;
			// aapt resource value: 0x7f020008
			public const int style_bubble = 2130837512;
			// aapt resource value: 0x7f020009
			public const int style_button = 2130837513;
			// aapt resource value: 0x7f02000a
			public const int style_buttonText = 2130837514;
			// aapt resource value: 0x7f02000b
			public const int style_edittext = 2130837515;
			// aapt resource value: 0x7f02000c
			public const int style_refreshIcon = 2130837516;
			// aapt resource value: 0x7f02000d
			public const int style_settings = 2130837517;
			// aapt resource value: 0x7f02000e
			public const int update = 2130837518;
			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			private Drawable() {
			}
		}
		public partial class Id {
			public const int Image = 2131165235;
			public const int ListRow = 2131165234;
			public const int btnAlways = 2131165198;
			public const int btnBack = 2131165217;
			public const int btnChooseApp = 2131165237;
			public const int btnClearCache = 2131165241;
			public const int btnDeletePush = 2131165226;
			public const int btnDemo = 2131165189;
			public const int btnNo = 2131165194;
			public const int btnNotification = 2131165238;
			public const int btnOnce = 2131165196;
			public const int btnPreview = 2131165187;
			public const int btnSharePush = 2131165225;
			public const int btnUpdateApp = 2131165240;
			public const int btnUpdateCache = 2131165239;
			public const int btnUrl = 2131165223;
			public const int btnWebviewBack = 2131165202;
			public const int fragContainer = 2131165212;
			public const int frameHeaderLayout = 2131165236;
			public const int frameMain = 2131165227;
			public const int htmlStatus = 2131165213;
			public const int htmlView = 2131165205;
			public const int htmlViewFooter = 2131165211;
			public const int imageView1 = 2131165184;
			public const int imgRefresh = 2131165208;
			public const int imgRefreshPullDown = 2131165210;
			public const int imgSettings = 2131165209;
			public const int imgSplash = 2131165215;
			public const int lblStatus = 2131165188;
			public const int linearLayout1 = 2131165193;
			public const int linearLayout2 = 2131165228;
			public const int linearLayout3 = 2131165219;
			public const int listDisplay = 2131165229;
			public const int loadingPushLogs = 2131165232;
			public const int loadingSpinner = 2131165206;
			public const int loadingSpinnerSplash = 2131165216;
			public const int lstRow = 2131165233;
			public const int lvPushLog = 2131165230;
			public const int mainLayout = 2131165200;
			public const int progressBar = 2131165190;
			public const int rootLayout = 2131165199;
			public const int progressLayout = 2131165231;
			public const int relativeLayout1 = 2131165224;
			public const int settingsLayout = 2131165207;
			public const int splashLayout = 2131165214;
			public const int textView1 = 2131165203;
			public const int txtAppId = 2131165186;
			public const int txtCacheSize = 2131165242;
			public const int txtCategory = 2131165221;
			public const int txtDate = 2131165220;
			public const int txtEmail = 2131165185;
			public const int txtGeoPrompt = 2131165192;
			public const int txtMessage = 2131165222;
			public const int txtTitle = 2131165218;
			public const int view1 = 2131165195;
			public const int view2 = 2131165197;
			public const int webBackLayout = 2131165201;
			public const int webFrameLayout = 2131165204;
			public const int webView = 2131165191;
			static Id() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			private Id() {
			}
		}
		public partial class Layout {
			// aapt resource value: 0x7f030000
			public const int ChoosePreview = 2130903040;
			
			// aapt resource value: 0x7f030001
			public const int DisabledApp = 2130903041;
			
			// aapt resource value: 0x7f030002
			public const int GeolocPrompt = 2130903042;
			
			// aapt resource value: 0x7f030003
			public const int Main = 2130903043;
			
			// aapt resource value: 0x7f030004
			public const int PushLogDetails = 2130903044;
			
			// aapt resource value: 0x7f030005
			public const int PushLogList = 2130903045;
			
			// aapt resource value: 0x7f030006
			public const int PushLogListItem = 2130903046;
			
			// aapt resource value: 0x7f030007
			public const int Settings = 2130903047;
			static Layout() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			private Layout() {
			}
		}
		public partial class String {
			public const int ApplicationName = 2130968577;

			public const int always_allow = 2130968600;

			public const int app_footer_type = 2130968585;

			public const int app_id = 2130968584;

			public const int app_name = 2130968579;

			public const int app_type = 2130968583;

			public const int app_url = 2130968586;

			public const int auto_update_body = 2130968588;

			public const int auto_update_head = 2130968587;

			public const int geoloc_prompt = 2130968601;

			public const int html_disabled = 2130968582;

			public const int html_error = 2130968581;

			public const int just_once = 2130968599;
			
			public const int library_name = 2130968578;

			public const int mayNeedNetwork = 2130968590;

			public const int Hello = 2130968576;
			
			public const int needNetwork = 2130968589;

			public const int ssl_error_expired = 2130968593;
			
			public const int ssl_error_idmismatch = 2130968596;

			public const int ssl_error_invalid = 2130968592;

			public const int ssl_error_invaliddate = 2130968595;
			
			public const int ssl_error_notyetvalid = 2130968597;
			
			public const int ssl_error_title = 2130968591;

			public const int ssl_error_untrusted = 2130968594;
			
			public const int proceed = 2130968598;

			public const int start_page = 2130968580;
			
			static String() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			private String() {
			}
		}
		public partial class Style {
			public const int appTheme = 2131034112;

			public const int geoloc_prompt = 2131034114;

			public const int lightTheme = 2131034113;
			
			public const int push_new_item = 2131034115;
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			private Style() {
			}
		}
	}
}
#pragma warning restore 1591

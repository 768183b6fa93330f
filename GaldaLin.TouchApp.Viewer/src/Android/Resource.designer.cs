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
			public const int secondary_container = 2131165234;
			public const int btnApproveAlways = 2131165198;
			public const int btnBackButton = 2131165217;
			public const int se_btnPreview = 2131165237;
			public const int se_btnClearCache = 2131165241;
			public const int imgDelete = 2131165226;
			public const int BtnDemo = 2131165189;
			public const int btnRejectSite = 2131165194;
			public const int se_btnPushLogList = 2131165238;
			public const int btnApproveOnce = 2131165196;
			public const int BtnPreview = 2131165187;
			public const int imgShare = 2131165225;
			public const int se_btnCacheUpdateAll = 2131165240;
			public const int se_btnCacheUpdate = 2131165239;
			public const int lnkView = 2131165223;
			public const int btnFixConnectivity = 2131165202;
			public const int dialogFragContainer = 2131165212;
			public const int frameHeaderLayout = 2131165236;
			public const int frameMain = 2131165227;
			public const int HtmlStatus = 2131165213;
			public const int HtmlView = 2131165205;
			public const int FooterWebView = 2131165211;
			public const int imageView1 = 2131165184;
			public const int main_refresh = 2131165208;
			public const int refreshPullDown = 2131165210;
			public const int main_settings = 2131165209;
			public const int SplashCustomImage = 2131165215;
			public const int PreviewStatus = 2131165188;
			public const int linearLayout1 = 2131165193;
			public const int linearLayout2 = 2131165228;
			public const int linearLayout3 = 2131165219;
			public const int listDisplay = 2131165229;
			public const int loadingPushLogs = 2131165232;
			public const int LoadingSpinner = 2131165206;
			public const int loadingSpinnerSplash = 2131165216;
			public const int lstRow = 2131165233;
			public const int lstPushLogs = 2131165230;
			public const int appwrap = 2131165200;
			public const int PreviewProgress = 2131165190;
			public const int rootLayout = 2131165199;
			public const int includeTransBar = 2131165231;
			public const int relativeLayout1 = 2131165224;
			public const int main_settings_row = 2131165207;
			public const int SplashCustomLayout = 2131165214;
			public const int textView1 = 2131165203;
			public const int PreviewAppId = 2131165186;
			public const int se_txtCacheSize = 2131165242;
			public const int txtCatName = 2131165221;
			public const int txtDate = 2131165220;
			public const int PreviewEmail = 2131165185;
			public const int txtOrigin = 2131165192;
			public const int txtMessage = 2131165222;
			public const int txtTitle = 2131165218;
			public const int view1 = 2131165195;
			public const int view2 = 2131165197;
			public const int webViewBackLayout = 2131165201;
			public const int webViewContainer = 2131165204;
			public const int webView = 2131165191;
			public const int se_btnHome = 2131165243;
			public const int title = 2131165244;
			public const int message = 2131165245;
			public const int date_time = 2131165246;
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
			public const int DisabledLayout = 2130903041;
			
			// aapt resource value: 0x7f030002
			public const int geo_loc_fragment = 2130903042;
			
			// aapt resource value: 0x7f030003
			public const int Main = 2130903043;
			
			// aapt resource value: 0x7f030004
			public const int pushlog_details = 2130903044;
			
			// aapt resource value: 0x7f030005
			public const int pushlog_listview = 2130903045;
			
			// aapt resource value: 0x7f030006
			public const int PushLogTemplate = 2130903046;
			
			// aapt resource value: 0x7f030007
			public const int settings = 2130903047;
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

			public const int local_file_path = 2130968602;

			public const int new_notification = 2130968603;

			public const int statusbar_offline = 2130968604;

			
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

/*
 * Checks the cache tools on the settings screen and how the app reacts to its app info: how soon a
 * normal build fetches it again, that a previewer keeps its saved copy, and how an inactive app
 * ends up on a disabled screen. Between phone starts the tests change the server's data files
 * through Edit, and they reach settings from the main screen through the Settings helper. Restarts
 * reuse one data directory by passing phone.Data, and setting next_appinfo_check to 0 makes the
 * next app info check due.
 */
using System.IO;
using System.Xml.Linq;
using Xunit;

namespace GaldaLin.TouchApp.Tests.Jobs
{
    public class SettingsAndDisabledJobTests
    {
        /// <summary>
        /// Rewrites one of the server's data files by plain text replacement; when from does not
        /// occur in the file, the file stays unchanged and the mistake only shows in later
        /// assertions.
        /// </summary>
        static void Edit(Server server, string file, string from, string to)
        {
            var path = Path.Combine(server.Data, file);
            File.WriteAllText(path, File.ReadAllText(path).Replace(from, to));
        }

        /// <summary>
        /// A fling down followed by a tap on main_settings opens the settings screen; the same
        /// phone is returned.
        /// </summary>
        static Phone Settings(Phone phone)
        {
            phone.Do("fling down");
            phone.Do("tap main_settings");
            return phone;
        }

        [Fact]
        public void SettingsUpdateAndClearTheCache()
        {
            using var server = new Server();
            // max-age=0 makes every file served for app 42 stale at once, so the update below has
            // to fetch again.
            File.WriteAllText(Path.Combine(server.Data, "42/cache-control.txt"), "max-age=0");
            var phone = new Phone(server, server.NormalAppInfo(42));
            phone.Do("link HtmlView about.html");
            // Keeps the path of the cache file for index.html to check later that the update
            // rewrites that same file.
            var index = phone.CachedFile($"{server.Url}/apps/42/index.html");
            File.WriteAllText(Path.Combine(server.Data, "42/www/about.html"), "<html><body>Cakes too.</body></html>");

            Settings(phone);
            // A small cache shows its size in KB with two decimals.
            Assert.Matches("\\[se_txtCacheSize\\] TextView \"\\d+\\.\\d\\dKB\"", phone.Screen);
            Assert.Contains("dialog: Update Cache now? [yes/no]", phone.Do("tap se_btnCacheUpdate"));
            phone.Do("dialog yes");
            Assert.DoesNotContain("dialog:", phone.Screen);
            // The same file path before and after the update, still holding the page, shows that
            // the entry was refreshed under its existing name.
            Assert.Equal(index, phone.CachedFile($"{server.Url}/apps/42/index.html"));
            Assert.Contains("Corner Bakery", File.ReadAllText(index));
            Assert.Contains("Cakes too.", phone.Cached($"{server.Url}/apps/42/about.html"));

            Assert.Contains("dialog: Update App now? [yes/no]", phone.Do("tap se_btnCacheUpdateAll"));
            phone.Do("dialog no");
            // The user cancels the update's progress dialog at once.
            phone.Do("tap se_btnCacheUpdate");
            // Positive answers the confirmation and Negative is pressed on the dialog shown next,
            // within one UI thread step; the screen must then have no dialog and no UI error.
            phone.OnUiThread(() => { ((dynamic)phone.Device("Dialog")).Positive(); ((dynamic)phone.Device("Dialog")).Negative(); });
            Assert.DoesNotContain("dialog:", phone.Do("screen"));
            Assert.Null(phone.UiError);
            Assert.Contains("dialog: Clear Cache now? [yes/no]", phone.Do("tap se_btnClearCache"));
            // Clearing shows 0KB with no decimals and leaves the app_cache directory empty.
            Assert.Contains("[se_txtCacheSize] TextView \"0KB\"", phone.Do("dialog yes"));
            Assert.Empty(Directory.GetFileSystemEntries(phone.PathOf("app_cache")));

            // A normal build has no preview button; the other buttons lead to the push log list
            // and to the main screen.
            Assert.DoesNotContain("se_btnPreview", phone.Screen);
            Assert.StartsWith("== PushLogListActivity", phone.Do("tap se_btnPushLogList"));
            phone.Do("back");
            Assert.StartsWith("== MainActivity", phone.Do("tap se_btnHome"));
        }

        [Fact]
        public void FreshFilesNeedNoUpdateAndBigCachesReadInMegabytes()
        {
            using var server = new Server();
            // 1100 × 1024 bytes of filler push the cache past one megabyte, so its size switches
            // to MB with two decimals.
            File.WriteAllText(Path.Combine(server.Data, "42/www/big.html"), "<html><body>" + new string('x', 1100 * 1024) + "</body></html>");
            var phone = new Phone(server, server.NormalAppInfo(42));
            phone.Do("link HtmlView big.html");

            Settings(phone);
            Assert.Matches("\\[se_txtCacheSize\\] TextView \"1\\.\\d\\dMB\"", phone.Screen);
            // Without max-age=0 every cached file is still fresh, so the update has nothing to do
            // and says so in a toast.
            Assert.Contains("toast: Cache Is Up To Date.", phone.Do("tap se_btnCacheUpdate"));
        }

        [Fact]
        public void UpdateAppRefreshesEveryStoredFileAndDropsTheGoneOnes()
        {
            using var server = new Server();
            var phone = new Phone(server, server.NormalAppInfo(42));
            phone.Do("link HtmlView news.html");
            phone.Do("link HtmlView about.html");
            File.WriteAllText(Path.Combine(server.Data, "42/www/about.html"), "<html><body>New about.</body></html>");
            // Both files were cached above before about.html changes and news.html is removed on
            // the server.
            File.Delete(Path.Combine(server.Data, "42/www/news.html"));

            Settings(phone);
            phone.Do("tap se_btnCacheUpdateAll");
            phone.Do("dialog yes");

            Assert.Contains("New about.", phone.Cached($"{server.Url}/apps/42/about.html"));
            // A file the server no longer has is dropped from the cache, so Cached returns null
            // for it.
            Assert.Null(phone.Cached($"{server.Url}/apps/42/news.html"));
        }

        [Fact]
        public void ThePreviewerOffersTheChooserAndNeverChecksItsAppInfo()
        {
            using var server = new Server();
            // A Phone without app info starts the previewer, which takes its app from the email
            // and app id typed in.
            var phone = new Phone(server);
            phone.Do("type PreviewEmail owner@example.com");
            phone.Do("type PreviewAppId 42");
            phone.Do("tap BtnPreview");
            // The saved app info is compared as text after a restart to show that the previewer
            // does not fetch it again, even though the server's copy now differs.
            var saved = File.ReadAllText(phone.PathOf("app_data/appinfo.xml"));
            Edit(server, "42/app.xml", "<MemberId>", "<Orientation>landscape</Orientation><MemberId>");

            new Phone(server, data: phone.Data);
            Assert.Equal(saved, File.ReadAllText(phone.PathOf("app_data/appinfo.xml")));
            Settings(phone);
            // Settings in the previewer has the preview button, which opens the chooser.
            Assert.StartsWith("== ChoosePreviewActivity", phone.Do("tap se_btnPreview"));
        }

        [Fact]
        public void ANormalBuildTakesItsAppInfoAtMostHourly()
        {
            using var server = new Server();
            // The extra elements go in before MemberId so that they land inside the app element.
            Edit(server, "42/app.xml", "<MemberId>", "<Orientation>landscape</Orientation><UserAgent>Bakery/1.0</UserAgent><MemberId>");
            var phone = new Phone(server, server.NormalAppInfo(42));

            var info = XDocument.Load(phone.PathOf("app_data/appinfo.xml")).Root;
            Assert.Equal("landscape", (string)info.Element("Orientation"));
            Assert.Equal("Bakery/1.0", (string)info.Element("UserAgent"));
            // DisabledUri is stored as an absolute url on the test server.
            Assert.Equal($"{server.Url}/apps/42/disabled.html", (string)info.Element("DisabledUri"));

            Edit(server, "42/app.xml", "landscape", "portrait");
            // A restart straight away reuses the stored app info, so the server's switch to
            // portrait is not picked up.
            new Phone(server, server.NormalAppInfo(42), phone.Data);
            Assert.Equal("landscape", (string)XDocument.Load(phone.PathOf("app_data/appinfo.xml")).Root.Element("Orientation"));
        }

        [Fact]
        public void AnInactiveAppShowsItsDisabledPage()
        {
            using var server = new Server();
            var phone = new Phone(server, server.NormalAppInfo(43));

            // An inactive app opens only the disabled screen, with no main screen beneath it.
            Assert.StartsWith("== DisabledAppActivity   [stack: DisabledAppActivity]", phone.Screen);
            Assert.Contains($"[webView] WebView {server.Url}/apps/43/disabled.html \"Old Shop is closed\"", phone.Screen);
            // Turning the network off is passed on to the web view.
            phone.Do("net off");
            Assert.False((bool)phone.View("webView").NetworkAvailable);

            // An app turned off on the server leaves for the disabled screen at its start.
            Edit(server, "42/app.xml", "<DisabledUri>", "<IsActive>false</IsActive><DisabledUri>");
            // Marking app 42 inactive before its first start sends it straight to the disabled
            // screen without a UI error.
            var off = new Phone(server, server.NormalAppInfo(42));
            Assert.StartsWith("== DisabledAppActivity   [stack: DisabledAppActivity]", off.Screen);
            Assert.Null(off.UiError);

            Edit(server, "43/app.xml", "<IsActive>false</IsActive>", "<IsActive>true</IsActive>");
            // Although it is active again on the server, app 43 still starts disabled on the same
            // data, because its stored app info is not due for a check.
            var again = new Phone(server, server.NormalAppInfo(43), phone.Data);
            Assert.StartsWith("== DisabledAppActivity", again.Screen);
            // Making the check due and leaving the disabled screen lets the next start read the
            // active app info and open the main screen.
            again.SetPreference("next_appinfo_check", 0);
            again.Do("back");
            Assert.StartsWith("== MainActivity", new Phone(server, server.NormalAppInfo(43), phone.Data).Screen);
        }

        [Fact]
        public void TheDisabledPageFallsBackToTheBundledPageThenToText()
        {
            using var server = new Server();
            // Removing the page's path from app 43's disabled url makes the app show its bundled
            // disabled page instead.
            Edit(server, "43/app.xml", "/apps/43/disabled.html", "");
            var phone = new Phone(server, server.NormalAppInfo(43));
            Assert.Contains("[webView] WebView file:///android_asset/baseFiles/disabled.html \"Disabled\"", phone.Screen);

            // A copy of the app directory lets the bundled page be deleted without touching the
            // shared app; with that page gone, the last fallback is an error dialog with plain
            // text.
            var app = Phone.CopyOfApp();
            File.Delete(Path.Combine(app, "Assets/baseFiles/disabled.html"));
            var bare = new Phone(server, server.NormalAppInfo(43), appDir: app);
            Assert.Contains("\"ERROR\": Disabled This app has been disabled.", bare.Screen);
        }

        [Fact]
        public void OtherScreensLeaveForTheDisabledScreen()
        {
            using var server = new Server();
            var phone = new Phone(server, server.NormalAppInfo(42));
            phone.Do("push msg=Hello title=News id=5");
            Edit(server, "42/app.xml", "<DisabledUri>", "<IsActive>false</IsActive><DisabledUri>");
            // The check that is now due fetches app info that says inactive.
            phone.SetPreference("next_appinfo_check", 0);
            Settings(phone);
            // Leaving settings moves to the disabled screen.
            Assert.StartsWith("== DisabledAppActivity", phone.Do("back"));

            // A notification tapped afterwards also ends on the disabled screen alone, not on the
            // push log details.
            phone.Do("notification 1");

            Assert.StartsWith("== DisabledAppActivity   [stack: DisabledAppActivity]", phone.Screen);
        }
    }
}

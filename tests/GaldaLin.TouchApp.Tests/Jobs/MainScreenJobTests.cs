using System.IO;
using System.Threading;
using Xunit;

namespace GaldaLin.TouchApp.Tests.Jobs
{
    public class MainScreenJobTests
    {
        /// <summary>
        /// Server.NormalAppInfo turns push and footer on, so the phone skips the preview chooser
        /// and opens the main screen on app 42's index.html.
        /// </summary>
        static Phone Normal(Server server) => new Phone(server, server.NormalAppInfo(42));

        [Fact]
        public void BrowsingStoresWhatWasSeen()
        {
            using var server = new Server();
            var phone = Normal(server);
            Assert.Contains($"[HtmlView] WebView {server.Url}/apps/42/index.html \"Corner Bakery\"", phone.Screen);
            // 8 is Android's value for a gone view, so the splash layout is hidden.
            Assert.Equal(8, (int)phone.View("SplashCustomLayout").Visibility);

            phone.Do("link HtmlView about.html");
            Assert.Contains("\"About us\": About us Baking bread", phone.Screen);
            phone.Do("link HtmlView latest.html");

            Assert.Contains("Baking bread", phone.Cached($"{server.Url}/apps/42/about.html"));
            Assert.Contains("font-family", phone.Cached($"{server.Url}/apps/42/style.css"));
            Assert.Contains("Rye bread", phone.Cached($"{server.Url}/apps/42/news.html"));
            Assert.Contains($"<specialResponse for=\"{server.Url}/apps/42/latest.html\" type=\"Redirect\" newUri=\"{server.Url}/apps/42/news.html\"",
                File.ReadAllText(phone.PathOf("app_cache/assets.xml")));

            // The redirect adds no history step: one back from news.html returns to about.html, a
            // second goes to the start page, and a third leaves the app for the home screen.
            Assert.Contains("\"About us\"", phone.Do("back"));
            phone.Do("back");
            Assert.Contains("\"Corner Bakery\"", phone.Screen);
            Assert.StartsWith("== (home screen)", phone.Do("back"));
        }

        [Fact]
        public void OfflineStoredPagesShowAndOthersGetTheOfflinePage()
        {
            using var server = new Server();
            var phone = Normal(server);
            phone.Do("link HtmlView about.html");
            // The server stops before the network goes off, so any page that still shows can only
            // come from the phone's store.
            server.Stop();

            phone.Do("net off");
            Assert.False((bool)phone.View("HtmlView").NetworkAvailable);
            phone.Do("link HtmlView index.html");
            Assert.Contains("\"Corner Bakery\": Welcome", phone.Screen);

            // contact.html was never seen, so the bundled offline page shows instead, with a url
            // query ending in index.html, the title Offline and a status line.
            phone.Do("link HtmlView contact.html");
            Assert.Contains("[HtmlView] WebView file:///android_asset/baseFiles/offline.html?url=", phone.Screen);
            Assert.Contains("index.html \"Offline\"", phone.Screen);
            Assert.Contains("[HtmlStatus] TextView \"You are offline. Showing saved pages.\"", phone.Screen);

            // Restart binds the same address, so the URLs the phone stored still match.
            server.Restart();
            phone.Do("net on");
            Assert.DoesNotContain("HtmlStatus", phone.Screen);
            Assert.True((bool)phone.View("HtmlView").NetworkAvailable);
        }

        [Fact]
        public void RefreshLoadsTheNewVersionAndTheSettingsRowComesAndGoes()
        {
            using var server = new Server();
            var phone = Normal(server);
            phone.Do("link HtmlView about.html");
            // The server now holds a newer about.html than the stored one, so later checks can
            // tell a network reload from the stored copy. server.Data is a copy, so the shipped
            // data is untouched.
            File.WriteAllText(Path.Combine(server.Data, "42/www/about.html"), "<html><head><title>About us</title></head><body>Now also cakes.</body></html>");

            Assert.Contains("\"About us\": Now also cakes.", phone.Do("pull"));
            Assert.Contains("Now also cakes.", phone.Cached($"{server.Url}/apps/42/about.html"));

            // A downward fling shows the refresh row. It is still there after 1.5 seconds, hides
            // by itself within the ten seconds Eventually waits, and an upward fling hides it at
            // once.
            Assert.Contains("[main_refresh]", phone.Do("fling down"));
            Thread.Sleep(1500);
            Assert.Contains("[main_refresh]", phone.Do("screen"));
            Phone.Eventually(() => !phone.Do("screen").Contains("[main_refresh]"));
            phone.Do("fling down");
            Assert.DoesNotContain("[main_refresh]", phone.Do("fling up"));

            phone.Do("fling down");
            File.WriteAllText(Path.Combine(server.Data, "42/www/about.html"), "<html><head><title>About us</title></head><body>And pies.</body></html>");
            // The page changes again just before the tap, so seeing And pies. shows that the row's
            // refresh button reloaded from the server.
            Assert.Contains("And pies.", phone.Do("tap main_refresh"));
            phone.Do("fling down");
            Assert.StartsWith("== SettingsActivity", phone.Do("tap main_settings"));
        }

        [Fact]
        public void TouchesBelowTheLimitsNeitherRefreshNorShowSettings()
        {
            using var server = new Server();
            var phone = Normal(server);
            // index.html now reads Changed, so any refresh would replace the start title. The
            // first touch ends 110 pixels below where it went down, under 192, which is 15% of
            // 1280. The second moves 300 pixels in 1000 milliseconds, under 560 pixels a second,
            // which is 3.5 times 160.
            File.WriteAllText(Path.Combine(server.Data, "42/www/index.html"), "<html><head><title>Changed</title></head><body>Changed</body></html>");

            // A pull of 100 pixels stays under 15% of the 1280 pixel screen.
            Assert.Contains("\"Corner Bakery\"", phone.Touch((0, 0, 40), (400, 2, 50), (800, 2, 150), (1600, 1, 150)));
            // 300 pixels in a second is slower than 3.5 times the 160 dpi density.
            Assert.DoesNotContain("[main_refresh]", phone.Touch((0, 0, 300), (1000, 1, 600)));
        }

        [Fact]
        public void TheFooterLoadsItsLinksWhereTheAppHasAPlace()
        {
            using var server = new Server();
            var phone = Normal(server);
            Assert.Contains($"[FooterWebView] WebView {server.Url}/apps/42/footer.html \"Footer\"", phone.Screen);
            Assert.Contains("showCounter('25')", (System.Collections.Generic.List<string>)phone.View("FooterWebView").Scripts);

            // A plain footer link opens in the main web view. Native links become actions: browse
            // opens a page, and share, sms, event and camera send intents carrying the text after
            // the slash or the decoded query values.
            Assert.Contains("\"About us\"", phone.Do("link FooterWebView about.html"));
            Assert.Contains("\"News\"", phone.Do("link FooterWebView native:browse/news.html"));
            Assert.Contains("sent to another app: android.intent.action.SEND text/plain android.intent.extra.TEXT=Fresh bread", phone.Do("link FooterWebView native:share/Fresh bread"));
            Assert.Contains("sent to another app: android.intent.action.VIEW sms: sms_body=Hi", phone.Do("link FooterWebView native:sms/Hi"));
            Assert.Contains("sent to another app: android.intent.action.INSERT vnd.android.cursor.item/event title=Tasting", phone.Do("link FooterWebView native:event/Tasting"));
            Assert.Contains("sent to another app: android.media.action.IMAGE_CAPTURE email=a@b.c subject=Loaf", phone.Do("link FooterWebView native:camera/photo?email=a%40b.c&subject=Loaf"));
            Assert.StartsWith("== PushLogListActivity", phone.Do("link FooterWebView native:pushlog"));

            // A footer page whose body is only whitespace, or settings without FooterBaseUri,
            // leave no footer view.
            File.WriteAllText(Path.Combine(server.Data, "42/www/empty.html"), "<html><body> </body></html>");
            var empty = new Phone(server, server.NormalAppInfo(42).Replace("footer.html", "empty.html"));
            Assert.DoesNotContain("FooterWebView", empty.Screen);
            Assert.DoesNotContain("FooterWebView", new Phone(server, server.NormalAppInfo(42, footer: false)).Screen);
        }

        [Fact]
        public void DownloadsGoToTheDownloadManager()
        {
            using var server = new Server();
            var phone = Normal(server);

            // A PDF link goes to the download manager instead of the web view. The test checks the
            // toast and the entry with its type and User-Agent, and the start page stays on
            // screen.
            phone.Do("link HtmlView files/menu.pdf");

            Assert.Contains("toast: Download started", phone.Screen);
            Assert.Contains($"download 1: {server.Url}/apps/42/files/menu.pdf (application/pdf; User-Agent Mozilla/5.0", phone.Screen);
            // The file comes from a background download, so the test polls for it.
            Phone.Eventually(() => File.Exists(phone.PathOf("Download/menu.pdf")));
            Assert.Contains("\"Corner Bakery\"", phone.Screen);
        }

        [Fact]
        public void TheLocationPromptAnswersThePage()
        {
            using var server = new Server();
            var phone = Normal(server);

            // Each of the three prompt buttons answers the page with its own allow and retain pair
            // and closes the prompt.
            Assert.Contains($"[txtOrigin] TextView \"{server.Url} wants to use your location.\"", phone.Do("geo " + server.Url));
            Assert.Contains($"geolocation {server.Url}: allow=True retain=False", phone.Do("tap btnApproveOnce"));
            Assert.DoesNotContain("txtOrigin", phone.Screen);
            phone.Do("geo " + server.Url);
            Assert.Contains("allow=False retain=False", phone.Do("tap btnRejectSite"));
            phone.Do("geo " + server.Url);
            Assert.Contains("allow=True retain=True", phone.Do("tap btnApproveAlways"));
        }

        [Fact]
        public void NewWindowsAndFullScreenViews()
        {
            using var server = new Server();
            var phone = Normal(server);

            Assert.Contains("event: new window: a web view was given", phone.Do("window"));
            Assert.DoesNotContain("HtmlView", phone.Do("fullscreen"));
            Assert.Contains("event: full-screen view hidden", phone.Do("back"));
            Assert.Contains("[HtmlView]", phone.Screen);
        }
    }
}

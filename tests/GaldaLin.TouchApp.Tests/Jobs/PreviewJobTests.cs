using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace GaldaLin.TouchApp.Tests.Jobs
{
    public class PreviewJobTests
    {
        /// <summary>
        /// An empty string before the first registration lets the Eventually checks poll without a
        /// file check of their own.
        /// </summary>
        static string Hub(Phone phone) => File.Exists(phone.PathOf("hub_registrations.log")) ? File.ReadAllText(phone.PathOf("hub_registrations.log")) : "";

        static void Preview(Phone phone, string email = "owner@example.com", string appId = "42")
        {
            phone.Do("type PreviewEmail " + email);
            phone.Do("type PreviewAppId " + appId);
            phone.Do("tap BtnPreview");
        }

        [Fact]
        public void LaunchOpensTheChooserOrTheMainScreen()
        {
            using var server = new Server();
            // Without appInfo, no appinfo.xml reaches the phone's assets, which sends it to the
            // chooser.
            var preview = new Phone(server);
            Assert.StartsWith("== ChoosePreviewActivity", preview.Screen);
            Assert.Contains("[PreviewEmail] EditText \"\"", preview.Screen);

            var normal = new Phone(server, server.NormalAppInfo(42));
            Assert.StartsWith("== MainActivity   [stack: MainActivity]", normal.Screen);
            Assert.Contains("\"Corner Bakery\"", normal.Screen);
        }

        [Fact]
        public void PreviewingAnAppStoresItAndOpensItFromTheCache()
        {
            using var server = new Server();
            var phone = new Phone(server);

            Preview(phone);

            Assert.StartsWith("== MainActivity   [stack: MainActivity]", phone.Screen);
            Assert.Contains($"[HtmlView] WebView {server.Url}/apps/42/index.html \"Corner Bakery\"", phone.Screen);
            var info = XDocument.Load(phone.PathOf("app_data/appinfo.xml")).Root;
            Assert.Equal("42", (string)info.Attribute("id"));
            Assert.Equal("Preview", (string)info.Element("Build"));
            Assert.Equal("portrait", (string)info.Element("Orientation"));
            Assert.True(File.Exists(phone.PathOf("app_data/splash.png")));
            // The server lists every web file of the app, so the stored index includes menu.pdf
            // although no page for it was opened. Each listed path must exist under app_cache.
            var stored = XDocument.Load(phone.PathOf("app_cache/assets.xml")).Root.Elements("fileData").Select(f => (string)f.Attribute("path")).ToList();
            Assert.Contains("42/index.html", stored);
            Assert.Contains("42/files/menu.pdf", stored);
            Assert.All(stored, p => Assert.True(File.Exists(phone.PathOf("app_cache/" + p)), p));
            // The hub registration runs in the background, so the test polls for app 42's tag.
            Phone.Eventually(() => Hub(phone).Contains("tags=appId_42"));

            server.Stop();
            phone.Do("net off");
            phone.Do("fling down");
            phone.Do("tap main_refresh");
            Assert.Contains($"[HtmlView] WebView {server.Url}/apps/42/index.html \"Corner Bakery\"", phone.Screen);
        }

        [Fact]
        public void PreviewErrorsLeaveTheChooser()
        {
            using var server = new Server();
            var phone = new Phone(server);

            phone.Do("tap BtnPreview");
            Assert.Contains("[PreviewStatus] TextView \"Email and Application Id are required\"", phone.Screen);

            // A wrong address gets an empty answer: the chooser stays, its button is enabled again
            // and nothing is stored.
            Preview(phone, "someone@example.com");
            Assert.StartsWith("== ChoosePreviewActivity", phone.Screen);
            Assert.DoesNotContain("(disabled)", phone.Screen);
            Assert.False(File.Exists(phone.PathOf("app_data/appinfo.xml")));
            Assert.False(File.Exists(phone.PathOf("app_cache/assets.xml")));

            // A file of the list that the server cannot serve fails the cache update.
            File.WriteAllText(Path.Combine(server.Data, "42/www/faq#1.html"), "<html><body>FAQ</body></html>");
            // The '#' in the listed URL starts a fragment, so the phone asks for a path the server
            // lacks, and the whole update fails.
            Preview(phone);
            Assert.StartsWith("== ChoosePreviewActivity", phone.Screen);
            Assert.DoesNotContain("(disabled)", phone.Screen);

            server.Stop();
            Preview(phone);
            Assert.Contains("No connectivity.  Please connect to the internet and try again.", phone.Screen);

            // The user leaves while the setup waits for the server.
            var button = phone.View("BtnPreview");
            // The click and the back press run as one UI message, so the chooser closes while the
            // setup waits for the stopped server. A null UiError afterwards shows that the setup's
            // later steps did not crash the UI loop.
            phone.OnUiThread(() => { button.PerformClick(); ((dynamic)phone.Device("Top")).OnBackPressed(); });
            phone.Do("screen");
            Assert.Null(phone.UiError);
        }

        [Fact]
        public void DemoEmptiesThePreviewAndShowsTheBundledHomePage()
        {
            using var server = new Server();
            var phone = new Phone(server);
            Preview(phone);
            phone.Do("push msg=Hello title=News id=5");
            Assert.Contains("notification 1: News | Hello", phone.Screen);
            phone.Do("fling down");
            phone.Do("tap main_settings");
            phone.Do("tap se_btnPreview");
            Assert.Contains("[PreviewEmail] EditText \"owner@example.com\"", phone.Screen);

            // Demo drops the preview: the bundled home page shows, the notification goes, the
            // settings, cache and push log rows are removed, and the last hub registration carries
            // no tags.
            phone.Do("tap BtnDemo");

            Assert.StartsWith("== MainActivity   [stack: MainActivity]", phone.Screen);
            Assert.Contains("[HtmlView] WebView file:///android_asset/Demo/home.html \"Demo\"", phone.Screen);
            Assert.DoesNotContain("notification 1", phone.Screen);
            Assert.False(File.Exists(phone.PathOf("app_data/appinfo.xml")));
            Assert.Empty(Directory.GetFileSystemEntries(phone.PathOf("app_cache")));
            using (var db = new SQLite.SQLiteConnection(phone.PathOf("app_data/PushLog.db")))
                Assert.Equal(0, db.ExecuteScalar<int>("SELECT COUNT(*) FROM Logs"));
            Phone.Eventually(() => Hub(phone).TrimEnd().EndsWith("tags="));
        }
    }
}

/*
 * Drives a simulated phone against a local test server to check push handling from end to end: hub
 * registration, notifications, the push log list and its details screen. Each test builds a
 * Server, starts one or more Phone instances on it, sends commands through Do and reads back the
 * text form of the screen, which Do also returns. A Phone built with an earlier phone's Data
 * reuses that data directory, so it acts as a restart of the same install. The server's app 42
 * holds twenty-five push logs, with News 25 the newest.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace GaldaLin.TouchApp.Tests.Jobs
{
    public class PushJobTests
    {
        /// <summary>
        /// Starts a normal-build install of app 42 with its own fresh data directory.
        /// </summary>
        static Phone Normal(Server server) => new Phone(server, server.NormalAppInfo(42));
        /// <summary>
        /// Returns the lines the hub registration wrote to the phone's log, or an empty array
        /// before anything has registered, so a Length check can be polled before the file exists.
        /// </summary>
        static string[] Hub(Phone phone) => File.Exists(phone.PathOf("hub_registrations.log")) ? File.ReadAllLines(phone.PathOf("hub_registrations.log")) : new string[0];
        /// <summary>
        /// Counts the list rows by their title labels, since each row in the push log list renders
        /// one line tagged [title].
        /// </summary>
        static int Rows(string screen) => screen.Split('\n').Count(l => l.Contains("[title]"));

        [Fact]
        public void RegistrationHappensOnceAWeek()
        {
            using var server = new Server();
            var phone = Normal(server);
            // Registration runs in the background, so the first start is polled until exactly one
            // hub line appears.
            Phone.Eventually(() => Hub(phone).Length == 1);
            Assert.StartsWith("hub=app42 id=gcm-", Hub(phone)[0]);

            // A restart on the same data, before registration is due again, must leave the hub log
            // at one line.
            new Phone(server, server.NormalAppInfo(42), phone.Data);
            Assert.Single(Hub(phone));

            // Rewriting the stored preferences makes the next start register again:
            // next_registration set to 1 makes registration due, and the tags array is what the
            // new hub line must end with.
            var prefs = phone.PathOf("shared_prefs/PreferencesFile.json");
            var stored = JsonNode.Parse(File.ReadAllText(prefs));
            stored["next_registration"] = 1;
            stored["tags"] = new JsonArray("appId_42");
            File.WriteAllText(prefs, stored.ToJsonString());
            new Phone(server, server.NormalAppInfo(42), phone.Data);
            Phone.Eventually(() => Hub(phone).Length == 2);
            Assert.EndsWith("tags=appId_42", Hub(phone)[1]);

            // With push turned off in its app info this install never registers, and because it
            // has its own data directory its hub log is read apart from the first phone's.
            var quiet = new Phone(server, server.NormalAppInfo(42, push: false));
            Assert.Empty(Hub(quiet));
        }

        [Fact]
        public void APushShowsANotificationThatOpensItsLog()
        {
            using var server = new Server();
            var phone = Normal(server);

            // The id ties the push to a log the server already holds, which is the log the
            // notification opens below.
            phone.Do("push msg=Fresh rye bread is back on Friday mornings, come early to get a loaf title=News id=24");

            // The notification line lists the title, the message and a second copy of the message
            // broken by ' / '.
            Assert.Contains("notification 1: News | Fresh rye bread is back on Friday mornings, come early to get a loaf"
                + " | Fresh rye bread is back on Friday / mornings, come early to get a loaf", phone.Screen);
            phone.Do("notification 1");
            // Opening the notification builds the back stack as main screen, list, then details,
            // so leaving the details lands on the list.
            Assert.StartsWith("== PushLogDetailsActivity   [stack: MainActivity > PushLogListActivity > PushLogDetailsActivity]", phone.Screen);
            Assert.Contains("[txtTitle] TextView \"News 24\"", phone.Screen);

            // The list below the details is created only now, so it comes up without the deleted log.
            Assert.StartsWith("== PushLogListActivity", phone.Do("tap imgDelete"));
            Assert.DoesNotContain("\"News 24\"", phone.Screen);
            Assert.Contains("\"News 23\"", phone.Screen);
            phone.Do("back");
            // A push with a url but no title or id gets the default title and opens that page when
            // it is tapped.
            phone.Do($"push msg=Hi url={server.Url}/apps/42/about.html");
            Assert.Contains("notification 1: New notification | Hi", phone.Screen);
            Assert.Contains("\"About us\"", phone.Do("notification 1"));
            // A log that the server does not have opens the app instead.
            Assert.Contains("notification 1: Gone | Lost", phone.Do("push msg=Lost title=Gone id=99"));
            // With no log 99 on the server, tapping the notification starts the main screen as the
            // only entry on the stack.
            Assert.StartsWith("== MainActivity   [stack: MainActivity]", phone.Do("notification 1"));
            // exturl=true hands the url to another app as a VIEW intent instead of loading it
            // inside the app.
            phone.Do($"push msg=Out url={server.Url}/apps/42/news.html exturl=true");
            Assert.Contains($"sent to another app: android.intent.action.VIEW {server.Url}/apps/42/news.html", phone.Do("notification 1"));
        }

        [Fact]
        public void PushesThatShowNothing()
        {
            using var server = new Server();
            var phone = Normal(server);

            // A geo push is held back while the phone has no location yet.
            Assert.DoesNotContain("notification", phone.Do("push geo={\"m\":\"Near\",\"r\":10,\"lt\":52.05,\"ln\":4.0}"));
            phone.Do("location 52.0 4.0");
            // The target lies 0.05 degrees of latitude from the phone, which is outside radius 1,
            // so nothing shows, but inside radius 10, so the next push appears with the default
            // title and its m text.
            Assert.DoesNotContain("notification", phone.Do("push geo={\"m\":\"Far\",\"r\":1,\"lt\":52.05,\"ln\":4.0}"));
            Assert.Contains("notification 1: New notification | Near", phone.Do("push geo={\"m\":\"Near\",\"r\":10,\"lt\":52.05,\"ln\":4.0}"));

            // App 43 is inactive on the server, so a push to it shows no notification.
            var disabled = new Phone(server, server.NormalAppInfo(43));
            Assert.DoesNotContain("notification", disabled.Do("push msg=Closed title=Shop"));
        }

        [Fact]
        public void TheListShowsTheNewestPageAndLoadsMoreOnScrolling()
        {
            using var server = new Server();
            var phone = Normal(server);

            phone.Do("link FooterWebView native:pushlog");
            // The first page holds ten rows, newest first, and News 25 sits on screen line index
            // 4.
            Assert.Equal(10, Rows(phone.Screen));
            Assert.Contains("[title] TextView \"News 25\"", phone.Screen.Split('\n')[4]);
            Assert.Contains("background #005151", phone.Screen);

            // A delete from details reloads the first page; the next pages go on right after its last row.
            for (int i = 0; i < 3 && Rows(phone.Screen) < 20; i++) phone.Do("scroll lstPushLogs");
            // With two pages loaded, item 15 is News 10, because the rows count down from News 25.
            Assert.Contains("[txtTitle] TextView \"News 10\"", phone.Do("item lstPushLogs 15"));
            // Deleting from the details screen returns to a list reloaded from its first page.
            phone.Do("tap imgDelete");
            // Scrolls until all 24 remaining logs are listed, with at most five attempts so that a
            // stalled load fails the count below instead of looping.
            for (int i = 0; i < 5 && Rows(phone.Screen) < 24; i++) phone.Do("scroll lstPushLogs");
            var titles = phone.Screen.Split('\n').Where(l => l.Contains("[title]")).ToList();
            Assert.Equal(24, titles.Count);
            // Distinct titles show that no page repeated rows around the deleted log.
            Assert.Equal(24, titles.Distinct().Count());
            // The reloaded first page ends at News 16, so the second page must start at News 15,
            // which puts News 15 and News 14 at rows 10 and 11.
            Assert.Contains("\"News 15\"", titles[10]);
            Assert.Contains("\"News 14\"", titles[11]);
        }

        [Fact]
        public void DetailsMarkReadDeleteShareAndOpenLinks()
        {
            using var server = new Server();
            var phone = Normal(server);
            phone.Do("link FooterWebView native:pushlog");

            phone.Do("item lstPushLogs 0");
            Assert.Contains("[txtMessage] TextView \"Message number 25 from the Corner Bakery\"", phone.Screen);
            // Share sends the message as plain text to another app through a SEND intent.
            Assert.Contains("sent to another app: android.intent.action.SEND text/plain android.intent.extra.TEXT=Message number 25", phone.Do("tap imgShare"));
            phone.Do("tap btnBackButton");
            // Back on the list, the line of the row just read shows a changed background.
            Assert.Contains("background #003f3f", phone.Screen.Split('\n')[3]);
            phone.Do("back");
            // Returning to the main screen updates the footer counter: one of 25 logs has been
            // read, so the footer script receives 24.
            Assert.Contains("showCounter('24')", (System.Collections.Generic.List<string>)phone.View("FooterWebView").Scripts);

            phone.Do("link FooterWebView native:pushlog");
            phone.Do("item lstPushLogs 0");
            phone.Do("tap imgDelete");
            Assert.DoesNotContain("\"News 25\"", phone.Screen);
            Assert.Contains("[title] TextView \"News 24\"", phone.Screen);

            // With News 25 deleted, item 4 is News 20, whose link opens a page inside the app.
            phone.Do("item lstPushLogs 4");
            Assert.Contains($"\"News\": News Rye bread", phone.Do("tap lnkView"));
            phone.Do("link FooterWebView native:pushlog");
            // Loads two pages, trying at most three times, so that item 12 is reachable; counting
            // down from News 24, it is News 12.
            for (int i = 0; i < 3 && Rows(phone.Screen) < 20; i++) phone.Do("scroll lstPushLogs");
            phone.Do("item lstPushLogs 12");
            Assert.Contains("[txtTitle] TextView \"News 12\"", phone.Screen);
            // This log's link points outside the app, so it goes out as a VIEW intent.
            Assert.Contains("sent to another app: android.intent.action.VIEW http://partner.example/offers", phone.Do("tap lnkView"));
        }

        [Fact]
        public void AMissingLogClosesItsDetails()
        {
            using var server = new Server();
            var phone = Normal(server);
            phone.Do("push msg=Hello title=News id=5");
            // Deleting the row from the phone's local database leaves the notification pointing at
            // a log the details screen cannot load.
            using (var db = new SQLite.SQLiteConnection(phone.PathOf("app_data/PushLog.db")))
                db.Execute("DELETE FROM Logs WHERE Id = ?", 5);

            phone.Do("notification 1");

            // The details screen reports the missing log and closes, which leaves the list on top.
            Assert.Contains("toast: Message Could Not Be Found", phone.Screen);
            Assert.StartsWith("== PushLogListActivity", phone.Screen);
        }

        [Fact]
        public void TheListRefreshesFromTheServerOnlyWhenDue()
        {
            using var server = new Server();
            var phone = Normal(server);
            // Adds log 26 on the server after the phone has started: the closing bracket of the
            // JSON array is cut off and a new object is appended with the bracket.
            var logs = Path.Combine(server.Data, "42/pushlogs.json");
            File.WriteAllText(logs, File.ReadAllText(logs).TrimEnd().TrimEnd(']') +
                ",{\"Id\":26,\"ApplicationId\":42,\"Title\":\"News 26\",\"Message\":\"Late\",\"Data\":\"{}\",\"DateSent\":\"2026-11-26T09:00:00Z\"}]");

            // Opening the list straight away shows the logs fetched earlier and not the new one.
            Assert.DoesNotContain("News 26", phone.Do("link FooterWebView native:pushlog"));
            phone.Do("back");
            // An arriving push makes a refresh due, so the next opening of the list fetches log
            // 26.
            phone.Do("push msg=Ping");
            Assert.Contains("[title] TextView \"News 26\"", phone.Do("link FooterWebView native:pushlog"));
        }
    }
}

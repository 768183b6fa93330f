/*
 * Tests the AppInfo settings record: its XML round trip, the defaults taken for absent elements,
 * unknown elements kept for writing back, and the rules for orientation. Read parses a UTF-8
 * string through FromStream, and the round trip writes into a MemoryStream and rewinds it before
 * reading.
 */
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using GaldaLin.TouchApp;
using Xunit;

namespace GaldaLin.TouchApp.Tests.Library
{
    public class AppInfoTests
    {
        static AppInfo Read(string xml) => AppInfo.FromStream(new MemoryStream(Encoding.UTF8.GetBytes(xml)));

        [Fact]
        public void SettingsSurviveWriteAndRead()
        {
            var info = new AppInfo
            {
                AppId = 42, WebUrl = "http://127.0.0.1:5080/apps/42/index.html", Build = AppInfo.BuildType.Demo,
                Orientation = "landscape", MemberEmail = "owner@example.com", FooterBaseUri = "http://127.0.0.1:5080/apps/42/footer.html",
                IsActive = false, GProjectNumber = "123456789012", AzureHubPath = "hub"
            };
            var stream = new MemoryStream();
            info.WriteToStream(stream);
            // The stream must be rewound after writing, or FromStream would begin reading at its
            // end.
            stream.Position = 0;

            var back = AppInfo.FromStream(stream);

            Assert.Equal(42, back.AppId);
            Assert.Equal(info.WebUrl, back.WebUrl);
            Assert.Equal(AppInfo.BuildType.Demo, back.Build);
            Assert.Equal("landscape", back.Orientation);
            Assert.Equal("owner@example.com", back.MemberEmail);
            Assert.Equal(info.FooterBaseUri, back.FooterBaseUri);
            Assert.False(back.IsActive);
            Assert.Equal("123456789012", back.GProjectNumber);
            Assert.Equal("hub", back.AzureHubPath);
        }

        [Fact]
        public void AbsentElementsTakeTheirDefaults()
        {
            // Only the id attribute and WebUrl are given, so every other value must come from a
            // default.
            var info = Read("<AppInfo id=\"7\"><WebUrl>http://h/</WebUrl></AppInfo>");

            Assert.Equal(7, info.AppId);
            Assert.Equal(1, info.AppInfoVersion);
            Assert.Equal((int)AppType.Online, info.AppType);
            Assert.Equal(AppInfo.BuildType.Normal, info.Build);
            Assert.Equal("auto", info.Orientation);
            Assert.True(info.IsActive);
            Assert.True(info.EnableZoom);
            Assert.True(info.MobileView);
            Assert.True(info.CanPreview);
            Assert.Equal("Tenant", info.MultiTenantTitle);
            // Every property that is not an int and has a DefaultValue attribute must read back
            // that value; int properties are skipped here, and the property name serves as the
            // failure message.
            foreach (var member in typeof(AppInfo).GetProperties())
                if (member.GetCustomAttribute<DefaultValueAttribute>() is DefaultValueAttribute byDefault && member.PropertyType != typeof(int))
                    Assert.True(Equals(byDefault.Value, member.GetValue(info)), member.Name);
        }

        [Fact]
        public void UnknownElementsAreKeptAndWrittenBack()
        {
            var info = Read("<AppInfo id=\"1\"><WebUrl>http://h/</WebUrl><NewerSetting a=\"b\">value</NewerSetting></AppInfo>");

            // An element that AppInfo does not know is kept as a single XmlElement in
            // OtherElements.
            var element = Assert.IsAssignableFrom<XmlElement>(Assert.Single(info.OtherElements));
            Assert.Equal("NewerSetting", element.Name);

            var stream = new MemoryStream();
            info.WriteToStream(stream);
            var text = Encoding.UTF8.GetString(stream.ToArray());
            // Writing reproduces the element with its attribute and its text.
            Assert.Contains("<NewerSetting a=\"b\">value</NewerSetting>", text);
        }

        /// <summary>
        /// A blank value counts as auto and allows both orientations; the check is case-sensitive,
        /// so 'Landscape' matches no known value and allows neither.
        /// </summary>
        [Theory]
        [InlineData("auto", true, true)]
        [InlineData("landscape", true, false)]
        [InlineData("portrait", false, true)]
        [InlineData(" ", true, true)]
        [InlineData("Landscape", false, false)]
        public void OrientationDecidesWhatIsAllowed(string orientation, bool landscape, bool portrait)
        {
            var info = new AppInfo { Orientation = orientation };

            Assert.Equal(landscape, info.IsLandscapeAllowed);
            Assert.Equal(portrait, info.IsPortraitAllowed);
        }
    }
}

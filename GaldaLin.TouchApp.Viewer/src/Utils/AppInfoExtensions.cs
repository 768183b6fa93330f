using System.IO;

namespace GaldaLin.TouchApp.Viewer.Utils
{
    internal static class AppInfoExtensions
    {
        /// <summary>
        /// A copy made by writing the document and reading it back, so nothing is shared.
        /// </summary>
        public static AppInfo StreamCopy(this AppInfo info)
        {
            using (var stream = new MemoryStream())
            {
                info.WriteToStream(stream);
                stream.Position = 0;
                return AppInfo.FromStream(stream);
            }
        }
    }
}

// The SQLite.Net (PCL) names that the viewer uses, handed on to sqlite-net-pcl's connection.
namespace SQLite.Net.Interop
{
    public interface ISQLitePlatform { }
}

namespace SQLite.Net.Platform.XamarinAndroid
{
    public class SQLitePlatformAndroid : SQLite.Net.Interop.ISQLitePlatform { }

    public static class Resource
    {
        public static class String
        {
            public static int ApplicationName;
            public static int Hello;
        }
    }
}

namespace SQLite.Net
{
    public class SQLiteConnection : SQLite.SQLiteConnection
    {
        /// <summary>
        /// Only the path and the ticks setting reach the base; the other arguments are ignored.
        /// </summary>
        public SQLiteConnection(Interop.ISQLitePlatform platform, string databasePath, bool storeDateTimeAsTicks = true,
                                object serializer = null, object tableMappings = null, object extraTypeMappings = null)
            : base(databasePath, storeDateTimeAsTicks)
        { }
    }
}

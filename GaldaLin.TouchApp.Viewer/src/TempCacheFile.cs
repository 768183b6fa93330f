using System.IO;
using System.Threading.Tasks;

namespace GaldaLin.TouchApp.Viewer
{
    /// <summary>
    /// A downloaded body kept in a file of its own under <see cref="Cache.TempPath"/> until it is
    /// moved into the cache or deleted.
    /// </summary>
    public class TempCacheFile
    {
        public string FilePath { get; private set; }

        public static async Task<TempCacheFile> CreateAsync(Stream data, bool closeStream)
        {
            Directory.CreateDirectory(Cache.TempPath);
            var path = AppCore.GetUniqueFilePath(Cache.TempPath);
            using (var file = new FileStream(path, FileMode.CreateNew))
            {
                await data.CopyToAsync(file).ConfigureAwait(false);
            }
            if (closeStream)
            {
                data.Dispose();
            }
            return new TempCacheFile { FilePath = path };
        }

        public void DeleteFile()
        {
            if (FilePath != null && File.Exists(FilePath))
            {
                File.Delete(FilePath);
            }
            FilePath = null;
        }
    }
}

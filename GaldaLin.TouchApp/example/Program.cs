using System;
using System.IO;
using GaldaLin.TouchApp;

// The library's start: reads an app settings document and a cache index, then tells where the
// cache keeps the given URL.
if (args.Length != 3)
{
    Console.Error.WriteLine("usage: example APPINFO.xml ASSETS.xml URL");
    return 2;
}

AppInfo info;
using (var stream = File.OpenRead(args[0]))
{
    info = AppInfo.FromStream(stream);
}
Console.WriteLine("app {0}, build {1}, web URL {2}", info.AppId, info.Build, info.WebUrl);

AssetsFile assets;
using (var stream = File.OpenRead(args[1]))
{
    assets = AssetsFile.FromStream(stream);
}
var mapper = new UrlMapper(assets);
var url = new Uri(args[2]);
Console.WriteLine("maps to {0}", mapper.MapURL(url));

var file = mapper.MapURLToFileData(url);
if (file == null)
{
    Console.WriteLine("not in the cache");
    return 1;
}
Console.WriteLine("file {0}", file.Path);
Console.WriteLine("fresh now: {0}", file.CacheInfo.IsFresh);
return 0;

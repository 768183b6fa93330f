// Stand-in for the GaldaLin web service: a small working replacement that answers from a data folder,
// one folder per app (app.xml: its AppInfoRoot with owner e-mail and member id; view.xml: its
// ApplicationView; www/: its web files; pushlogs.json: its push logs). Addresses in the data that
// start with "/" are answered relative to the address the request came to.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using GaldaLin.TouchApp.PushLog;
using GaldaLin.TouchApp.Viewer.Android.Webservice;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace GaldaLin.TouchApp.Server
{
    public static class WebService
    {
        const string NS = "http://tempuri.org/";
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";
        static readonly FileExtensionContentTypeProvider ContentTypes = new FileExtensionContentTypeProvider();

        /// <summary>Builds the server: --urls where it listens, --data DIR the apps' folder.</summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var data = Path.GetFullPath(builder.Configuration["data"]
                ?? typeof(WebService).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(m => m.Key == "DataFolder").Value);
            var app = builder.Build();

            foreach (var dir in Directory.GetDirectories(data))
            {
                var id = Path.GetFileName(dir);
                var www = Path.Combine(dir, "www");
                if (!Directory.Exists(www)) continue;
                foreach (var line in ReadLines(Path.Combine(dir, "redirects.txt")))
                {
                    var parts = line.Split(' ', 2);
                    app.MapGet($"/apps/{id}/{parts[0]}", (HttpContext c) => Results.Redirect($"/apps/{id}/{parts[1]}"));
                }
                app.UseStaticFiles(new StaticFileOptions
                {
                    FileProvider = new PhysicalFileProvider(www),
                    RequestPath = "/apps/" + id,
                    ServeUnknownFileTypes = true,
                    OnPrepareResponse = c => c.Context.Response.Headers.CacheControl = CacheControl(dir),
                });
            }

            app.MapPost("/Data.asmx", async (HttpContext c) =>
            {
                var call = (await XDocument.LoadAsync(c.Request.Body, LoadOptions.None, c.RequestAborted)).Root.Element(Soap + "Body").Elements().First();
                string Arg(string name) => call.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value;
                var method = call.Name.LocalName;
                var baseUrl = $"{c.Request.Scheme}://{c.Request.Host}";
                object result = method switch
                {
                    "GetAppInfo" => OwnedApp(data, Arg("appId"), Arg("email"), null)?.Info(baseUrl),
                    "GetAppInfo2" => OwnedApp(data, Arg("appId"), null, Arg("memberId"))?.Info(baseUrl),
                    "InfoObj" => OwnedApp(data, Arg("appId"), Arg("email"), null)?.View(baseUrl),
                    "ResourceList" => OwnedApp(data, Arg("appId"), Arg("email"), null)?.Resources(baseUrl),
                    _ => throw new BadHttpRequestException("Unknown call " + method),
                };
                var type = method switch { "InfoObj" => typeof(ApplicationView), "ResourceList" => typeof(FileLog[]), _ => typeof(AppInfoRoot) };
                return Results.Content(Envelope(method, type, result).ToString(), "text/xml; charset=utf-8");
            });

            app.MapGet("/assets/{id}/assets.xml", (string id, HttpContext c) =>
            {
                var found = App.Find(data, id);
                if (found == null) return Results.NotFound();
                var stream = new MemoryStream();
                found.Assets($"{c.Request.Scheme}://{c.Request.Host}").WriteToStream(stream);
                return Results.Bytes(stream.ToArray(), "text/xml");
            });

            app.MapGet("/api/GetLatestPushLog/{id}", (string id, HttpContext c) => PushLogs(data, id, c));
            app.MapGet("/api/GetLatestPreviewerPushLog/{id}", (string id, HttpContext c) => PushLogs(data, id, c));
            return app;
        }

        static IEnumerable<string> ReadLines(string file) =>
            File.Exists(file) ? File.ReadAllLines(file).Where(l => l.Trim().Length > 0) : Enumerable.Empty<string>();

        static string CacheControl(string appDir) => ReadLines(Path.Combine(appDir, "cache-control.txt")).FirstOrDefault() ?? "no-cache";

        static App OwnedApp(string data, string appId, string email, string memberId)
        {
            var app = App.Find(data, appId);
            if (app == null) return null;
            var info = app.Info(null);
            if (email != null && !string.Equals(info.MemberEmail, email.Trim(), StringComparison.OrdinalIgnoreCase)) return null;
            if (memberId != null && info.MemberId.ToString() != memberId.Trim()) return null;
            return app;
        }

        static XElement Envelope(string method, Type type, object result)
        {
            XNamespace ns = NS;
            XElement body;
            if (result == null)
            {
                body = new XElement(ns + (method + "Result"), new XAttribute(Xsi + "nil", true));
            }
            else
            {
                var doc = new XDocument();
                using (var writer = doc.CreateWriter())
                    new XmlSerializer(type, new XmlRootAttribute(method + "Result") { Namespace = NS }).Serialize(writer, result);
                body = doc.Root;
            }
            return new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XAttribute(XNamespace.Xmlns + "xsi", Xsi),
                new XElement(Soap + "Body", new XElement(ns + (method + "Response"), body)));
        }

        static IResult PushLogs(string data, string id, HttpContext c)
        {
            var logs = App.Find(data, id)?.PushLogs($"{c.Request.Scheme}://{c.Request.Host}") ?? new List<Logs>();
            return Results.Content(JsonConvert.SerializeObject(new APIPostLog { Status = "OK", Message = string.Empty, Payload = JsonConvert.SerializeObject(logs) }), "application/json");
        }

        /// <summary>One app's folder.</summary>
        class App
        {
            readonly string _dir;
            readonly string _id;
            App(string dir, string id) { _dir = dir; _id = id; }

            public static App Find(string data, string id)
            {
                if (string.IsNullOrWhiteSpace(id) || !int.TryParse(id.Trim(), out var number)) return null;
                var dir = Path.Combine(data, number.ToString());
                return File.Exists(Path.Combine(dir, "app.xml")) ? new App(dir, number.ToString()) : null;
            }

            static T Read<T>(string file)
            {
                using var stream = File.OpenRead(file);
                return (T)new XmlSerializer(typeof(T), new XmlRootAttribute(typeof(T).Name) { Namespace = NS }).Deserialize(stream);
            }

            static string Abs(string url, string baseUrl) => baseUrl != null && url != null && url.StartsWith("/") ? baseUrl + url : url;

            public AppInfoRoot Info(string baseUrl)
            {
                var info = Read<AppInfoRoot>(Path.Combine(_dir, "app.xml"));
                info.WebUrl = Abs(info.WebUrl, baseUrl);
                info.DisabledUri = Abs(info.DisabledUri, baseUrl);
                info.FooterBaseUri = Abs(info.FooterBaseUri, baseUrl);
                info.SplashImgName = Abs(info.SplashImgName, baseUrl);
                return info;
            }

            public ApplicationView View(string baseUrl)
            {
                var view = Read<ApplicationView>(Path.Combine(_dir, "view.xml"));
                view.WebUrl = Abs(view.WebUrl, baseUrl);
                if (view.Properties?.AndroidProperties != null)
                    view.Properties.AndroidProperties.ImageSplash = Abs(view.Properties.AndroidProperties.ImageSplash, baseUrl);
                return view;
            }

            IEnumerable<string> WebFiles()
            {
                var www = Path.Combine(_dir, "www");
                return Directory.EnumerateFiles(www, "*", SearchOption.AllDirectories)
                    .Select(f => Path.GetRelativePath(www, f).Replace('\\', '/')).OrderBy(f => f, StringComparer.Ordinal);
            }

            /// <summary>One file log a web file (the cache keeps it at "&lt;id&gt;/&lt;path&gt;"), then the cache index.</summary>
            public FileLog[] Resources(string baseUrl) =>
                WebFiles().Select(f => new FileLog { FileUrl = $"{baseUrl}/apps/{_id}/{f}", DestinationUrl = $"{_id}/{f}" })
                    .Append(new FileLog { FileUrl = $"{baseUrl}/assets/{_id}/assets.xml", DestinationUrl = AssetsFile.DEFAULT_FILE_NAME })
                    .ToArray();

            /// <summary>The cache index that maps each web file's URL to where the cache keeps it.</summary>
            public AssetsFile Assets(string baseUrl)
            {
                var assets = new AssetsFile { StartUri = new Uri(Info(baseUrl).WebUrl) };
                var www = Path.Combine(_dir, "www");
                var cacheControl = CacheControl(_dir);
                foreach (var file in WebFiles())
                {
                    var url = new Uri($"{baseUrl}/apps/{_id}/{file}");
                    var modified = File.GetLastWriteTimeUtc(Path.Combine(www, file));
                    var headers = new Dictionary<string, string>
                    {
                        ["Content-Type"] = ContentTypes.TryGetContentType(file, out var type) ? type : "application/octet-stream",
                        ["Last-Modified"] = new DateTimeOffset(modified).ToString("r"),
                        ["Cache-Control"] = cacheControl,
                    };
                    assets.ResponseFileMap[url] = new FileData($"{_id}/{file}", url, headers, DateTimeOffset.UtcNow);
                }
                return assets;
            }

            public List<Logs> PushLogs(string baseUrl)
            {
                var file = Path.Combine(_dir, "pushlogs.json");
                var logs = File.Exists(file) ? JsonConvert.DeserializeObject<List<Logs>>(File.ReadAllText(file)) : new List<Logs>();
                foreach (var log in logs)
                {
                    log.Url = Abs(log.Url, baseUrl);
                    log.PageUrl = Abs(log.PageUrl, baseUrl);
                }
                return logs;
            }
        }
    }
}

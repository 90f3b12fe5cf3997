// Stand-in for the EvlaRia installer web service (and, through DranoVelRoutes.cs, the DranoVel web
// services), which cannot be had. Not part of the product: the Hub's ServerUrl and the tests point at it.
//
// Start:  mono EvlaRia.StandInServer.exe <port> <dataFolder>     (listens on http://127.0.0.1:<port>/ only)
//
// Everything it answers is read from <dataFolder> at each request; nothing is a fixed answer:
//   packages/<any folder>/Manifest.zip   one package; its Manifest.xml gives identity, name, type, status
//   packages/<same folder>/<file>        the package's other files (the install file its manifest names)
//   faq/<region number>/<file>           FAQ files (FAQ.zip, Menus.json) of a region
//   knowledgebase/<culture name>.html    knowledge base page, e.g. knowledgebase/zh-Hans.html
// Package ids follow PelreLin.EvlaRia.Package's PackageIdGenerator; hashes are Base64 MD5 (PelreLin.EvlaRia.Utility's ChecksumAlgorithmFactory).
//
// Routes (relative to the base URL, case ignored; API = api/v1/installer/):
//   GET  health                                       "Healthy"
//   GET  API component/products?userId=               envelope {Code,Message,Data:[PackageDto]} of Product packages
//   GET  API component/references?userId=             envelope Data [{PackageId,Name,Version,Hash,HashArgorithm}] of the other packages
//   GET  API component/{packageId}                    envelope Data {PackageId,Name,Version,Hash,HashArgorithm}; Hash is of Manifest.zip
//   GET  API Component/component/manifest/data/all    raw {"hash","data":[{"packageId","hash"}]} of all packages
//   GET  API storage/properties?componentId=&name=    envelope Data {Uri,Hash,HashArgorithm,Length} of a package file
//   GET  API Component/product/{name}/{version}       200 when a package has that name and product version, else 404
//   POST API Record, API Record/appmodel              kept in memory; GET on the same path returns them as a JSON array
//   GET  API Faq/properties?fileName=&region=         raw {Uri,Hash,HashArgorithm,Length}, 404 when missing
//   GET  API Faq/menus?language=                      the language's (lower case) entry of the first faq/<region>/Menus.json
//                                                     that has it, 404 when none
//   GET  knowledgebase?lang=                          the page, 404 when missing
//   GET  blob/<path under dataFolder>                 the file; "Range: bytes=N-[M]" answers 206 (416 past the end)
// A failed API call answers the envelope with Code 2; an unknown path or file answers 404.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PelreLin.EvlaRia.Package.Model;
using PelreLin.EvlaRia.Utility;

namespace EvlaRia.StandInServer
{
    internal partial class Server
    {
        private const string Api = "api/v1/installer/";
        private const StringComparison IgnoreCase = StringComparison.OrdinalIgnoreCase;

        private readonly string dataFolder;
        private readonly Dictionary<string, List<JToken>> records = new Dictionary<string, List<JToken>>();

        private Server(string dataFolder)
        {
            this.dataFolder = Path.GetFullPath(dataFolder).TrimEnd(Path.DirectorySeparatorChar);
        }

        private static int Main(string[] args)
        {
            if (args.Length != 2 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("usage: EvlaRia.StandInServer.exe <port> <dataFolder>");
                return 1;
            }
            var server = new Server(args[1]);
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Console.WriteLine($"Stand-in server on http://127.0.0.1:{port}/ serving {server.dataFolder}");
            while (true)
            {
                var context = listener.GetContext();
                Task.Run(() => server.Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                var path = context.Request.Url.AbsolutePath.Trim('/');
                if (TryDranoVel(context, path) || TrySignIn(context, path))
                {
                    return;
                }
                var isRecord = Is(path, Api + "Record") || Is(path, Api + "Record/appmodel");
                if (context.Request.HttpMethod != "GET" && !isRecord)
                {
                    Send(context, 405, string.Empty, "text/plain");
                }
                else if (Is(path, "health"))
                {
                    Send(context, 200, "Healthy", "text/plain");
                }
                else if (Is(path, Api + "component/products"))
                {
                    Products(context);
                }
                else if (Is(path, Api + "component/references"))
                {
                    Envelope(context, 1, "Success", Packages().Where(p => !p.IsProduct).Select(Component).ToList());
                }
                else if (Is(path, Api + "Component/component/manifest/data/all"))
                {
                    ManifestIndex(context);
                }
                else if (Is(path, Api + "storage/properties"))
                {
                    StorageProperties(context);
                }
                else if (path.StartsWith(Api + "Component/product/", IgnoreCase))
                {
                    OfficialProduct(context, path.Substring((Api + "Component/product/").Length));
                }
                else if (path.StartsWith(Api + "component/", IgnoreCase))
                {
                    var packageId = path.Substring((Api + "component/").Length);
                    var package = Packages().FirstOrDefault(p => PackageId(p) == packageId);
                    if (package == null)
                        Envelope(context, 2, $"Component '{packageId}' not found", null);
                    else
                        Envelope(context, 1, "Success", Component(package));
                }
                else if (isRecord)
                {
                    Record(context, path.ToLowerInvariant());
                }
                else if (Is(path, Api + "Faq/properties"))
                {
                    var file = DataFile("faq", context.Request.QueryString["region"], context.Request.QueryString["fileName"]);
                    if (file == null)
                        Send(context, 404, string.Empty, "text/plain");
                    else
                        Json(context, 200, Properties(context.Request, file));
                }
                else if (Is(path, Api + "Faq/menus"))
                {
                    var folder = Path.Combine(dataFolder, "faq");
                    var files = Directory.Exists(folder) ? Directory.GetFiles(folder, "Menus.json", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal) : Enumerable.Empty<string>();
                    var menus = files.Select(f => JObject.Parse(File.ReadAllText(f))[context.Request.QueryString["language"].ToLowerInvariant()]).FirstOrDefault(m => m != null);
                    Send(context, menus == null ? 404 : 200, menus?.ToString(Formatting.None) ?? string.Empty, "application/json; charset=utf-8");
                }
                else if (Is(path, "knowledgebase"))
                {
                    SendFile(context, DataFile("knowledgebase", context.Request.QueryString["lang"] + ".html"), "text/html");
                }
                else if (path.StartsWith("blob/", IgnoreCase))
                {
                    SendFile(context, DataFile(path.Substring(5).Split('/').Select(Uri.UnescapeDataString).ToArray()), "application/octet-stream");
                }
                else
                {
                    Send(context, 404, string.Empty, "text/plain");
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                try { Send(context, 500, ex.Message, "text/plain"); } catch { }
            }
        }

        private static bool Is(string path, string route)
        {
            return string.Equals(path, route, IgnoreCase);
        }

        private void Products(HttpListenerContext context)
        {
            var userId = context.Request.QueryString["userId"];
            if (!string.IsNullOrEmpty(userId) && !Guid.TryParse(userId, out _))
            {
                Envelope(context, 2, $"Invalid userId '{userId}'", null);
                return;
            }
            var products = Packages().Where(p => p.IsProduct).Select((p, i) => new
            {
                Identity = new
                {
                    p.Manifest.Identity.CategoryId,
                    p.Manifest.Identity.Platform,
                    p.Manifest.Identity.Arch,
                    Version = p.Manifest.Identity.Version.ToString()
                },
                Id = i + 1,
                p.Manifest.Metadata.Name,
                p.Manifest.Metadata.Description,
                ReleaseDate = p.ArchiveFile.LastWriteTimeUtc.ToString("s"),
                CanDownload = p.Manifest.Metadata.SupportDownload,
                VersionStatus = (int)p.Manifest.Metadata.VersionStatus
            }).ToList();
            Envelope(context, 1, "Success", products);
        }

        private void ManifestIndex(HttpListenerContext context)
        {
            var data = Packages().Select(p => new { packageId = PackageId(p), hash = Hash(p.ArchiveFile) }).ToList();
            var all = string.Join(";", data.Select(d => d.packageId + ":" + d.hash));
            using (var algorithm = ChecksumAlgorithmFactory.CreateHashAlgorithm(ChecksumAlgorithmNames.Md5Algorithm))
            {
                Json(context, 200, new { hash = Convert.ToBase64String(algorithm.ComputeHash(Encoding.UTF8.GetBytes(all))), data });
            }
        }

        private void StorageProperties(HttpListenerContext context)
        {
            var packageId = context.Request.QueryString["componentId"];
            var name = context.Request.QueryString["name"];
            var package = Packages().FirstOrDefault(p => PackageId(p) == packageId);
            var file = package?.ArchiveFile.Directory.GetFiles().FirstOrDefault(f => string.Equals(f.Name, name, IgnoreCase));
            if (file == null)
            {
                Envelope(context, 2, $"File '{name}' of component '{packageId}' not found", null);
                return;
            }
            Envelope(context, 1, "Success", Properties(context.Request, file));
        }

        private static object Component(RaldaFen package)
        {
            return new
            {
                PackageId = PackageId(package),
                package.Manifest.Metadata.Name,
                Version = package.Manifest.Identity.Version.ToString(),
                Hash = Hash(package.ArchiveFile),
                HashArgorithm = ChecksumAlgorithmNames.Md5Algorithm
            };
        }

        private void OfficialProduct(HttpListenerContext context, string nameAndVersion)
        {
            var parts = nameAndVersion.Split('/').Select(Uri.UnescapeDataString).ToArray();
            var official = parts.Length == 2 && Version.TryParse(parts[1], out var version)
                && Packages().Any(p => string.Equals(p.Manifest.Metadata.Name, parts[0], IgnoreCase)
                    && p.Manifest.Identity.Version.IsEqualProductVersion(version));
            Send(context, official ? 200 : 404, string.Empty, "text/plain");
        }

        private void Record(HttpListenerContext context, string key)
        {
            lock (records)
            {
                if (!records.TryGetValue(key, out var list))
                {
                    records[key] = list = new List<JToken>();
                }
                if (context.Request.HttpMethod != "POST")
                {
                    Json(context, 200, new JArray(list));
                    return;
                }
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    list.Add(JToken.Parse(reader.ReadToEnd()));
                }
            }
            Envelope(context, 1, "Success", null);
        }

        private IEnumerable<RaldaFen> Packages()
        {
            var folder = Path.Combine(dataFolder, "packages");
            return Directory.Exists(folder)
                ? Directory.GetFiles(folder, "Manifest.zip", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal).Select(f => new RaldaFen(new FileInfo(f)))
                : Enumerable.Empty<RaldaFen>();
        }

        private static string PackageId(RaldaFen package)
        {
            var identity = package.Manifest.Identity;
            return PackageIdGenerator.Generate(identity.CategoryId, identity.Platform, identity.Arch, identity.Version);
        }

        private static string Hash(FileInfo file)
        {
            using (var algorithm = ChecksumAlgorithmFactory.CreateHashAlgorithm(ChecksumAlgorithmNames.Md5Algorithm))
            using (var stream = file.OpenRead())
            {
                return Convert.ToBase64String(algorithm.ComputeHash(stream));
            }
        }

        private object Properties(HttpListenerRequest request, FileInfo file)
        {
            var relative = file.FullName.Substring(dataFolder.Length + 1).Split(Path.DirectorySeparatorChar).Select(Uri.EscapeDataString);
            return new
            {
                Uri = $"{request.Url.GetLeftPart(UriPartial.Authority)}/blob/{string.Join("/", relative)}",
                Hash = Hash(file),
                HashArgorithm = ChecksumAlgorithmNames.Md5Algorithm,
                file.Length
            };
        }

        /// <summary>
        /// The existing file at the given path under the data folder, or null.
        /// </summary>
        private FileInfo DataFile(params string[] parts)
        {
            if (parts.Any(string.IsNullOrEmpty))
            {
                return null;
            }
            var file = new FileInfo(Path.Combine(new[] { dataFolder }.Concat(parts).ToArray()));
            return file.FullName.StartsWith(dataFolder + Path.DirectorySeparatorChar, StringComparison.Ordinal) && file.Exists ? file : null;
        }

        private static void SendFile(HttpListenerContext context, FileInfo file, string contentType)
        {
            if (file == null)
            {
                Send(context, 404, string.Empty, "text/plain");
                return;
            }
            var response = context.Response;
            long start = 0, length = file.Length;
            var range = Regex.Match(context.Request.Headers["Range"] ?? string.Empty, @"^bytes=(\d+)-(\d*)$");
            if (range.Success)
            {
                start = long.Parse(range.Groups[1].Value);
                if (start >= file.Length)
                {
                    response.AddHeader("Content-Range", $"bytes */{file.Length}");
                    Send(context, 416, string.Empty, "text/plain");
                    return;
                }
                var end = range.Groups[2].Length > 0 ? Math.Min(long.Parse(range.Groups[2].Value), file.Length - 1) : file.Length - 1;
                length = end - start + 1;
                response.StatusCode = 206;
                response.AddHeader("Content-Range", $"bytes {start}-{end}/{file.Length}");
            }
            response.AddHeader("Accept-Ranges", "bytes");
            response.ContentType = contentType;
            response.ContentLength64 = length;
            using (var stream = file.OpenRead())
            {
                stream.Position = start;
                var buffer = new byte[65536];
                int read;
                while (length > 0 && (read = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, length))) > 0)
                {
                    response.OutputStream.Write(buffer, 0, read);
                    length -= read;
                }
            }
            response.Close();
        }

        private static void Envelope(HttpListenerContext context, int code, string message, object data)
        {
            Json(context, 200, new { Code = code, Message = message, Data = data });
        }

        private static void Json(HttpListenerContext context, int status, object value)
        {
            Send(context, status, JsonConvert.SerializeObject(value), "application/json; charset=utf-8");
        }

        private static void Send(HttpListenerContext context, int status, string body, string contentType)
        {
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}

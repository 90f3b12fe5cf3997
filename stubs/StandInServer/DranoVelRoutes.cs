using System;
using System.IO;
using System.Linq;
using System.Net;

namespace EvlaRia.StandInServer
{
    /// <summary>
    /// Stand-in routes of the DranoVel web services (written with DranoVel.Web.Common/PelreLin.DranoVel.Web.Wrapper), answered from
    /// &lt;dataFolder&gt;/dranovel:
    ///   GET  api/app/id?name=          the id of that name in dranovel/apps.txt (lines "Name=Id", case ignored), as text; 404 when absent
    ///   POST api/app/heartbeat         DranoVel.Web.Common Heartbeat kept in memory; GET on the same path returns them as a JSON array
    ///   GET  api/releasenotes          JSON array of DranoVel.Web.Common BouquetModel, one per file
    ///                                  dranovel/releasenotes/&lt;ProductName&gt;/&lt;Version, e.g. V1.2.0&gt;/&lt;LanguageId&gt;/&lt;file&gt;,
    ///                                  FilePath = its blob/ URL
    /// </summary>
    internal partial class Server
    {
        /// <summary>
        /// Answers a DranoVel request and returns true, or returns false when the path is not one of them.
        /// </summary>
        private bool TryDranoVel(HttpListenerContext context, string path)
        {
            if (Is(path, "api/app/id"))
            {
                var name = context.Request.QueryString["name"];
                var file = DataFile("dranovel", "apps.txt");
                var id = file == null ? null : File.ReadAllLines(file.FullName).Select(line => line.Split(new[] { '=' }, 2))
                    .FirstOrDefault(pair => pair.Length == 2 && string.Equals(pair[0].Trim(), name, IgnoreCase))?[1].Trim();
                Send(context, id == null ? 404 : 200, id ?? string.Empty, "text/plain");
            }
            else if (Is(path, "api/app/heartbeat"))
            {
                Record(context, path.ToLowerInvariant());
            }
            else if (Is(path, "api/releasenotes"))
            {
                var folder = Path.Combine(dataFolder, "dranovel", "releasenotes");
                var files = Directory.Exists(folder) ? Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal) : Enumerable.Empty<string>();
                var notes = files.Select(f => new FileInfo(f)).Select(f => new { File = f, Parts = f.FullName.Substring(folder.Length + 1).Split(Path.DirectorySeparatorChar) })
                    .Where(f => f.Parts.Length == 4 && int.TryParse(f.Parts[2], out _))
                    .Select((f, i) => new
                    {
                        FileId = i + 1,
                        ProductName = f.Parts[0],
                        Version = f.Parts[1],
                        LanguageId = int.Parse(f.Parts[2]),
                        FileName = f.Parts[3],
                        FilePath = context.Request.Url.GetLeftPart(UriPartial.Authority) + "/blob/dranovel/releasenotes/" + string.Join("/", f.Parts.Select(Uri.EscapeDataString)),
                        IssueDate = f.File.LastWriteTimeUtc
                    }).ToList();
                Json(context, 200, notes);
            }
            else
            {
                return false;
            }
            return true;
        }
    }
}

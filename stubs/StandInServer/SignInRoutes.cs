using System.IO;
using System.Net;

namespace EvlaRia.StandInServer
{
    /// <summary>
    /// Stand-in sign-in route of the DranoVel account service (written with the Hub's LogonService):
    ///   GET  api/user/signin    the user in &lt;dataFolder&gt;/dranovel/user.json (DranoVel.Web.Common User as JSON);
    ///                           401 {"error":"access_denied"} when there is none
    /// </summary>
    internal partial class Server
    {
        /// <summary>
        /// Answers a sign-in request and returns true, or returns false when the path is not one.
        /// </summary>
        private bool TrySignIn(HttpListenerContext context, string path)
        {
            if (!Is(path, "api/user/signin"))
            {
                return false;
            }
            var file = DataFile("dranovel", "user.json");
            if (file == null)
                Json(context, 401, new { error = "access_denied" });
            else
                Send(context, 200, File.ReadAllText(file.FullName), "application/json; charset=utf-8");
            return true;
        }
    }
}

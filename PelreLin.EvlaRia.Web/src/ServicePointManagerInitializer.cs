/*
 * Sets every later HttpWebRequest-based connection in the process to TLS 1.2 only, so it must run
 * before requests are made.
 */
using System.Net;

namespace PelreLin.EvlaRia.Web
{
    public static class ServicePointManagerInitializer
    {
        public static void Initialize()
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }
    }
}

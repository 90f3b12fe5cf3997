/*
 * Carries a success flag and message text back to the caller through IResult.
 */
using PelreLin.EvlaRia.Utility.Interface;

namespace PelreLin.WebViewDetector.Plugin
{
    internal class Result : IResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}

using PelreLin.EvlaRia.Utility.Interface;

namespace PelreLin.EvlaRia.Utility
{
    /// <summary>
    /// Success or failure of an action, with the message to show on failure.
    /// </summary>
    public class ActionResult : IResult
    {
        /// <summary>
        /// A new instance on every call, so a caller may change it without affecting others.
        /// </summary>
        public static ActionResult SuccessResult => new ActionResult { Success = true };

        public bool Success { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// Title for the message box that shows Message; null when none was given.
        /// </summary>
        public string Caption { get; set; }

        public static ActionResult FromError(string message)
        {
            return new ActionResult { Success = false, Message = message };
        }

        public static ActionResult FromError(string caption, string message)
        {
            return new ActionResult { Success = false, Caption = caption, Message = message };
        }
    }

    /// <summary>
    /// Result of running an installer, with the exit code of its process.
    /// </summary>
    public class InstallActionResult : ActionResult
    {
        public int ExitCode { get; set; }
    }
}

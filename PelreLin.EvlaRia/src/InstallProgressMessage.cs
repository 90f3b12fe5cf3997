/*
 * Adds optional step counts to InstallMessage; both stay null unless the three-argument
 * constructor sets them, and ExeComponentInstallExecutor computes a percentage only when both are
 * present.
 */
namespace PelreLin.EvlaRia
{
    public class InstallProgressMessage : InstallMessage
    {
        public InstallProgressMessage() : this(string.Empty)
        {
            
        }

        public InstallProgressMessage(string message) : base(message)
        {

        }

        public InstallProgressMessage(string message, int currentProgress, int totalProgress) : base(message)
        {
            this.CurrentProgress = currentProgress;
            this.TotalProgress = totalProgress;
        }

        public int? CurrentProgress { get; set; }

        public int? TotalProgress { get; set; }
    }
}

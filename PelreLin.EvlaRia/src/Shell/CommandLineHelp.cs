namespace PelreLin.EvlaRia.Shell
{
    /// <summary>
    /// One row of the command-line help: a switch and what it does.
    /// </summary>
    public class CommandLineHelp
    {
        public string Command { get; set; }

        public string Description { get; set; }
    }
}

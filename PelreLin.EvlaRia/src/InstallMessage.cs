/*
 * Carries one text message from an installer process; the parameterless constructor sets an empty
 * string.
 */
namespace PelreLin.EvlaRia
{
    public class InstallMessage
    {
        public InstallMessage() : this(string.Empty)
        {

        }

        public InstallMessage(string message)
        {
            this.Message = message;
        }

        public string Message { get; set; }

    }
}

/*
 * Event argument for install and uninstall results, carrying an exit code and an optional product
 * id.
 */
using System;

namespace PelreLin.EvlaRia.Hub.Interface
{
    public class InstallEventArgs : EventArgs
    {
        /// <summary>
        /// This constructor leaves ProductId null.
        /// </summary>
        public InstallEventArgs(int exitCode)
        {
            ExitCode = exitCode;
        }

        public InstallEventArgs(int exitCode, string productId)
        {
            ExitCode = exitCode;
            ProductId = productId;
        }

        public int ExitCode { get; }

        public string ProductId { get; }
    }
}

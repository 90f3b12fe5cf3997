/*
 * Supplies the captions and command-line option rows shown by HelpWindow, which uses an instance
 * as its DataContext. All text comes from Resources and the option names come from ShellArguments.
 * Each list property builds a new list on every read, so changing a returned list has no effect on
 * later reads.
 */
using System;
using System.Collections.Generic;
using PelreLin.EvlaRia.Shell.Assets;
using PelreLin.EvlaRia.Shell.Interface;

namespace PelreLin.EvlaRia.Shell
{
    public class HelpViewModel
    {
        public string Title => Resources.HelpViewCaption;

        public string DisplayOptionCaption => Resources.HelpViewDisplayOptionsCaption;

        public string InstallOptionCaption => Resources.HelpViewInstallOptionsCaption;

        public string HelpCaption => Resources.HelpViewHelpOptionsCaption;

        public IList<CommandLineHelp> DisplayOptions
        {
            get
            {
                // Silent mode is the only display option listed.
                var options = new List<CommandLineHelp>()
                {
                    new CommandLineHelp() { Command = ShellArguments.SilentMode, Description = Resources.HelpViewSilentModeDescription },
                };

                return options;
            }
        }
        public IList<CommandLineHelp> InstallOptions
        {
            get
            {
                // The action and reboot-mode rows each join two resource descriptions with
                // Environment.NewLine, so each row shows two lines of text.
                var options = new List<CommandLineHelp>()
                {
                    new CommandLineHelp() { Command = ShellArguments.ActionKey, Description = Resources.HelpViewInstallActionDescription + Environment.NewLine + Resources.HelpViewUninstallActionDescription},
                    new CommandLineHelp() { Command = ShellArguments.RebootModeKey, Description = Resources.HelpViewRebootModeForceDescription + Environment.NewLine + Resources.HelpViewRebootModeSuppressDescription },
                };

                return options;
            }
        }

        public IList<CommandLineHelp> HelpOptions
        {
            get
            {
                // Both help switches share one row, joined by " or ".
                var options = new List<CommandLineHelp>()
                {
                    new CommandLineHelp() { Command = ShellArguments.HelpInfo + " or " + ShellArguments.HelpInfoEx, Description = Resources.HelpViewHelpCmdDescription },
                };

                return options;
            }
        }
    }
}

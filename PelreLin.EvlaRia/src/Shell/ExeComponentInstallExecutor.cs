/*
 * Runs a component installer with redirected output and turns each line it writes to standard
 * output into install events. InstallInternal starts the process and reads both streams
 * asynchronously. Each stdout line is parsed as one XML InstallMessageData. Progress messages
 * become a state change plus, when counts are present, a percentage. Every other message type only
 * forwards its text. Stderr lines are written to the log. Parse or handling errors are logged per
 * line and never stop the install.
 */
using PelreLin.EvlaRia.Logger;
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Shell.Interface;
using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
using System.Xml;

namespace PelreLin.EvlaRia.Shell
{
    public class ExeComponentInstallExecutor : ExeInstallExecutor
    {
        public ExeComponentInstallExecutor(IInstallPackage package, IServiceProvider serviceProvider) 
            : base(package, serviceProvider)
        {
        }

        protected override ProcessStartInfo GetStartInfo()
        {
            return new ProcessStartInfo
            {
                FileName = GetExecuteFileFullName(),
                Arguments = " " + SilentCommandLine + " " + GetLogArguments(),
                UseShellExecute = false,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
        }

        protected override int InstallInternal()
        {
            var startInfo = GetStartInfo();
            // Mirrors the base InstallInternal so the caller's arguments still follow the
            // manifest's command line when the process is started here instead.
            startInfo.Arguments += " " + InstallArguments;
            using (var process = Process.Start(startInfo))
            {
                // Handlers are attached before BeginOutputReadLine and BeginErrorReadLine so that
                // no early line is raised without a subscriber; they run on threads other than the
                // caller's.
                process.OutputDataReceived += OnProcessOutputDataReceived;
                process.ErrorDataReceived += OnProcessErrorDataReceived;
                process.EnableRaisingEvents = true;

                process.BeginOutputReadLine();
                process.BeginErrorReadLine();

                // With async reading started, WaitForExit also waits for the output streams to
                // close, so every message is handled before ExitCode is read.
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        private void OnProcessOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // At the end of a stream the event arrives with null Data, and blank lines carry no
            // message, so both are ignored.
            string xmlMessage = e?.Data;
            if (string.IsNullOrWhiteSpace(xmlMessage))
            {
                return;
            }

            try
            {
                var messageData = Deserialize<InstallMessageData>(xmlMessage);
                if (messageData == null)
                {
                    return;
                }

                // Initialize, Terminate and any unknown type all fall to HandleInstallLifeCycle,
                // which forwards only the message text.
                switch (messageData.Type)
                {
                    case InstallMessageType.Progress:
                        HandleInstallProgress(messageData);
                        break;
                    case InstallMessageType.Initialize:
                    case InstallMessageType.Terminate:
                    default:
                        HandleInstallLifeCycle(messageData);
                        break;
                }
            }
            catch (Exception ex)
            {
                // A malformed XML line, or a total of zero in the percentage division, lands here
                // and costs only that one line.
                LogService.Error("ExeComponentInstallExecutor.InstallException", ex.Message);
            }
        }

        private void OnProcessErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Error output is logged at Info level and does not change the install result; the
            // result comes from the exit code alone.
            LogService.Info("ExeComponentInstallExecutor.InstallError", e?.Data);
        }

        private void HandleInstallProgress(InstallMessageData data)
        {
            var message = data?.Data;
            if (message == null)
            {
                return;
            }

            // The text is raised for every progress message, even when no percentage can be
            // computed from it.
            OnStateChanged(message.Message);

            if (message is InstallProgressMessage progressMessage)
            {
                if (progressMessage.CurrentProgress.HasValue
                    && progressMessage.TotalProgress.HasValue)
                {
                    // Integer division truncates, so a message with current 3 and total 8 gives
                    // 300 / 8 = 37.
                    var progress = progressMessage.CurrentProgress.Value * 100 / progressMessage.TotalProgress.Value;
                    OnProgressChanged(progress);
                }
            }
        }

        private void HandleInstallLifeCycle(InstallMessageData data)
        {
            // Passes null on to OnStateChanged when the envelope or its data is missing.
            OnStateChanged(data?.Data?.Message);
        }

        private T Deserialize<T>(string data)
             where T : class
        {
            if (string.IsNullOrWhiteSpace(data))
            {
                return default(T);
            }

            // The serializer always targets InstallMessageData, and the as-cast yields null for
            // any other T; the caller treats null as a line to skip.
            var serializer = new XmlSerializer(typeof(InstallMessageData));
            using (var stringReader = new StringReader(data))
            using (var xmlReader = XmlReader.Create(stringReader))
            {
                return serializer.Deserialize(xmlReader) as T;
            }
        }
    }
}

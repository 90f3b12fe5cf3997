/*
 * Reports failure from OnInit when no recent enough Microsoft Edge WebView2 Runtime is found.
 * OnInit first asks IsWebViewInstalled, which reads the runtime's EdgeUpdate client keys in the
 * registry. If no usable version turns up, OnInit reads the shell's selected culture and the
 * product's package name from the service provider. It then builds a localized explanation with
 * one of three message builders and returns it in a failed Result. The constructor-injected
 * service provider is the only state the plugin keeps.
 */
using PelreLin.EvlaRia.Package.Interface;
using PelreLin.EvlaRia.Shell.Interface;
using PelreLin.EvlaRia.Utility.Interface;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Text;

namespace PelreLin.WebViewDetector.Plugin
{
    public class WebviewPlugin : IPlugin, IInitInstall, IInstallLifecycle
    {
        /// <summary>
        /// Consulted for IShellSettings and IInstallContext only when the runtime check fails.
        /// </summary>
        private readonly IServiceProvider sp;

        public WebviewPlugin(IServiceProvider sp)
        {
            this.sp = sp;
        }

        public Guid Id
        {
            // A new Guid is parsed on every get, but the value is always the same.
            get { return new Guid("60686137-4C8D-4767-8165-32EBBDFF8EAF"); }
        }

        public string Name
        {
            get { return "WebView2Plugin"; }
        }

        public string Description
        {
            get { return "Microsoft WebView2 Installation Plugin"; }
        }

        public Version Version
        {
            get { return new Version("1.0.0.0"); }
        }

        public IResult OnInit()
        {
            // When the runtime is present, no services are touched and Message stays null.
            if (IsWebViewInstalled())
            {
                return new Result
                {
                    Success = true
                };
            }

            // English is used when the shell reports no selected culture.
            var culture = new System.Globalization.CultureInfo("en");
            IShellSettings? shellSettings = sp?.GetService(typeof(IShellSettings)) as IShellSettings;

            if (shellSettings!.SelectedCulture is not null)
            {
                culture = shellSettings.SelectedCulture;
            }

            var productName = string.Empty;
            var installContext = sp?.GetService(typeof(IInstallContext)) as IInstallContext;
            if (installContext is not null)
            {
                // Stays empty when no install context is registered. A null ProductPackage makes
                // it null, which the switch below turns back into an empty string.
                productName = installContext.ProductPackage?.GetPackageName();
            }

            var msg = string.Empty;

            // Matching uses the whole lowercased culture name, so only the script-neutral cultures
            // get Chinese text. For example, zh-CN lowers to zh-cn, misses both cases and falls to
            // English.
            switch (culture.Name.ToLowerInvariant())
            {
                case "zh-hans":
                    msg = this.GetChsMessage(productName ?? string.Empty);
                    break;
                case "zh-hant":
                    msg = this.GetChtMessage(productName ?? string.Empty);
                    break;
                default:
                    msg = this.GetEngMessage(productName ?? string.Empty);
                    break;
            }

            // Message holds the full multi-line text, and Success false marks the prerequisite as
            // missing.
            return new Result
            {
                Success = false,
                Message = msg
            };
        }

        private bool IsWebViewInstalled()
        {
            try
            {
                var paths = new List<string>();

                // The two branches differ only in the machine-wide key, which is read under
                // WOW6432Node on 64-bit Windows. The machine-wide key is always checked before the
                // per-user key.
                if (Environment.Is64BitOperatingSystem)
                {
                    // WebView2 Runtime (Evergreen)
                    paths.Add(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}");
                    paths.Add(@"HKEY_CURRENT_USER\Software\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}");
                }
                else
                {
                    paths.Add(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}");
                    paths.Add(@"HKEY_CURRENT_USER\Software\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}");
                }

                foreach (var keyPath in paths)
                {
                    // GetValue gives null both when the key is absent and when it lacks pv, so
                    // either case falls to the next path.
                    var pvValue = Microsoft.Win32.Registry.GetValue(keyPath, "pv", null)?.ToString();
                    if (!string.IsNullOrWhiteSpace(pvValue) && !string.Equals(pvValue, "0.0.0.0", StringComparison.OrdinalIgnoreCase))
                    {
                        if (Version.TryParse(pvValue, out var installedVersion))
                        {
                            var minVersion = new Version("92.0.902.67");
                            // A too-old machine-wide install goes on to the per-user key.
                            if (installedVersion.CompareTo(minVersion) >= 0) return true;
                        }
                    }
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Each paragraph ends with AppendLine, followed by an extra blank line, and the download
        /// address is the final line. An empty productName leaves a double space in the second
        /// sentence.
        /// </summary>
        private string GetEngMessage(string productName)
        {
            var sb = new StringBuilder();

            sb.AppendLine("Microsoft Edge WebView2 Runtime is not installed.");
            sb.AppendLine();

            sb.AppendLine($"Before installing {productName}, you need to install Microsoft Edge WebView2 Runtime.");
            sb.AppendLine();

            sb.AppendLine("You can download Evergreen Bootstrapper(recommended) or Evergreen Standalone Installer from");
            sb.AppendLine();

            sb.AppendLine("https://developer.microsoft.com/en-us/microsoft-edge/webview2");

            return sb.ToString();
        }

        /// <summary>
        /// Simplified Chinese text with the same layout as GetEngMessage, chosen for zh-Hans.
        /// </summary>
        private string GetChsMessage(string productName)
        {
            var sb = new StringBuilder();

            sb.AppendLine("未安装 Microsoft Edge WebView2 Runtime。");
            sb.AppendLine();

            sb.AppendLine($"安装 {productName} 之前需先安装 Microsoft Edge WebView2 Runtime。");
            sb.AppendLine();

            sb.AppendLine("你可以从以下网站下载 Evergreen Bootstrapper (推荐) 或 Evergreen Standalone Installer");
            sb.AppendLine();

            sb.AppendLine("https://developer.microsoft.com/en-us/microsoft-edge/webview2");

            return sb.ToString();
        }

        /// <summary>
        /// Traditional Chinese text with the same layout as GetEngMessage, chosen for zh-Hant.
        /// </summary>
        private string GetChtMessage(string productName)
        {
            var sb = new StringBuilder();

            sb.AppendLine("未安裝 Microsoft Edge WebView2 Runtime。");
            sb.AppendLine();

            sb.AppendLine($"安裝 {productName} 之前須先安裝 Microsoft Edge WebView2 Runtime。");
            sb.AppendLine();

            sb.AppendLine("你可以從以下網站下載 Evergreen Bootstrapper（推薦）或 Evergreen Standalone Installer");
            sb.AppendLine();

            sb.AppendLine("https://developer.microsoft.com/en-us/microsoft-edge/webview2");

            return sb.ToString();
        }
    }
}

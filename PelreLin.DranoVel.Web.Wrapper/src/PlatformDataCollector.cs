/*
 * Gathers a fixed set of machine facts as strings for the heartbeat payload: device id, host name
 * with domain, processor name, physical memory, and Windows edition, version and build.
 * CollectData calls each getter once per call, so values are read fresh every time and nothing is
 * cached. Each registry getter opens HKEY_LOCAL_MACHINE in the view that matches the OS bitness,
 * reads one subkey and closes both keys in a finally block. An exception from a missing value
 * still propagates out of CollectData to its caller.
 */
using Microsoft.Win32;
using Microsoft.VisualBasic.Devices;
using System;
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;

namespace PelreLin.DranoVel.Web.Wrapper
{
    public static class PlatformDataCollector
    {
        /// <summary>
        /// These strings name the entries in CollectData's dictionary; SendEventAsync adds caller
        /// data only for keys not already present, so callers cannot replace these values.
        /// </summary>
        public static readonly string DeviceIdKey = "DeviceId";

        public static readonly string FullDeviceNameKey = "FullDeviceName";

        public static readonly string ProcessorKey = "Processor";

        public static readonly string InstalledRAMKey = "RAM";

        public static readonly string WinEditionKey = "WinEdition";

        public static readonly string WinVersionKey = "WinVersion";

        public static readonly string OSBuildKey = "OSBuild";

        public static Dictionary<string, string> CollectData()
        {
            // The seven getters run in the listed order; if one throws, the rest are not called
            // and no dictionary is returned.
            return new Dictionary<string, string>()
            {
                {DeviceIdKey, GetDeviceId() },
                {FullDeviceNameKey, GetHostName() },
                {ProcessorKey, GetProcessorName() },
                {InstalledRAMKey,GetPhysicalMemory() },
                {WinEditionKey, GetWinEdition() },
                {WinVersionKey, GetWinVersion() },
                {OSBuildKey, GetOSBuild()},
            };
        }

        public static string GetHostName()
        {
            string hostName = System.Environment.MachineName;

            try
            {
                // GetComputerDomain throws when the machine is not joined to a domain; the catch
                // below then leaves the plain machine name as the result.
                Domain domain = Domain.GetComputerDomain();

                if (domain.Name != null)
                {
                    // Joins the machine name and the domain with a dot, using the domain object's
                    // string form.
                    return $"{hostName}.{domain}";
                }

                return hostName;
            }
            catch (Exception ex)
            { }

            return hostName;
        }

        public static string GetProcessorName()
        {
            RegistryKey rk = null, subKey = null;
            string valueStr = "";

            try
            {
                // get 64bit OS
                if (Environment.Is64BitOperatingSystem)
                {
                    // On a 64-bit OS the 64-bit view is requested explicitly, so a 32-bit process
                    // reads the native keys instead of the redirected ones.
                    rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                }
                // get 32bit OS
                else
                {
                    rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                }

                subKey = rk.OpenSubKey("HARDWARE\\\\DESCRIPTION\\\\System\\\\CentralProcessor\\\\0", false);

                if(subKey!=null)
                {
                    // Throws if the value is absent; subKey and rk are closed in finally.
                    valueStr = subKey.GetValue("ProcessorNameString").ToString();
                }
            }
            finally
            {
                subKey?.Close();
                rk?.Close();
            }

            // Stays empty when the processor subkey does not exist.
            return valueStr;
        }

        public static string GetPhysicalMemory()
        {
            ComputerInfo Ci = new ComputerInfo();

            // Total physical memory in bytes is divided by 2^30 and rounded to one decimal:
            // 17179869184 bytes gives 16.0, returned as "16.0 GB available". The decimal separator
            // follows the current culture.
            return Math.Round(BytesToGigabytes(Ci.TotalPhysicalMemory), 1).ToString("0.0") + " GB available";
        }

        public static double BytesToGigabytes(double bytes)
        {
            // 1073741824 is 1024 cubed, so the result is in binary gigabytes.
            return (bytes / 1073741824.0);
        }

        public static string GetDeviceId()
        {
            RegistryKey rk = null, subKey = null;

            string machineId = string.Empty;

            try
            {
                // get 64bit OS
                if (Environment.Is64BitOperatingSystem)
                {
                    rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                }
                // get 32bit OS
                else
                {
                    rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                }

                // A missing key leaves the id empty instead of throwing.
                subKey = rk.OpenSubKey("SOFTWARE\\\\Microsoft\\\\SQMClient", false);

                if (subKey != null)
                {
                    char[] trimValue = new char[] { '{', '}' };
                    // Removes any braces around the stored id, so "{ABC}" becomes "ABC". A missing
                    // value gives an empty id.
                    machineId = Convert.ToString(subKey.GetValue("MachineId")).Trim(trimValue);
                }
            }
            finally
            {
                subKey?.Close();
                rk?.Close();
            }

            return machineId;
        }

        /// <summary>
        /// Get window edition
        /// example: Windows 10 Enterprise
        /// </summary>
        /// <returns></returns>
        public static string GetWinEdition()
        {
            RegistryKey rk = null, subKey = null;

            string result = string.Empty;

            try
            {
                // get 64bit OS
                if (Environment.Is64BitOperatingSystem)
                {
                    rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                }
                // get 32bit OS
                else
                {
                    rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                }

                subKey = rk.OpenSubKey("SOFTWARE\\\\Microsoft\\\\Windows NT\\\\CurrentVersion", false);

                if (subKey != null)
                {
                    // Unlike GetWinVersion, a missing ProductName value makes ToString throw; the
                    // keys are still closed in finally.
                    result = subKey.GetValue("ProductName").ToString();
                }
            }
            finally
            {
                subKey?.Close();
                rk?.Close();
            }

            return result;
        }

        public static string GetWinVersion()
        {
            RegistryKey rk = null, subKey = null;

            string result = string.Empty;

            try
            {
                // get 64bit OS
                if (Environment.Is64BitOperatingSystem)
                {
                    rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                }
                // get 32bit OS
                else
                {
                    rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                }

                subKey = rk.OpenSubKey("SOFTWARE\\\\Microsoft\\\\Windows NT\\\\CurrentVersion", false);

                if (subKey != null)
                {
                    // Convert.ToString gives an empty string when DisplayVersion is absent.
                    result = Convert.ToString(subKey.GetValue("DisplayVersion"));
                }
            }
            finally
            {
                subKey?.Close();
                // Dispose releases the base key in the same way that Close does in the other
                // getters.
                rk?.Dispose();
            }

            return result;
        }

        public static string GetOSBuild()
        {
            RegistryKey rk = null, subKey = null;
            string result = string.Empty;

            string subkeystr = "SOFTWARE\\\\Microsoft\\\\Windows NT\\\\CurrentVersion";

            try
            {
                // get 64bit OS
                if (Environment.Is64BitOperatingSystem)
                {
                    rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                }
                // get 32bit OS
                else
                {
                    rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                }

                subKey = rk.OpenSubKey(subkeystr, false);

                if (subKey != null)
                {
                    // CurrentBuild is required, since ToString throws when it is absent, while a
                    // missing UBR becomes empty: build 19045 with UBR 3803 gives "19045.3803", and
                    // no UBR gives "19045.".
                    var major = subKey.GetValue("CurrentBuild").ToString();
                    var minor = Convert.ToString(subKey.GetValue("UBR"));
                    result = $"{major}.{minor}";
                }
            }
            finally
            {
                subKey?.Close();
                rk?.Close();
            }

            return result;
        }
    }
}

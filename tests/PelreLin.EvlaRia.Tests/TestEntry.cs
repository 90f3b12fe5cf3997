using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace PelreLin.EvlaRia.Tests
{
    /// <summary>
    /// The test process stands for a program on a fresh machine. The programs read Assembly.GetEntryAssembly() (the
    /// logger names its config and log file after it) and the test runner's AppDomain has none, so the test assembly
    /// enters itself as the program once, when it loads. LocalApplicationData (where the storage keeps Installation.db)
    /// and Mono's file-backed registry point at a new temporary folder.
    /// </summary>
    public static class TestEntry
    {
        public static int Main(string[] args)
        {
            return 0;
        }

        public static readonly string MachineFolder = Path.Combine(Path.GetTempPath(), "EvlaRia.Tests." + Guid.NewGuid().ToString("N"));

        [ModuleInitializer]
        internal static void EnterAsProgram()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(MachineFolder, "LocalAppData"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(MachineFolder, "Registry"));
            if (Assembly.GetEntryAssembly() == null)
            {
                AppDomain.CurrentDomain.ExecuteAssembly(typeof(TestEntry).Assembly.Location);
            }
        }
    }
}

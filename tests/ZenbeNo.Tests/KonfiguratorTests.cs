/*
 * Checks that the configurator button starts the external program at most once and reports a
 * failure when its executable is missing; processes are found by name, and Dispose kills any left
 * so none outlive a test.
 */
namespace ZenbeNo.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using Xunit;

    public class KonfiguratorTests : IDisposable
    {
        static readonly string Program = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "/AppData/Local/VALVANIA/ZenbeNo/Konfigurator_NVO_VALVANIA.exe";
        readonly Addin addin = new Addin();

        static Process[] Running() => Process.GetProcesses().Where(p => p.ProcessName.Contains("Konfigurator_NVO_VALVANIA")).ToArray();

        public void Dispose()
        {
            foreach (var process in Running()) process.Kill();
            addin.Dispose();
        }

        [Fact]
        public void TheConfiguratorIsStartedOnce()
        {
            Assert.Empty(Running());
            addin.Click("Konfigurator");
            Assert.Single(Running());
            addin.Click("Konfigurator");
            Assert.Single(Running());
            Assert.Empty(addin.Messages);
        }

        [Fact]
        public void WithoutTheProgramTheFailureIsShown()
        {
            // The executable is renamed away and put back in finally, so it returns even when the
            // click throws.
            File.Move(Program, Program + ".bak");
            try { addin.Click("Konfigurator"); }
            finally { File.Move(Program + ".bak", Program); }
            Assert.Contains("Win32Exception", Assert.Single(addin.Messages));
            Assert.Empty(Running());
        }
    }
}

/*
 * Tests start the built tool as a separate Mono process and check its exit code, its standard
 * output and what it writes to a config file. Tool.Run finds the tool's path in the test
 * assembly's "Tool" metadata entry and points WMI_STANDIN_DIR at a folder that a test may fill
 * with tsv files. The switch tests share one fixed config path: the constructor creates its folder
 * and Dispose deletes the file. Each GPU probe test writes Win32_VideoController.tsv into its own
 * temporary folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace DetectGraphicCard.Tests
{
    /// <summary>
    /// Runs the built tool under Mono, as its users start it.
    /// </summary>
    internal static class Tool
    {
        public static (int ExitCode, string Output) Run(string wmiStandInDir, string arg = "")
        {
            // Single throws unless exactly one metadata entry has the key "Tool".
            var path = typeof(Tool).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "Tool").Value;
            var startInfo = new ProcessStartInfo("mono", new[] { path, arg }) { RedirectStandardOutput = true };
            // Lets Mono resolve the tool's Windows-style backslash paths as folders, which
            // ConfigPath relies on.
            startInfo.Environment["MONO_IOMAP"] = "all";
            startInfo.Environment["WMI_STANDIN_DIR"] = wmiStandInDir;
            using var process = Process.Start(startInfo);
            // Standard output is read to the end before waiting, so a full pipe cannot stall the
            // child while the test waits for it to exit.
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output);
        }
    }

    /// <summary>
    /// The hardware-acceleration switch, on the config file whose path ConfigurationFileUpdater
    /// builds: under Mono, CommonApplicationData is /usr/share and the backslashes become folders.
    /// </summary>
    public class HardwareAccelerationSwitchTests : IDisposable
    {
        private const string ConfigPath = "/usr/share/Quasavel/ArcAir/ArcAir.exe.config";

        public HardwareAccelerationSwitchTests() => Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));

        public void Dispose() => File.Delete(ConfigPath);

        [Fact]
        public void KeyIsCreatedThenOverwrittenAndOtherKeysKept()
        {
            File.WriteAllText(ConfigPath, "<configuration><appSettings><add key=\"other\" value=\"x\" /></appSettings></configuration>");

            // A successful switch prints nothing and still exits with 255.
            Assert.Equal((255, ""), Tool.Run(null, "-set_hw_acceleration_false"));
            Assert.Contains("<add key=\"hwacceleration\" value=\"False\" />", File.ReadAllText(ConfigPath));
            Tool.Run(null, "-set_hw_acceleration_true");
            Assert.Contains("<add key=\"hwacceleration\" value=\"True\" />", File.ReadAllText(ConfigPath));
            Assert.Contains("<add key=\"other\" value=\"x\" />", File.ReadAllText(ConfigPath));
        }

        [Fact]
        public void MissingConfigFileIsNotCreated()
        {
            File.Delete(ConfigPath);

            // A missing file gives the same exit code, and the tool leaves it absent rather than
            // creating it.
            Assert.Equal(255, Tool.Run(null, "-set_hw_acceleration_true").ExitCode);
            Assert.False(File.Exists(ConfigPath));
        }
    }

    /// <summary>
    /// The GPU probe, on the video controllers that each test writes for the WMI stand-in.
    /// </summary>
    public class GpuProbeTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder, which
        /// Dispose deletes with its contents.
        /// </summary>
        private readonly string _wmiDir = Directory.CreateTempSubdirectory().FullName;

        public void Dispose() => Directory.Delete(_wmiDir, true);

        private (int ExitCode, string Output) Probe(params string[] controllers)
        {
            // The header row names the columns; each controller string is one tab-separated row
            // beneath it.
            File.WriteAllLines(Path.Combine(_wmiDir, "Win32_VideoController.tsv"), controllers.Prepend("Description\tMinRefreshRate"));
            return Tool.Run(_wmiDir);
        }

        [Fact]
        public void ActiveIrisControllerExitsOne()
        {
            var (exitCode, output) = Probe("Intel(R) Iris(R) Xe Graphics\t60");

            Assert.Equal(1, exitCode);
            Assert.Contains("Intel Iris found...", output);
        }

        [Fact]
        public void IrisWithoutRefreshRateIsInactive()
        {
            var (exitCode, output) = Probe("Intel(R) Iris(R) Xe Graphics\t", "NVIDIA GeForce RTX 3050\t50");

            Assert.Equal(255, exitCode);
            Assert.Contains("Found active GK = NVIDIA GeForce RTX 3050", output);
            Assert.DoesNotContain("Found active GK = Intel", output);
            Assert.Contains("Intel Iris not found...", output);
        }
    }
}

using System;
using System.Management;

namespace DetectGraphicCard
{
    class Program
    {
        private const string GpuName = "iris";

        /// <summary>
        /// Updates the hardware acceleration inside ArcAir.exe.config.
        ///      -file=[C:\tools\DetectGraphicCardTool.exe] -set_hw_acceleration_true
        ///      -file=[C:\tools\DetectGraphicCardTool.exe] -set_hw_acceleration_false
        /// </summary>
        static void Main(string[] args)
        {
            // The exit code stays -1 unless an Iris adapter is found; the configuration switches
            // also exit with -1, or with 1 when the file can't be saved.
            Environment.ExitCode = -1;
            foreach (var arg in args)
            {
                var argLower = arg.ToLowerInvariant();

                // Only the first argument containing the switch is acted on, and the GPU probe is
                // then skipped.
                if (argLower.Contains("set_hw_acceleration"))
                {
                    // Any spelling other than the exact false switch turns acceleration on, e.g.
                    // "-set_hw_acceleration_xyz" enables it.
                    var activeHardwareAcceleration = !argLower.Contains("set_hw_acceleration_false");
                    var configFileUpdater = new ConfigurationFileUpdater();
                    configFileUpdater.UpdateHardwareAcceleration(activeHardwareAcceleration);
                    return;
                }
            }

            // probe the GPU
            CheckIrisGpuExistence();
        }

        /// <summary>
        /// Check existence of GPU
        /// </summary>
        public static bool CheckIrisGpuExistence()
        {
            var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_VideoController");
            foreach (ManagementBaseObject videoController in searcher.Get())
            {
                PropertyData minRefreshRate = videoController.Properties["MinRefreshRate"];
                PropertyData description = videoController.Properties["Description"];
                Console.WriteLine("Found GK = " + description?.Value.ToString());
                // A controller without a minimum refresh rate is treated as inactive and never
                // counts as a match.
                if (minRefreshRate.Value != null)
                {
                    string graphicCard = description.Value.ToString();
                    Console.WriteLine("Found active GK = " + graphicCard);
                    // Substring match, so any description containing "iris" in any case sets exit
                    // code 1.
                    if (graphicCard.ToLowerInvariant().Contains(GpuName))
                    {
                        Environment.ExitCode = 1;
                        Console.WriteLine("Intel Iris found...");
                        return true;
                    }
                }
            }
            Console.WriteLine("Intel Iris not found...");
            return false;
        }
    }
}

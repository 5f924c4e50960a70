/*
 * Sets the "hwacceleration" app setting to True or False in a configuration file under the
 * machine-wide application data folder. The constructor fixes the path once, and the update method
 * opens that file as a mapped exe configuration, adds or overwrites the key, then saves it. A
 * missing or unreadable file makes it return silently.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.IO;

namespace DetectGraphicCard
{
    public class ConfigurationFileUpdater
    {
        private readonly string _pathToConfigurationFile;
        private const string HwAccelerationConfig = "hwacceleration";

        public ConfigurationFileUpdater()
        {
            _pathToConfigurationFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Quasavel\ArcAir\ArcAir.exe.config");
        }

        public void UpdateHardwareAcceleration(bool active)
        {
            if (!File.Exists(_pathToConfigurationFile))
            {
                return;
            }
            var configMap = new ExeConfigurationFileMap { ExeConfigFilename = _pathToConfigurationFile };

            Configuration config;
            try
            {
                // ConfigurationUserLevel.None opens only the mapped file, with no per-user
                // configuration layered over it.
                config = ConfigurationManager.OpenMappedExeConfiguration(configMap, ConfigurationUserLevel.None);
            }
            catch (ConfigurationErrorsException)
            {
                // Can't open project configuration file!
                return;
            }
            //read the hardware acceleration key
            var hardwareCfgElement = config.AppSettings.Settings[HwAccelerationConfig];

            // Boolean.ToString writes "True" or "False", so passing true stores "True" in the
            // file.
            var hardwareAccelerationStringValue = active.ToString(CultureInfo.InvariantCulture);

            // The indexer returns null for an absent key, so a file without the key gets it added
            // rather than failing.
            if (hardwareCfgElement == null)
            {
                //key doesn't exist, create a new one
                config.AppSettings.Settings.Add(HwAccelerationConfig, hardwareAccelerationStringValue);
            }
            else
            {
                hardwareCfgElement.Value = hardwareAccelerationStringValue;
            }

            //save the new key in the file
            try
            {
                // Modified mode writes back only the changed setting; a save failure is
                // reported and exits with 1.
                config.Save(ConfigurationSaveMode.Modified);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Can't save project configuration file: " + e.Message);
                // Only the exit code is set here; the process ends normally when Main returns.
                Environment.ExitCode = 1;
            }
        }
    }
}

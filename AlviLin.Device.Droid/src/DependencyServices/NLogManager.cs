/*
 * Loads NLog settings from an asset file, points its "file" target at the device's download
 * folder, and installs them globally. Loggers are then handed out wrapped with the device info
 * service.
 */
using System;
using System.IO;
using AlviLin.Device.Interfaces;
using AlviLin.Device.Interfaces.Logging;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace AlviLin.Device.Droid.DependencyServices
{
    public class NLogManager : INLogManager
    {
        private readonly IDeviceInfoService _deviceService;

        public string LogFileName => "alvilinDevice.logs";

        public NLogManager(IPlatformFilePath environment, IDeviceInfoService deviceService)
        {
            var config = new XmlLoggingConfiguration("assets/NLog.config");
            var fileTarget = (FileTarget)config.FindTargetByName("file");

            var path = environment.GetDownloadFolderPath();

            fileTarget.FileName = Path.Combine(path, LogFileName);
            // NLog replaces {#} with the archive number, giving names such as alvilinDevice.1.logs
            // beside the current log.
            fileTarget.ArchiveFileName = Path.Combine(path, "alvilinDevice.{#}.logs");

            // Set before any GetLog call so that loggers pick up these targets.
            LogManager.Configuration = config;

            _deviceService = deviceService;
        }

        public INLogger GetLog(Type type = null)
        {
            if (type == null)
            {
                // With no type given, the logger is named after this class.
                type = GetType();
            }

            return new NLogLogger(LogManager.GetLogger(type.Name ?? "Logger"), _deviceService);
        }
    }
}

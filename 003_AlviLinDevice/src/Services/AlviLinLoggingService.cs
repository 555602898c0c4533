using System;
using AlviLin.Device.Interfaces;
using AlviLin.Device.Interfaces.Logging;
using Microsoft.Extensions.Logging;

namespace AlviLin.Device.Services
{
    /// <summary>
    /// Hands out loggers for each type and gives access to the location updater.
    /// </summary>
    public class AlviLinLoggingService : IAlviLinLoggingService
    {
        protected readonly AFileService FileService;
        protected readonly IPlatformFilePath Platform; 
        protected readonly INLogManager LogManager;
        protected readonly ILocationService LocationService;

        public AlviLinLoggingService(INLogManager logManager, AFileService fileService, IPlatformFilePath platform,ILocationService locationService)
        {
            LogManager = logManager;
            FileService = fileService;
            Platform = platform;
            LocationService = locationService;
        }

        public ILocationUpdater GetLocationService()
        {
            return LocationService.GetLocationService();
        }
        public INLogger GetLogger(Type source)
        {
            return LogManager.GetLog(source);
        }

        /// <summary>
        /// Used as the EF Core logger factory when trace is on; it is assigned from outside this
        /// class.
        /// </summary>
        public ILoggerFactory LoggerFactory { get; set; }

        public void EnableSqlLogging()
        { 
        }
         
    }
}

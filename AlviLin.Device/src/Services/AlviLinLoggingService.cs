/*
 * Hands out loggers from the log manager by source type and passes location lookups through to the
 * location service. EnableSqlLogging builds a new logger factory and wires it to send the device
 * data context's database command messages, at Debug level, to that context's logger. When trace
 * is on, the database context service reads LoggerFactory as it builds its context, so
 * EnableSqlLogging has to run first.
 */
using System;
using AlviLin.DataDomain.Common.Helpers;
using AlviLin.DataDomain.DeviceDb;
using AlviLin.Device.Interfaces;
using AlviLin.Device.Interfaces.Logging;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace AlviLin.Device.Services
{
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
        /// Used as the EF Core logger factory when trace is on; EnableSqlLogging assigns it.
        /// </summary>
        public ILoggerFactory LoggerFactory { get; set; }

        /// <summary>
        /// The device database's SQL commands go to this service's log.
        /// </summary>
        public void EnableSqlLogging()
        { 
            // Each call replaces the factory, and contexts built earlier keep the factory they
            // were given.
            LoggerFactory = new LoggerFactory();
            var log = GetLogger(typeof(DeviceDataContext));
            LogProvider.CreateOrModifyLoggerForDbContext(typeof(DeviceDataContext), LoggerFactory, text => log.Debug(text),
                (category, level) => category == DbLoggerCategory.Database.Command.Name);
        }
         
    }
}

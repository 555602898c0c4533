/*
 * Hands out INLogger instances, optionally for a given Type, exposes a location updater and an
 * ILoggerFactory, and can switch on SQL logging.
 */
using Microsoft.Extensions.Logging;
using System;

namespace AlviLin.Device.Interfaces.Logging
{
    public interface IAlviLinLoggingService
    {
        INLogger GetLogger(Type type = null);
        ILocationUpdater GetLocationService();
        void EnableSqlLogging();
        ILoggerFactory LoggerFactory { get; set; }
    }
}

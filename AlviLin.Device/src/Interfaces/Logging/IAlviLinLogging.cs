/*
 * Logging facade holding a Microsoft.Extensions.Logging ILoggerFactory, with error, debug, info
 * and warning methods that take one message or a collection of them, plus exception logging and
 * event tracking.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace AlviLin.Device.Interfaces.Logging
{
    public interface IAlviLinLogging
    {
        ILoggerFactory LoggerFactory { get; set; }

        /// <summary>
        /// Both this method and LogError take an Exception.
        /// </summary>
        void LogErrorTrace(Exception e);

        void LogError(Exception e);

        void LogError(string errorMessage);

        void LogDebug(string debugMessage);

        void LogDebug(ICollection<string> debugMessages);

        void LogInfo(string infoMessage);

        void LogInfo(ICollection<string> infoMessages);
        void LogWarn(string warnMessage);
        void LogWarn(ICollection<string> warnMessages);
        void TrackEvent(string eventName);
    }
}

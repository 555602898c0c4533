/*
 * Wraps a logger with six levels from Trace to Fatal, each taking a format string and arguments,
 * plus event and exception tracking.
 */
using System.Collections.Generic;
using System;

namespace AlviLin.Device.Interfaces.Logging
{
    /// <summary>
    /// An NLog wrapper to allow for discrete logging implementations.
    /// </summary>
    public interface INLogger
    {

        void Trace(string text, params object[] args);
        void Debug(string text, params object[] args);
        void Info(string text, params object[] args);
        void Warn(string text, params object[] args);
        void Error(string text, params object[] args);
        void Fatal(string text, params object[] args);

        void TrackEvent(string eventName, params object[] args);
        /// <summary>
        /// This overload takes named string properties instead of positional arguments.
        /// </summary>
        void TrackEvent(string eventName, Dictionary<string, string> args);
        /// <summary>
        /// Extra properties for the tracked exception are optional and default to null.
        /// </summary>
        void TrackError(Exception exception, Dictionary<string, string> properties = null);
    }
}

using System;

namespace AlviLin.Device.Interfaces.Logging
{
    /// <summary>
    /// Iterface to specify a thin logging service using NLog
    /// </summary>
    public interface INLogManager
    {
        /// <summary>
        /// Read-only to callers.
        /// </summary>
        string LogFileName { get; }

        INLogger GetLog(Type type);
    }
}

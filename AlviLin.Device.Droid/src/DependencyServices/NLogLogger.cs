/*
 * Routes the app's logging interface to two back ends. The level methods forward the message and
 * format arguments unchanged to an NLog Logger. TrackEvent sends App Center Analytics events, and
 * TrackError reports handled exceptions to App Center Crashes. The injected device service only
 * supplies the identifier attached to events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using NLog;
using AlviLin.Device.Interfaces;
using AlviLin.Device.Interfaces.Logging;

namespace AlviLin.Device.Droid.DependencyServices
{
    public class NLogLogger : INLogger
    {
        private readonly Logger _log;
        private readonly IDeviceInfoService _deviceService;

        public NLogLogger(Logger log, IDeviceInfoService deviceService)
        {
            _log = log;
            _deviceService = deviceService;
        }

        public void Debug(string text, params object[] args)
        {
            this._log.Debug(text, args);
        }

        public void Error(string text, params object[] args)
        {
            this._log.Error(text, args);
        }

        public void Fatal(string text, params object[] args)
        {
            this._log.Fatal(text, args);
        }

        public void Info(string text, params object[] args)
        {
            this._log.Info(text, args);
        }

        public void Trace(string text, params object[] args)
        {
            this._log.Trace(text, args);
        }

        public void Warn(string text, params object[] args)
        {
            this._log.Warn(text, args);
        }

        /// <summary>
        /// Builds one property keyed by the current UTC date (weekday, day, month name, year) with
        /// the device identifier as its value. It then reads args by position: args[0] becomes an
        /// upper-cased 'User' and args[1] becomes 'Details', each skipped when it formats to empty,
        /// null included. Example: ('tech1', 'synced') yields {date: id, User: TECH1, Details:
        /// synced}. Any further arguments are ignored.
        /// </summary>
        public void TrackEvent(string eventName, params object[] args)
        {
            var param = new Dictionary<string, string> { { DateTime.UtcNow.ToString("dddd, dd MMM yyyy"), _deviceService?.GetIdentifier() } };
            if (args != null && args.Any())
            {
                //use the username for user
                if (!string.IsNullOrEmpty($"{args[0]}"))
                {
                    param.Add("User", $"{args[0]}".ToUpper());
                }
                if (args.Length > 1 && !string.IsNullOrEmpty($"{args[1]}"))
                {
                    param.Add("Details", $"{args[1]}");
                }
            }
            Analytics.TrackEvent(eventName, param);
        }

        /// <summary>
        /// A supplied dictionary is sent as is, without the date and device entry. Only null is
        /// replaced by that default pair.
        /// </summary>
        public void TrackEvent(string eventName, Dictionary<string, string> args)
        {
            Analytics.TrackEvent(eventName, args ?? new Dictionary<string, string> { { DateTime.UtcNow.ToString("dddd, dd MMM yyyy"), _deviceService?.GetIdentifier() } });
        }

        /// <summary>
        /// Null properties become an empty dictionary. Any exception from reporting is swallowed,
        /// so the caller never sees one.
        /// </summary>
        public void TrackError(Exception exception, Dictionary<string, string> properties = null)
        {
            try
            {
                properties = properties ??  new Dictionary<string, string> {};
                Crashes.TrackError(exception, properties);
            }
            catch { }
        }
    }
}

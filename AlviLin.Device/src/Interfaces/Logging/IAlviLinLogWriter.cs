namespace AlviLin.Device.Interfaces.Logging
{
    /// <summary>
    /// A Simple interface for a simple logger that has no configuration.
    /// </summary>
    public interface IAlviLinLogWriter
    {
        /// <summary>
        /// There is no log level; every message goes through one call.
        /// </summary>
        void Write(string message);

        void TrackEvent(string eventName);
    }
}

/*
 * Extension methods that let a settings section, which is a string-keyed dictionary, call
 * AlviLinSettings' readers directly, as in cameraSettings.GetPhotoSizeValue(). Each method only
 * forwards its arguments.
 */
using System.Collections.Generic;

namespace AlviLin.Device.Foundation
{
    /// <summary>
    /// Reads a profile's settings section (key/value pairs) through AlviLinSettings' readers.
    /// </summary>
    public static class AlviLinSettingsExtensions
    {
        public static int GetCompressionValue(this Dictionary<string, string> cameraSettings) => AlviLinSettings.GetCompressionValue(cameraSettings);
        public static int GetPhotoSizeValue(this Dictionary<string, string> cameraSettings) => AlviLinSettings.GetPhotoSizeValue(cameraSettings);
        /// <summary>
        /// The key and oldValue are handed unchanged to the matching AlviLinSettings reader.
        /// </summary>
        public static int GetIntValue(this Dictionary<string, string> settings, string key, int oldValue) => AlviLinSettings.GetIntValue(settings, key, oldValue);
        public static bool GetBooleanValue(this Dictionary<string, string> settings, string key, bool oldValue) => AlviLinSettings.GetBooleanValue(settings, key, oldValue);
        public static string GetStringValue(this Dictionary<string, string> settings, string key, string oldValue) => AlviLinSettings.GetStringValue(settings, key, oldValue);
    }
}

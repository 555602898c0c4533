using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace AlviLin.Device.Foundation.Controls
{
    /// <summary>
    /// The camera barcode reader view. Its platform renderer hooks StartScanner and StopScanner and
    /// writes the code it reads into Result; an empty Result means nothing has been read yet.
    /// </summary>
    public class BarcodeScanner : View
    {
        private string _result = "";

        public Action StartScanner;
        public Action StopScanner;

        public string Result
        {
            get => _result;
            set
            {
                _result = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Tells the user a code was read; a device without a vibrator just stays still.
        /// </summary>
        public void Vibrate(int milliseconds)
        {
            try
            {
                Vibration.Vibrate(TimeSpan.FromMilliseconds(milliseconds));
            }
            catch (FeatureNotSupportedException)
            {
            }
            catch (NotImplementedException)
            {
            }
        }
    }
}

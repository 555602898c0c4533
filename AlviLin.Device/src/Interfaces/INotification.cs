/*
 * Shows toast messages; the second overload lets the caller ask for a long display.
 */
namespace AlviLin.Device.Interfaces
{
    public interface INotification
    {
        void ToastMessage(string message);
        void ToastMessage(string message, bool isLong);
    }
}

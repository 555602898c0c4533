/*
 * Extends the date and time pickers with a Selected flag and a BindingItem that links each picker
 * to a Prism bindable model.
 */
using Xamarin.Forms;

namespace AlviLin.Device.Foundation.Controls
{
    public class CustomDatePicker : DatePicker
    {
        public bool Selected { get; set; }
        public Prism.Mvvm.BindableBase BindingItem { get; set; }
    }

    public class CustomTimePicker : TimePicker
    {
        public bool Selected { get; set; }
        public Prism.Mvvm.BindableBase BindingItem { get; set; }
    }
}

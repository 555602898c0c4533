/*
 * Adds a 'Now' button to the Android time dialog of the shared CustomTimePicker. The button sets
 * the picker to the current local time and copies it into the bound JobTaskItemModel, while the
 * standard buttons keep their base behaviour.
 */
using Xamarin.Forms;
using Android.App;
using Xamarin.Forms.Platform.Android;
using AlviLin.Device.Foundation.Controls;
using AlviLin.Device.Models;
using System;
using Android.Content;

[assembly: ExportRenderer(typeof(CustomTimePicker), typeof(AlviLin.Device.Droid.Renderers.CustomTimePickerRenderer))]
namespace AlviLin.Device.Droid.Renderers
{
    public class CustomTimePickerRenderer : TimePickerRenderer
    {
        private CustomTimePicker _picker;

        public CustomTimePickerRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.TimePicker> e)
        {
            base.OnElementChanged(e);
            this._picker = this.Element as CustomTimePicker;
        }

        protected override TimePickerDialog CreateTimePickerDialog(int hours, int minutes)
        {
            var dialog = base.CreateTimePickerDialog(hours, minutes);
            
            dialog.SetButton((int)DialogButtonType.Neutral, "Now", (object sender, DialogClickEventArgs args) =>
            {
                var datePickerDialog = (TimePickerDialog)sender;
                if (args.Which == (int)DialogButtonType.Neutral)
                {
                    if (_picker.BindingItem is JobTaskItemModel item)
                    {
                        // NotSet becomes true only when the time is exactly 00:00:00. ItemValue
                        // gets TimeSpan.ToString() including fractional seconds, for example
                        // '14:05:09.1234567'. A binding item of another type gets nothing, and the
                        // dialog just closes.
                        _picker.Time = DateTime.Now.TimeOfDay;
                        item.TimeValue = _picker.Time;
                        item.NotSet = item.TimeValue == DateTime.MinValue.TimeOfDay;
                        item.ItemValue.Value = this._picker.Time.ToString();
                    }
                }
                datePickerDialog.Hide();
            });

            return dialog;
        }
    }
}

/*
 * Replaces the Android date dialog buttons for the shared CustomDatePicker so that picking,
 * clearing or choosing today also writes the result into the bound JobTaskItemModel.
 * OnElementChanged caches the Forms element. CreateDatePickerDialog wires Cancel, Ok and Today
 * handlers that read that cached picker and registers the renderer as the dismiss listener. The
 * picker's Selected flag records whether a date was committed and decides whether Cancel clears
 * it.
 */
using Xamarin.Forms;
using Android.App;
using AlviLin.Device.Foundation.Controls;
using AlviLin.Device.Models;
using AlviLin.Device.Foundation.Converters;
using System;
using Xamarin.Forms.Platform.Android;
using Android.Content;

[assembly: ExportRenderer(typeof(CustomDatePicker), typeof(AlviLin.Device.Droid.Renderers.CustomDatePickerRenderer))]
namespace AlviLin.Device.Droid.Renderers
{
    public class CustomDatePickerRenderer : DatePickerRenderer, IDialogInterfaceOnDismissListener
    {
        /// <summary>
        /// Set in OnElementChanged and read later by the button handlers.
        /// </summary>
        private CustomDatePicker _picker;

        public CustomDatePickerRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.DatePicker> e)
        {
            base.OnElementChanged(e);
            this._picker = Element as CustomDatePicker;
        }

        protected override DatePickerDialog CreateDatePickerDialog(int year, int month, int day)
        {
            var dialog = base.CreateDatePickerDialog(year, month, day);
            dialog.SetOnDismissListener(this);

            // Cancel clears the item only while no date has been committed; after Ok or Today it
            // just closes the dialog and keeps the value. Clearing empties the display text, the
            // value and the stored string, and returns Date to its default through ClearValue.
            dialog.SetButton((int)DialogButtonType.Negative, "Cancel", (object sender, DialogClickEventArgs args) =>
            {
                DatePickerDialog datePickerDialog = (DatePickerDialog)sender;
                if (args.Which == (int)DialogButtonType.Negative)
                {
                    if (!_picker.Selected)
                    {
                        if (this._picker.BindingItem is JobTaskItemModel item)
                        {
                            item.DateDisplay = "";
                            item.DateValue = null;
                            item.ItemValue.Value = "";
                            this._picker.Selected = false;

                            this._picker.ClearValue(DatePicker.DateProperty);
                        }
                    }
                }
                datePickerDialog.Hide();
            });
            // For a binding item that is not a JobTaskItemModel, Ok only closes the dialog, and
            // the picker's Date is not updated here.
            dialog.SetButton((int)DialogButtonType.Positive, "Ok", (object sender, DialogClickEventArgs args) =>
            {
                DatePickerDialog datePickerDialog = (DatePickerDialog)sender;
                if (args.Which == (int)DialogButtonType.Positive)
                {
                    if (datePickerDialog.DatePicker.DateTime.Date > DateTime.MinValue)
                    {
                        var date = datePickerDialog.DatePicker.DateTime;

                        if (this._picker.BindingItem is JobTaskItemModel item)
                        {
                            // Setting Date to a different value first makes the second assignment
                            // register as a change, even when the chosen day equals the current
                            // Date.
                            _picker.Date = DateTime.MinValue;
                            _picker.Date = date;
                            // Example: day 7 of month 3 displays as '07-03-' followed by the
                            // four-digit year. The stored string is the round-trip ('o') form
                            // passed through DateValueConverter.ConvertToUtcDateTime.
                            item.DateDisplay = date.ToString("dd-MM-yyyy");
                            item.DateValue = date;
                            item.ItemValue.Value = DateValueConverter.ConvertToUtcDateTime(date.ToString("o"));
                            this._picker.Selected = true;
                        }
                    }
                }
                datePickerDialog.Hide();
            });

            // Same as Ok, but it uses DateTime.Today, the device's local date at midnight, instead
            // of the dialog's selection.
            dialog.SetButton((int)DialogButtonType.Neutral, "Today", (object sender, DialogClickEventArgs args) =>
            {
                DatePickerDialog datePickerDialog = (DatePickerDialog)sender;
                if (args.Which == (int)DialogButtonType.Neutral)
                {
                    var date = DateTime.Today;
                    if (this._picker.BindingItem is JobTaskItemModel item)
                    {
                        _picker.Date = DateTime.MinValue;
                        _picker.Date = date;
                        item.DateDisplay = date.ToString("dd-MM-yyyy");
                        item.DateValue = date;
                        item.ItemValue.Value = DateValueConverter.ConvertToUtcDateTime(date.ToString("o"));
                        this._picker.Selected = true;
                    }
                }
                datePickerDialog.Hide();
            });

            return dialog;
        }

        /// <summary>
        /// Registered in CreateDatePickerDialog; it dismisses the dialog that reported the
        /// dismissal.
        /// </summary>
        public void OnDismiss(IDialogInterface dialog)
        {
            dialog.Dismiss();
        }
    }
}

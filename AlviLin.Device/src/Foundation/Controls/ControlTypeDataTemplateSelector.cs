/*
 * Picks a display template for each task item from its control-type name. Each item in a task list
 * then shows the control its type needs, using a template stored in the App's resources.
 */
using AlviLin.Device.Models;
using Xamarin.Forms;

namespace AlviLin.Device.Foundation.Controls
{
    /// <summary>
    /// Picks the App's keyed template for a task item from the name of its displayed control type
    /// (ControlTypes, any case); unknown or missing types get DefaultTemplate. The same template
    /// instance comes back for a type, as list-view cell recycling needs.
    /// </summary>
    public class ControlTypeDataTemplateSelector : DataTemplateSelector
    {
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            string key;
            // An item that is not a JobTaskItemModel, or has no control type or name, becomes an
            // empty string and gets the default case. Names are upper-cased with the invariant
            // culture, so only ControlTypes constants written in upper case can match. For
            // example, "DatePicker" becomes "DATEPICKER".
            switch (((item as JobTaskItemModel)?.DisplayedControlType?.Name ?? "").ToUpperInvariant())
            {
                case ControlTypes.LABEL: key = "LabelTemplate"; break;
                case ControlTypes.TEXTBOX: key = "TextBoxTemplate"; break;
                case ControlTypes.MEMO: key = "MemoTemplate"; break;
                case ControlTypes.COMBOBOX: key = "ComboBoxTemplate"; break;
                case ControlTypes.CHECKBOX: key = "CheckBoxTemplate"; break;
                case ControlTypes.DROPDOWNLIST: key = "DropDownTemplate"; break;
                case ControlTypes.NUMBER: key = "NumberTemplate"; break;
                case ControlTypes.RADIOBUTTON: key = "RadioButtonsTemplate"; break;
                case ControlTypes.DATEPICKER: key = "DatePickerTemplate"; break;
                case ControlTypes.TIMEPICKER_12HR: key = "TimePicker12Template"; break;
                case ControlTypes.SIGNATUREBOX: key = "SignatureTemplate"; break;
                case ControlTypes.JOBSTATUS: key = "JobStatusTemplate"; break;
                case ControlTypes.JOBOUTCOME: key = "JobOutcomeTemplate"; break;
                case ControlTypes.TIMEPICKER_24HR: key = "TimePicker24Template"; break;
                case ControlTypes.PHOTOCAPTURE: key = "PictureTemplate"; break;
                case ControlTypes.NUMERIC_REFERENCE: key = "NumericReferenceTemplate"; break;
                case ControlTypes.JOBASSIGNEE: key = "JobAssigneeTemplate"; break;
                case ControlTypes.BARCODESCANNER: key = "BarcodeScannerTemplate"; break;
                default: key = "DefaultTemplate"; break;
            }
            // Application.Current.Resources is read on every call, so every key above must be
            // defined there. The indexer throws KeyNotFoundException for a key that is missing.
            return (DataTemplate)Application.Current.Resources[key];
        }
    }
}

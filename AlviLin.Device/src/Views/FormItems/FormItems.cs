/*
 * Defines one cell class per control type for the task-item list, so the list can pick a cell
 * class by type. Each subclass only passes its ControlTypes value to the base constructor;
 * DefaultFormItem passes null. The base asks the running App to build the cell for that value and
 * adopts the built cell's view as its own. Application.Current must therefore be the App, or the
 * cast throws.
 */
using AlviLin.Device.Foundation.Controls;
using Xamarin.Forms;

namespace AlviLin.Device.Views.FormItems
{
    /// <summary>
    /// A task-item row of the JobTaskItemsView list: shows the cell the App builds for its
    /// control type, wired to the App's item handlers.
    /// </summary>
    public abstract class FormItemCell : ViewCell
    {
        protected FormItemCell(string controlType)
        {
            // Only the View is taken over; the built ViewCell is dropped, so its own cell-level
            // settings are lost. The view then takes this cell's binding context. The explicit
            // cast throws if CreateFormItemCell returns something that is not a ViewCell.
            View = ((ViewCell)((App)Application.Current).CreateFormItemCell(controlType)).View;
        }
    }

    public class CheckBoxFormItem : FormItemCell { public CheckBoxFormItem() : base(ControlTypes.CHECKBOX) { } }
    public class RadioButtonFormItem : FormItemCell { public RadioButtonFormItem() : base(ControlTypes.RADIOBUTTON) { } }
    public class LabelFormItem : FormItemCell { public LabelFormItem() : base(ControlTypes.LABEL) { } }
    public class ComboBoxFormItem : FormItemCell { public ComboBoxFormItem() : base(ControlTypes.COMBOBOX) { } }
    public class DropDownFormItem : FormItemCell { public DropDownFormItem() : base(ControlTypes.DROPDOWNLIST) { } }
    public class JobOutcomeFormItem : FormItemCell { public JobOutcomeFormItem() : base(ControlTypes.JOBOUTCOME) { } }
    public class JobStatusFormItem : FormItemCell { public JobStatusFormItem() : base(ControlTypes.JOBSTATUS) { } }
    public class JobAssigneeFormItem : FormItemCell { public JobAssigneeFormItem() : base(ControlTypes.JOBASSIGNEE) { } }
    public class MemoFormItem : FormItemCell { public MemoFormItem() : base(ControlTypes.MEMO) { } }
    public class NumberFormItem : FormItemCell { public NumberFormItem() : base(ControlTypes.NUMBER) { } }
    public class NumericReferenceFormItem : FormItemCell { public NumericReferenceFormItem() : base(ControlTypes.NUMERIC_REFERENCE) { } }
    public class PictureFormItem : FormItemCell { public PictureFormItem() : base(ControlTypes.PHOTOCAPTURE) { } }
    public class SignatureFormItem : FormItemCell { public SignatureFormItem() : base(ControlTypes.SIGNATUREBOX) { } }
    public class TextBoxFormItem : FormItemCell { public TextBoxFormItem() : base(ControlTypes.TEXTBOX) { } }
    public class DatePickerFormItem : FormItemCell { public DatePickerFormItem() : base(ControlTypes.DATEPICKER) { } }
    public class TimePicker12FormItem : FormItemCell { public TimePicker12FormItem() : base(ControlTypes.TIMEPICKER_12HR) { } }
    public class TimePicker24FormItem : FormItemCell { public TimePicker24FormItem() : base(ControlTypes.TIMEPICKER_24HR) { } }
    public class BarcodeScanner : FormItemCell { public BarcodeScanner() : base(ControlTypes.BARCODESCANNER) { } }
    /// <summary>
    /// The App receives null as the control type and decides what to show for it.
    /// </summary>
    public class DefaultFormItem : FormItemCell { public DefaultFormItem() : base(null) { } }
}

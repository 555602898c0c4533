/*
 * Maps a task-item control type string to the Xamarin.Forms Cell that edits or shows it. It does
 * this by calling one of the App's template factories, or a nested template class given a
 * back-reference to the App. A factory may return a DataTemplate, which is instantiated, or a
 * ready Cell, which is returned as it is. The 24-hour time picker reuses the 12-hour template and
 * then rewrites the format of every CustomTimePicker found by walking the cell's logical tree.
 */
using System.Linq;
using AlviLin.Device.Foundation.Controls;
using Xamarin.Forms;

namespace AlviLin.Device
{
    public partial class App
    {
        // The nested template classes of the pieces build their cells from the App's handlers.
        private sealed partial class SwitchItemTemplate { internal App root; }
        private sealed partial class NumericEntryTemplate { internal App root; }
        private sealed partial class TimePickerItemTemplate { internal App root; }

        /// <summary>
        /// Builds the cell for one task-item control type (ControlTypes) from that type's template
        /// factory. Unknown types get the read-only value cell.
        /// </summary>
        internal Cell CreateFormItemCell(string controlType)
        {
            // Holds whatever the chosen factory returns, either a DataTemplate or a Cell; the
            // return statement tells the two apart.
            object made;
            switch (controlType)
            {
                case ControlTypes.LABEL: made = LoadDataTemplate(); break;
                case ControlTypes.TEXTBOX: made = CreateTextItemTemplate(); break;
                case ControlTypes.MEMO: made = CreateItemValueTemplate(); break;
                case ControlTypes.COMBOBOX: made = CreateComboBoxTemplate(); break;
                case ControlTypes.CHECKBOX: made = new SwitchItemTemplate { root = this }.LoadDataTemplate(); break;
                case ControlTypes.DROPDOWNLIST:
                case ControlTypes.RADIOBUTTON:
                case ControlTypes.JOBOUTCOME: made = CreateValidValueListCell(); break;
                case ControlTypes.NUMBER: made = new NumericEntryTemplate { root = this }.LoadDataTemplate(); break;
                case ControlTypes.NUMERIC_REFERENCE:
                    // The GRID entry is a resource rather than a factory, so the resources are
                    // loaded on demand the first time the key is missing; later calls reuse the
                    // same entry.
                    if (!Resources.ContainsKey("GRID")) LoadResources();
                    made = Resources["GRID"];
                    break;
                case ControlTypes.DATEPICKER: made = CreateDateItemTemplate(); break;
                case ControlTypes.TIMEPICKER_12HR: made = new TimePickerItemTemplate { root = this }.LoadDataTemplate(); break;
                case ControlTypes.TIMEPICKER_24HR:
                    // The cast assumes the 12-hour template yields a ViewCell directly rather than
                    // a DataTemplate, because the pickers are reached through its View.
                    var cell = (ViewCell)new TimePickerItemTemplate { root = this }.LoadDataTemplate();
                    // Every CustomTimePicker at any depth switches to the 24-hour format, so 2:30
                    // PM shows as 14:30.
                    foreach (var picker in Descendants(cell.View).OfType<CustomTimePicker>())
                        picker.Format = "HH:mm";
                    made = cell;
                    break;
                case ControlTypes.SIGNATUREBOX: made = CreateSignatureItemTemplate(); break;
                case ControlTypes.JOBSTATUS: made = CreateJobStatusTemplate(); break;
                case ControlTypes.PHOTOCAPTURE: made = CreatePhotoTemplate(); break;
                case ControlTypes.JOBASSIGNEE: made = GridItemRenderer(); break;
                case ControlTypes.BARCODESCANNER: made = CreateBarcodeTemplate(); break;
                default: made = CreateItemTemplate(); break;
            }
            // A DataTemplate is turned into a cell with CreateContent; anything else is cast to
            // Cell, so a factory returning neither would throw InvalidCastException.
            return made is DataTemplate template ? (Cell)template.CreateContent() : (Cell)made;
        }

        /// <summary>
        /// Depth-first, pre-order walk: each logical child is yielded before its own descendants,
        /// and the starting element itself is never yielded.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Element> Descendants(Element element)
        {
            // LogicalChildren is reached through the IElementController interface, so the element
            // is cast to it.
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                yield return child;
                foreach (var grandChild in Descendants(child))
                    yield return grandChild;
            }
        }
    }
}

/*
 * Builds, in code, a list cell for one job-status item: a caption, a status picker, a value label
 * and an italic suffix, stacked inside a styled grid. The picker's selection is bound two-way to
 * the item's JobStatus. Its own text is made transparent, and a label bound to SelectedValue
 * overlays it in the same grid cell, with a down-arrow label at the right edge. Styles and colours
 * are read from the App resources by key, so those keys must exist before this runs.
 */
using Prism.Unity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AlviLin.Device
{
    public partial class App : PrismApplication
    {
        /// <summary>
        /// Builds a fresh ViewCell on every call, so each cell gets its own controls and bindings;
        /// a missing resource key makes the Resources indexer throw.
        /// </summary>
        private object CreateJobStatusTemplate()
        {
            var cell = new ViewCell();

            var itemGrid = new Grid
            {
                Style = (Style)Resources["GridItemRenderer"]
            };

            var itemStack = new StackLayout
            {
                Style = (Style)Resources["ItemRenderer"]
            };
            // Lets each item hide its own row through its IsVisible property.
            itemStack.SetBinding(VisualElement.IsVisibleProperty, "IsVisible");

            var captionLabel = new Label
            {
                FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                LineBreakMode = LineBreakMode.WordWrap
            };
            // OneTime reads Label once, when the binding context is set; later changes to it are
            // not shown.
            captionLabel.SetBinding(Label.TextProperty, "Label", BindingMode.OneTime);
            itemStack.Children.Add(captionLabel);

            var pickerGrid = new Grid
            {
                BackgroundColor = (Color)Resources["LightBackgroundColor"]
            };
            // The grid has one row and no column definitions, so the arrow, the picker and the
            // value label all sit in the same cell and overlap.
            pickerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var arrowLabel = new Label
            {
                Text = "▾",
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(5, 5, 10, 5),
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                BackgroundColor = Color.Transparent
            };
            pickerGrid.Children.Add(arrowLabel);

            var statusPicker = new Picker();
            // TwoWay writes the chosen status back to JobStatus; the choices come from JobStatuses
            // and are shown by their Name.
            statusPicker.SetBinding(Picker.SelectedItemProperty, "JobStatus", BindingMode.TwoWay);
            statusPicker.SetBinding(Picker.ItemsSourceProperty, "JobStatuses");
            statusPicker.Focused += ItemFocused;
            statusPicker.Unfocused += ItemUnfocused;
            statusPicker.ItemDisplayBinding = new Binding("Name");
            // The picker's text is transparent, so only the value label's text shows over it.
            statusPicker.TextColor = Color.Transparent;
            statusPicker.BackgroundColor = Color.Transparent;
            statusPicker.VerticalOptions = LayoutOptions.CenterAndExpand;
            statusPicker.SelectedIndexChanged += OnSelectedChanged;
            pickerGrid.Children.Add(statusPicker);

            var valueLabel = new Label();
            valueLabel.SetBinding(Label.TextProperty, "SelectedValue");
            valueLabel.Style = (Style)Resources["ValuePlaceHolder"];
            pickerGrid.Children.Add(valueLabel);

            itemStack.Children.Add(pickerGrid);

            var suffixLabel = new Label
            {
                FontAttributes = FontAttributes.Italic,
                FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                LineBreakMode = LineBreakMode.WordWrap
            };
            suffixLabel.SetBinding(Label.TextProperty, "Suffix", BindingMode.OneTime);

            // Hides the suffix while its text equals the empty string; the trigger's setter is
            // undone once the text changes.
            var emptySuffixTrigger = new Trigger(typeof(Label))
            {
                Property = Label.TextProperty,
                Value = ""
            };
            emptySuffixTrigger.Setters.Add(new Setter
            {
                Property = VisualElement.IsVisibleProperty,
                Value = false
            });
            suffixLabel.Triggers.Add(emptySuffixTrigger);
            itemStack.Children.Add(suffixLabel);

            itemGrid.Children.Add(itemStack);
            cell.View = itemGrid;

            return cell;
        }
    }
}

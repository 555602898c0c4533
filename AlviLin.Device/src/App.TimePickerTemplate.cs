/*
 * Builds, in code, the list cell for a time entry: a bound title, a two-column row holding a time
 * picker and a clear button, and an italic suffix. Styles and colors are read from the application
 * resource dictionary by key, so those keys must exist when the template loads. The picker's focus
 * events and the button's click are routed to handlers on root, so the cell only raises events and
 * holds no state of its own.
 */
using AlviLin.Device.Foundation.Controls;
using Plugin.Iconize;
using Xamarin.Forms;

namespace AlviLin.Device
{
    public partial class App
    {
        private sealed partial class TimePickerItemTemplate
        {
            /// <summary>
            /// Builds the cell for a time entry: title, time picker with clear button and suffix.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // Each lookup below indexes this dictionary and casts the result, so a missing key
                // or a wrong type throws while the cell is built.
                var resources = Application.Current.Resources;

                var cell = new ViewCell();

                var outerGrid = new Grid
                {
                    Style = (Style)resources["GridItemRenderer"]
                };

                var itemPanel = new StackLayout
                {
                    Style = (Style)resources["ItemRenderer"]
                };
                // Binds the whole entry's visibility to the item's IsVisible, so an item can hide
                // its entire row.
                itemPanel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisible"));

                var titleLabel = new Label();
                titleLabel.SetBinding(Label.TextProperty, new Binding("Label", BindingMode.OneTime));
                titleLabel.FontSize = global::Xamarin.Forms.Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                titleLabel.LineBreakMode = LineBreakMode.WordWrap;
                itemPanel.Children.Add(titleLabel);

                var valueGrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = (Color)resources["LightBackgroundColor"]
                };
                valueGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                valueGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // Column 0 takes all remaining width for the picker, and column 1 is a fixed 40
                // units for the clear button.
                valueGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });

                var timePicker = new CustomTimePicker
                {
                    Format = "hh:mm tt"
                };
                // TwoWay so a time the user picks is written back to TimeValue on the bound item,
                // not just displayed.
                timePicker.SetBinding(TimePicker.TimeProperty, new Binding("TimeValue", BindingMode.TwoWay));
                timePicker.TextColor = (Color)resources["Accent"];
                Grid.SetColumn(timePicker, 0);
                timePicker.FontSize = global::Xamarin.Forms.Device.GetNamedSize(NamedSize.Small, typeof(TimePicker));
                // Focus changes are reported to root so it can react while the picker is being
                // edited.
                timePicker.Focused += root.ItemFocused;
                timePicker.Unfocused += root.ItemUnfocused;

                // While NotSet matches true, the setter below makes the picker text transparent,
                // so no time shows for an unset value.
                var notSetTrigger = new DataTrigger(typeof(CustomTimePicker))
                {
                    Binding = new Binding("NotSet"),
                    Value = "true"
                };
                notSetTrigger.Setters.Add(new Setter
                {
                    Property = TimePicker.TextColorProperty,
                    Value = Color.Transparent
                });
                timePicker.Triggers.Add(notSetTrigger);
                valueGrid.Children.Add(timePicker);

                var clearButton = new IconButton();
                Grid.SetColumn(clearButton, 1);
                // Clicking the cross goes to root.OnClearValue; the text is an icon key drawn
                // through IconizeButtonStyle.
                clearButton.Clicked += root.OnClearValue;
                clearButton.Text = "ep-cross";
                clearButton.Style = (Style)resources["IconizeButtonStyle"];
                valueGrid.Children.Add(clearButton);

                itemPanel.Children.Add(valueGrid);

                var suffixLabel = new Label();
                suffixLabel.SetBinding(Label.TextProperty, new Binding("Suffix", BindingMode.OneTime));
                suffixLabel.FontAttributes = FontAttributes.Italic;
                suffixLabel.FontSize = global::Xamarin.Forms.Device.GetNamedSize(NamedSize.Micro, typeof(Label));
                suffixLabel.LineBreakMode = LineBreakMode.WordWrap;

                // Hides the suffix label when its bound text equals the empty string, so an entry
                // without a suffix leaves no blank line.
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
                itemPanel.Children.Add(suffixLabel);

                outerGrid.Children.Add(itemPanel);
                // The outer grid wraps the panel and becomes the cell's only view.
                cell.View = outerGrid;

                return cell;
            }
        }
    }
}

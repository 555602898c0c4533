/*
 * Builds the list-cell template for a date entry. Each cell shows a caption, a date area with a
 * clear button, and a suffix line, all bound to the item's IsVisible, Label, DateDisplay and
 * Suffix properties. The template looks up five resource keys, so they must exist in the app's
 * Resources before a cell is created. Focus, date selection and clear taps are routed to the App
 * handlers ItemFocused, ItemUnfocused and OnClearValue.
 */
using AlviLin.Device.Foundation.Controls;
using Plugin.Iconize;
using Prism.Unity;
using Xamarin.Forms;

namespace AlviLin.Device
{
    public partial class App : PrismApplication
    {
        #region Date Item Template

        /// <summary>
        /// Item layout for a date entry: caption, clearable date value and an optional suffix
        /// </summary>
        private DataTemplate CreateDateItemTemplate()
        {
            // The factory runs once per realised cell, so every cell gets its own controls and its
            // own event subscriptions.
            return new DataTemplate(() =>
            {
                var itemGrid = new Grid
                {
                    Style = (Style)Resources["GridItemRenderer"]
                };

                var itemStack = new StackLayout
                {
                    Style = (Style)Resources["ItemRenderer"]
                };
                // Hiding the inner stack leaves the outer grid and the ViewCell in place.
                itemStack.SetBinding(VisualElement.IsVisibleProperty, "IsVisible");

                // Caption
                var captionLabel = new Label
                {
                    FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    LineBreakMode = LineBreakMode.WordWrap
                };
                // OneTime reads the caption once when the binding context is set, so later changes
                // to Label are not shown.
                captionLabel.SetBinding(Label.TextProperty, "Label", BindingMode.OneTime);
                itemStack.Children.Add(captionLabel);

                // Date value with a clear button
                var valueGrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = (Color)Resources["LightBackgroundColor"]
                };
                valueGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                valueGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // The star column takes whatever the fixed 40-unit button column leaves, so a
                // 300-wide grid gives 260 to the date.
                valueGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });

                // The picker's text is transparent, so only the label laid over it in the same
                // column shows the date.
                var datePicker = new CustomDatePicker
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Small, typeof(CustomDatePicker)),
                    TextColor = Color.Transparent
                };
                Grid.SetColumn(datePicker, 0);
                datePicker.Focused += ItemFocused;
                // Selecting a date goes to the same handler name as losing focus.
                datePicker.DateSelected += ItemUnfocused;
                valueGrid.Children.Add(datePicker);

                var dateLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    BackgroundColor = Color.Transparent,
                    FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    TextColor = (Color)Resources["Accent"]
                };
                // The binding keeps its default mode, so it follows DateDisplay changes, unlike
                // the OneTime caption and suffix.
                dateLabel.SetBinding(Label.TextProperty, "DateDisplay");
                // The label is added after the picker in column 0, so it is drawn on top of it.
                Grid.SetColumn(dateLabel, 0);
                valueGrid.Children.Add(dateLabel);

                var clearButton = new IconButton();
                Grid.SetColumn(clearButton, 1);
                clearButton.Clicked += OnClearValue;
                // With IconButton, Text is an icon key rather than visible words.
                clearButton.Text = "ep-cross";
                clearButton.Style = (Style)Resources["IconizeButtonStyle"];
                valueGrid.Children.Add(clearButton);

                itemStack.Children.Add(valueGrid);

                // Suffix, hidden when empty
                var suffixLabel = new Label
                {
                    FontAttributes = FontAttributes.Italic,
                    FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    LineBreakMode = LineBreakMode.WordWrap
                };
                suffixLabel.SetBinding(Label.TextProperty, "Suffix", BindingMode.OneTime);

                // The trigger fires only while the suffix text equals the empty string, and then
                // hides the label.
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

                return new ViewCell { View = itemGrid };
            });
        }

        #endregion
    }
}

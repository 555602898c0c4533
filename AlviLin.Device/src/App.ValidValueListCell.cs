/*
 * Builds the list row used for an item that takes one of a fixed set of valid values. The row
 * shows a caption, a picker over the item's list of valid values, and an optional suffix, all
 * bound to the item set as the cell's binding context. The picker's own text is made transparent,
 * and a label layered in the same grid cell shows the item's SelectedValue instead, with an arrow
 * glyph marking it as a drop-down. Selection writes back to the item, and focus and selection
 * changes go to the App's ItemFocused and OnSelectedChanged handlers.
 */
using Prism.Unity;
using Xamarin.Forms;

namespace AlviLin.Device
{
    public partial class App : PrismApplication
    {
        /// <summary>
        /// Builds the list cell that shows a caption, a picker of valid values over its
        /// current value placeholder, and an optional suffix.
        /// </summary>
        private ViewCell CreateValidValueListCell()
        {
            // Styles are looked up by key, so these resource keys must already be in the
            // application's resource dictionary when this method runs, or the lookup fails.
            var itemGrid = new Grid
            {
                Style = (Style)Resources["GridItemRenderer"]
            };

            var itemLayout = new StackLayout
            {
                Style = (Style)Resources["ItemRenderer"]
            };
            // Binding IsVisible on the inner layout lets the item hide its whole row.
            itemLayout.SetBinding(VisualElement.IsVisibleProperty, "IsVisible");

            var captionLabel = new Label
            {
                FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                LineBreakMode = LineBreakMode.WordWrap
            };
            // A OneTime binding reads Label once when the context is set, so later changes to the
            // caption are not shown.
            captionLabel.SetBinding(Label.TextProperty, "Label", BindingMode.OneTime);
            itemLayout.Children.Add(captionLabel);

            var valueGrid = new Grid
            {
                BackgroundColor = (Color)Resources["LightBackgroundColor"]
            };
            // Children are added with no row or column, so the arrow, picker and value label all
            // share one cell and overlap, with later children drawn above earlier ones.
            valueGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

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
            valueGrid.Children.Add(arrowLabel);

            var valuePicker = new Picker();
            // A TwoWay binding writes the chosen entry from ValidValueListItems back into the
            // item's SelectedItem.
            valuePicker.SetBinding(Picker.SelectedItemProperty, "SelectedItem", BindingMode.TwoWay);
            valuePicker.SetBinding(Picker.ItemsSourceProperty, "ValidValueListItems");
            valuePicker.Focused += ItemFocused;
            valuePicker.SelectedIndexChanged += OnSelectedChanged;
            valuePicker.BackgroundColor = Color.Transparent;
            valuePicker.ItemDisplayBinding = new Binding("ItemValue");
            // Transparent text hides the picker's own rendering of the choice while the picker
            // still fills the cell.
            valuePicker.TextColor = Color.Transparent;
            valuePicker.VerticalOptions = LayoutOptions.CenterAndExpand;
            valueGrid.Children.Add(valuePicker);

            var selectedValueLabel = new Label
            {
                Style = (Style)Resources["ValuePlaceHolder"]
            };
            selectedValueLabel.SetBinding(Label.TextProperty, "SelectedValue");
            valueGrid.Children.Add(selectedValueLabel);

            itemLayout.Children.Add(valueGrid);

            var suffixLabel = new Label
            {
                FontAttributes = FontAttributes.Italic,
                FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                LineBreakMode = LineBreakMode.WordWrap
            };
            suffixLabel.SetBinding(Label.TextProperty, "Suffix", BindingMode.OneTime);

            // Hides the suffix label whenever its text equals the empty string.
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

            itemLayout.Children.Add(suffixLabel);

            itemGrid.Children.Add(itemLayout);

            // Each call builds a new, unshared element tree.
            return new ViewCell
            {
                View = itemGrid
            };
        }
    }
}

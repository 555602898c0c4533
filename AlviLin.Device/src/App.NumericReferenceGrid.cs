/*
 * Registers under the "GRID" resource key a cell template for one numeric list item: a title
 * label, a numeric entry bound two-way to the item's value, and an italic suffix label. The
 * template's styles and colours are read from the application's resources each time a cell is
 * built, and the entry's focus events go to the app's ItemFocused and ItemUnfocused handlers.
 */
using Xamarin.Forms;

namespace AlviLin.Device
{
    public partial class App
    {
        private void LoadResources()
        {
            // The factory runs once for each cell the list creates, so every cell gets its own
            // controls, and a missing resource key fails only at that point.
            Resources["GRID"] = new DataTemplate(() =>
            {
                var grid = new Grid { Style = (Style)Resources["GridItemRenderer"] };
                var item = new Xamarin.Forms.ViewCell();

                // Header
                var headerGrid = new StackLayout { Style = (Style)Resources["ItemRenderer"] };
                grid.Children.Add(headerGrid);
                // Hiding the stack through the item's IsVisible hides all three controls together.
                headerGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisible"));

                // Group Label
                Label titleLabel = new Label();
                // A one-time binding keeps the title from following later changes to Label.
                titleLabel.SetBinding(Label.TextProperty, new Binding("Label", BindingMode.OneTime));
                headerGrid.Children.Add(titleLabel);
                titleLabel.FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                titleLabel.LineBreakMode = LineBreakMode.WordWrap;

                var entryData = new Entry();
                // Two-way binding writes the typed text back through ItemValue into Value.
                entryData.SetBinding(Entry.TextProperty, new Binding("ItemValue.Value", BindingMode.TwoWay));
                entryData.Keyboard = (Keyboard)new KeyboardTypeConverter().ConvertFromInvariantString("Numeric");
                entryData.MaxLength = 50;
                entryData.Placeholder = "Numeric";
                entryData.TextColor = (Color)Resources["Accent"];
                entryData.BackgroundColor = (Color)Resources["LightBackgroundColor"];
                entryData.FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Small, typeof(Entry));
                headerGrid.Children.Add(entryData);
                entryData.Focused += ItemFocused;
                entryData.Unfocused += ItemUnfocused;

                Label label = new Label();
                label.SetBinding(Label.TextProperty, new Binding("Suffix", BindingMode.OneTime));
                label.FontAttributes = (FontAttributes)new FontAttributesConverter().ConvertFromInvariantString("Italic");
                label.FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Micro, typeof(Label));
                label.LineBreakMode = LineBreakMode.WordWrap;
                headerGrid.Children.Add(label);

                // When the suffix text is the empty string, the trigger hides the label so that it
                // takes no space.
                var trigger = new Trigger(typeof(Label));
                trigger.Property = Label.TextProperty;
                trigger.Value = "";
                var setter = new Setter();
                setter.Property = VisualElement.IsVisibleProperty;
                setter.Value = new VisualElement.VisibilityConverter().ConvertFromInvariantString("false");
                trigger.Setters.Add(setter);
                label.Triggers.Add(trigger);

                item.View = grid;
                return item;
            });
        }
    }
}

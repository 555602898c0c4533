/*
 * Builds the list cell for one numeric field: a styled grid holding a stack with a caption, a
 * numeric entry and an italic suffix, each bound to the item the cell is given. The entry writes
 * typed text back to the item and passes its focus changes to root's handlers.
 */
using Prism.Unity;
using Xamarin.Forms;

namespace AlviLin.Device
{
    public partial class App : PrismApplication
    {
        private sealed partial class NumericEntryTemplate
        {
            internal object LoadDataTemplate()
            {
                // Style keys are looked up in the running app's resources, and a missing key makes
                // the indexer throw while the template is built.
                var grid = new Grid() { Style = (Style)Current.Resources["GridItemRenderer"] };
                var cell = new ViewCell() { View = grid };
                var stack = new StackLayout() { Style = (Style)Current.Resources["ItemRenderer"] };

                // Lets the bound item hide the whole row through its IsVisible value.
                stack.SetBinding(StackLayout.IsVisibleProperty, "IsVisible");

                var label = new Label { FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Medium"), LineBreakMode = LineBreakMode.WordWrap };

                // OneTime means later changes to the item's Label are not shown.
                label.SetBinding(Label.TextProperty, new Binding("Label", BindingMode.OneTime));

                stack.Children.Add(label);

                Entry entry = new Entry { Placeholder = "Numeric", PlaceholderColor = Color.LightGray, Keyboard = (Keyboard)new KeyboardTypeConverter().ConvertFromInvariantString("Numeric"), MaxLength = 50 };

                // TwoWay writes each edit back through the nested ItemValue.Value path; the
                // numeric keyboard only guides input, so the text is not checked here.
                entry.SetBinding(Entry.TextProperty, new Binding("ItemValue.Value", BindingMode.TwoWay));

                entry.TextColor = (Color)Current.Resources["Accent"];
                entry.Focused += root.ItemFocused;
                entry.Unfocused += root.ItemUnfocused;

                entry.BackgroundColor = (Color)Current.Resources["LightBackgroundColor"];
                entry.FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Small");

                stack.Children.Add(entry);

                var label2 = new Label { FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("Micro"), FontAttributes = (FontAttributes)new FontAttributesConverter().ConvertFromInvariantString("Italic"), LineBreakMode = LineBreakMode.WordWrap };

                label2.SetBinding(Label.TextProperty, new Binding("Suffix", BindingMode.OneTime));

                // Hides the suffix label when its bound text is exactly the empty string, so items
                // without a suffix take no extra space.
                label2.Triggers.Add(new Trigger(typeof(Label))
                {
                    Property = Label.TextProperty,
                    Value = "",
                    Setters = { new Setter { Property = StackLayout.IsVisibleProperty, Value = false }}
                });

                stack.Children.Add(label2);

                grid.Children.Add(stack);

                // The ViewCell that wraps the grid is returned, not the grid itself.
                return cell;
            }
        }

        private sealed partial class ItemTemplateContext
        {
            internal object[] parentValues;
            internal App root;

            public ItemTemplateContext()
            {
            }
        }
    }
}

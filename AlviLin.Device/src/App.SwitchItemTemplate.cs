/*
 * Builds, in code, a list cell for a boolean item. The cell is a grid wrapping a stack that holds
 * a caption, a switch and an italic suffix, all styled from resources on root. The switch binds to
 * ItemValue.Value through the BooleanConverter resource and passes its focus and toggle events to
 * root's handlers.
 */
using Prism.Unity;
using Xamarin.Forms;

namespace AlviLin.Device
{
    public partial class App : PrismApplication
    {
        private sealed partial class SwitchItemTemplate
        {
            internal object LoadDataTemplate()
            {
                // root must be set before this runs, because every style, converter and event
                // handler below is read from it.
                var grid = new Grid
                {
                    Style = (Style)root.Resources["GridItemRenderer"]
                };

                var stack = new StackLayout
                {
                    Style = (Style)root.Resources["ItemRenderer"]
                };
                // Only the stack is bound to the item's IsVisible, so a hidden item leaves the
                // styled grid in place with no visible content.
                stack.SetBinding(VisualElement.IsVisibleProperty, "IsVisible");

                var caption = new Label
                {
                    FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    LineBreakMode = LineBreakMode.WordWrap
                };
                // The caption uses a OneTime binding, so it reads Label once when the cell binds
                // and ignores later changes.
                caption.SetBinding(Label.TextProperty, new Binding("Label", BindingMode.OneTime));
                stack.Children.Add(caption);

                var toggle = new Switch();
                // IsToggled binds two-way by default, so flipping the switch writes back to
                // ItemValue.Value through the converter.
                toggle.SetBinding(Switch.IsToggledProperty,
                    new Binding("ItemValue.Value", converter: (IValueConverter)root.Resources["BooleanConverter"]));
                toggle.Focused += root.ItemFocused;
                toggle.Toggled += root.SwitchToggled;
                toggle.Style = (Style)root.Resources["TaskItemSwitch"];
                toggle.HorizontalOptions = LayoutOptions.StartAndExpand;
                stack.Children.Add(toggle);

                var suffix = new Label
                {
                    FontAttributes = FontAttributes.Italic,
                    FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    LineBreakMode = LineBreakMode.WordWrap
                };
                suffix.SetBinding(Label.TextProperty, new Binding("Suffix", BindingMode.OneTime));

                // The trigger fires only when the text equals "". A null Suffix does not match, so
                // the label stays visible but empty.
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
                suffix.Triggers.Add(emptySuffixTrigger);
                stack.Children.Add(suffix);

                grid.Children.Add(stack);

                // The object return type fits the Func<object> that a DataTemplate constructor
                // accepts.
                return new ViewCell
                {
                    View = grid
                };
            }
        }

        private sealed partial class ItemTemplate
        {
            internal object[] parentValues;
            internal App root;

            public ItemTemplate()
            {
            }
        }
    }
}

/*
 * Builds a list cell for choosing one value from a list: the item's caption, a picker laid over a
 * drop-down arrow and a value label, and an optional italic suffix. Every binding path resolves
 * against the binding context given to the cell, and focus and selection changes on the picker go
 * to the App's ItemFocused and OnSelectedChanged handlers.
 */
using Prism.Unity;
using Xamarin.Forms;
using Xamarin.Essentials;
using AlviLin.Device.Foundation.Controls;
using Prism;
using Prism.Ioc;
using AlviLin.Device.ViewModels;
using AlviLin.Device.Views;
using AlviLin.Device.Services;

namespace AlviLin.Device
{
    public partial class App : PrismApplication
    {
        /// <summary>
        /// Returns a new ViewCell on each call, so each row gets its own controls and its own event
        /// subscriptions; the return type fits a Func&lt;object&gt; used to create a DataTemplate.
        /// </summary>
        private object LoadDataTemplate()
        {
            var itemLabel = new Label()
            {
                FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                LineBreakMode = LineBreakMode.WordWrap
            };
            // OneTime reads the caption once from the binding context, so later changes to Label
            // do not update the row.
            itemLabel.SetBinding(Label.TextProperty, "Label", BindingMode.OneTime);

            var arrowLabel = new Label()
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(5, 5, 10, 5),
                Text = "▾",
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Large, typeof(Label))
            };

            // Transparent text hides the picker's own rendering of the choice, so the visible text
            // comes from selectedValueLabel.
            var picker = new Picker()
            {
                TextColor = Color.Transparent,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                ItemDisplayBinding = new Binding("ItemValue")
            };
            // SelectedItem keeps the property's default mode, which for Picker is two-way, so a
            // choice writes back to the bound item.
            picker.SetBinding(Picker.SelectedItemProperty, "SelectedItem");
            picker.SetBinding(Picker.ItemsSourceProperty, "ValidValueListItems");
            picker.Focused += ItemFocused;
            picker.SelectedIndexChanged += OnSelectedChanged;

            var selectedValueLabel = new Label()
            {
                Style = (Style)Resources["ValuePlaceHolder"]
            };
            selectedValueLabel.SetBinding(Label.TextProperty, "SelectedValue");

            // With no columns and no row or column set on the children, all three share one cell
            // and overlap: later children are drawn above earlier ones.
            var pickerGrid = new Grid()
            {
                BackgroundColor = (Color)Resources["LightBackgroundColor"],
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto } },
                Children = { arrowLabel, picker, selectedValueLabel }
            };

            var suffixLabel = new Label()
            {
                FontAttributes = FontAttributes.Italic,
                FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                LineBreakMode = LineBreakMode.WordWrap,
                Triggers = {
                    new Trigger(typeof(Label)) {
                        // While the bound suffix text equals the trigger value, the label is
                        // hidden; it shows again once the text differs.
                        Property    = Label.TextProperty,
                        Value       = "",
                        Setters     = {
                            new Setter      {
                                Property = VisualElement.IsVisibleProperty,
                                Value    = false
                            }
                        }
                    }
                }
            };
            suffixLabel.SetBinding(Label.TextProperty, "Suffix", BindingMode.OneTime);

            var itemLayout = new StackLayout()
            {
                Style = (Style)Resources["ItemRenderer"],
                Children = { itemLabel, pickerGrid, suffixLabel }
            };
            // Binding IsVisible on the inner layout lets each item hide its own content.
            itemLayout.SetBinding(VisualElement.IsVisibleProperty, "IsVisible");

            var itemGrid = new Grid()
            {
                Style = (Style)Resources["GridItemRenderer"],
                Children = { itemLayout }
            };

            return new ViewCell
            {
                View = itemGrid
            };
        }
    }
}

/*
 * Builds the list-item template for choosing a job's assignee, where each cell shows a caption, a
 * drop-down for picking a user and an optional italic note. The drop-down is three views stacked
 * in one grid cell: an arrow glyph, a Picker whose own text is transparent, and a label showing
 * the bound SelectedValue. Focus and selection events go to the App's ItemFocused, ItemUnfocused
 * and OnSelectedChanged handlers.
 */
using Xamarin.Forms;

namespace AlviLin.Device
{
    public partial class App : Prism.Unity.PrismApplication
    {
        private DataTemplate GridItemRenderer()
        {
            // The factory runs once per created cell, so each cell gets its own controls and event
            // subscriptions.
            return new DataTemplate(() =>
            {
                // The Resources indexer throws KeyNotFoundException when a key is absent, so all
                // four style and colour keys used here must be registered before any cell is
                // built.
                StackLayout layout = new StackLayout { Style = (Style)Current.Resources["ItemRenderer"] };
                layout.SetBinding(StackLayout.IsVisibleProperty, new Binding("IsVisible"));

                Label labelControl = new Label
                {
                    FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    LineBreakMode = LineBreakMode.WordWrap
                };
                // OneTime binding reads Label once, so later changes to it do not refresh the
                // caption.
                labelControl.SetBinding(Label.TextProperty, new Binding { Mode = BindingMode.OneTime, Path = "Label" });

                layout.Children.Add(labelControl);

                Grid grid = new Grid();
                // No children get row or column settings, so all three sit in cell (0,0) and
                // overlap, with later children drawn above earlier ones.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) });
                grid.BackgroundColor = (Color)Current.Resources["LightBackgroundColor"];

                Label comboArrow = new Label
                {
                    Text = "▾",
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    Margin = new Thickness(5, 5, 10, 5),
                    BackgroundColor = Color.Transparent,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };

                grid.Children.Add(comboArrow);

                Picker picker = new Picker();
                // TwoWay pushes the user picked here back into SelectedUser.
                picker.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedUser", BindingMode.TwoWay));
                picker.SetBinding(Picker.ItemsSourceProperty, new Binding("UserLookup"));

                picker.Focused += ItemFocused;
                picker.Unfocused += ItemUnfocused;

                Binding codeBinding = new Binding { Path = "FullName" };
                picker.ItemDisplayBinding = codeBinding;
                // Hiding the Picker's text leaves valueLabel as the only visible value.
                picker.TextColor = Color.Transparent;
                picker.SelectedIndexChanged += OnSelectedChanged;
                picker.BackgroundColor = Color.Transparent;
                picker.VerticalOptions = LayoutOptions.CenterAndExpand;

                grid.Children.Add(picker);

                Label valueLabel = new Label();
                valueLabel.SetBinding(Label.TextProperty, new Binding { Path = "SelectedValue" });
                valueLabel.Style = (Style)Current.Resources["ValuePlaceHolder"];

                grid.Children.Add(valueLabel);

                layout.Children.Add(grid);

                Label suffixLabel = new Label
                {
                    FontAttributes = FontAttributes.Italic,
                    FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    LineBreakMode = LineBreakMode.WordWrap
                };
                suffixLabel.SetBinding(Label.TextProperty, new Binding("Suffix", BindingMode.OneTime));

                // When the bound suffix is an empty string, the label is hidden so it takes no
                // space.
                Trigger emptySuffixTrigger = new Trigger(typeof(Label)) { Property = Label.TextProperty, Value = "" };
                emptySuffixTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
                suffixLabel.Triggers.Add(emptySuffixTrigger);

                layout.Children.Add(suffixLabel);

                return new ViewCell { View = new Grid { Style = (Style)Current.Resources["GridItemRenderer"], Children = { layout } } };
            });
        }
    }
}

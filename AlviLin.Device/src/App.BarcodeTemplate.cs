/*
 * Builds the visual cell for a barcode field: a caption, a text entry with a scanner button beside
 * it, and an optional suffix note, stacked inside a styled grid. Every piece reads its data from
 * the cell's binding context through the property paths IsVisible, Label, ItemValue.Value and
 * Suffix. Focus, unfocus and button clicks are routed to App handlers, so each cell built here
 * shares those handlers with the rest of the App partial class.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Iconize;
using Prism.Unity;

namespace AlviLin.Device
{
    public partial class App : PrismApplication
    {

        internal object CreateBarcodeTemplate
        (
        )

        {
            
            // Styles are looked up by key in the application resources at build time, so each key
            // must exist and hold a Style, or the lookup or cast fails before any cell appears.
            Grid root = new Grid {Style = (Style)Application.Current.Resources["GridItemRenderer"]};
            StackLayout itemContainer = new StackLayout {Style = (Style)Application.Current.Resources["ItemRenderer"]};

            // Hiding the inner stack rather than the root grid leaves the root in place but empty
            // when IsVisible is false.
            itemContainer.SetBinding
            (
                StackLayout.IsVisibleProperty, 
                new Binding 
                { 
                    Path="IsVisible"
                }
            );

            Label caption = new Label 
                                { 
                                    FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Medium, typeof(Label)), 
                                    LineBreakMode = LineBreakMode.WordWrap
                                };
            // OneTime reads the caption once when the binding context is set, so later changes to
            // Label on the same item do not update the text.
            caption.SetBinding
            (
                Label.TextProperty,
                new Binding
                {
                    Mode = BindingMode.OneTime, 
                    Path = "Label"
                }
            );
            itemContainer.Children.Add(caption);

            Grid inputField = new Grid() {HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = (Color)Application.Current.Resources["LightBackgroundColor"]};

            // One Auto row sizes to its tallest child; the star column takes what the fixed
            // 40-unit column leaves, so a 360-wide field gives the entry 320 units.
            inputField.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") });
            inputField.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
            inputField.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("40") });

            Entry entry = new Entry();
            // Entry.Text binds two-way by default, so typed text is written back to
            // ItemValue.Value on the bound item.
            entry.SetBinding
            ( 
                Entry.TextProperty, 
                new Binding
                {
                    Path = "ItemValue.Value"
                }
            );

            entry.SetValue(Grid.ColumnProperty, 0);
            entry.SetValue(Entry.KeyboardProperty, new KeyboardTypeConverter().ConvertFromInvariantString("Plain"));
            // These handlers are attached per created entry; every cell made here calls the same
            // ItemFocused and ItemUnfocused methods.
            entry.Focused += ItemFocused;
            entry.Unfocused += ItemUnfocused;
            entry.TextColor = (Color)Application.Current.Resources["Accent"];
            entry.BackgroundColor = (Color)Application.Current.Resources["LightBackgroundColor"];
            entry.FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Small, typeof(Entry));
            entry.MaxLength = 100;
            inputField.Children.Add(entry);

            IconButton barcodeButton = new IconButton();

            // Column 1 is the fixed 40-unit column, keeping the scanner button at a constant width
            // beside the stretching entry.
            barcodeButton.SetValue(Grid.ColumnProperty, 1);
            barcodeButton.Clicked += OnShowBarcodeScanner;
            barcodeButton.Text = "ep-text";
            barcodeButton.Style = (Style)Application.Current.Resources["IconizeButtonStyle"];
            inputField.Children.Add(barcodeButton);

            itemContainer.Children.Add(inputField);

            Label suffix = new Label
                                {
                                    FontAttributes = FontAttributes.Italic,
                                    FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Micro, typeof(Label)), 
                                    LineBreakMode = LineBreakMode.WordWrap,
                                    Triggers =
                                    {
                                        new Trigger
                                        (
                                            typeof(Label)
                                        )
                                        {
                                            // The trigger sets IsVisible to false while the text
                                            // equals the empty string, so an item whose Suffix is
                                            // empty takes no visible line.
                                            Property = Label.TextProperty,
                                            Value = "",
                                            Setters =
                                            {
                                                new Setter {Property = VisualElement.IsVisibleProperty, Value = false}
                                            }
                                        }
                                    }
                                };
            suffix.SetBinding
            (
                Label.TextProperty,
                new Binding
                {
                    Mode = BindingMode.OneTime, 
                    Path = "Suffix"
                }
            );
            itemContainer.Children.Add(suffix);


            root.Children.Add(itemContainer);



            // The grid is wrapped in a ViewCell so it can serve as a list row; the declared return
            // type is object, so callers must cast it.
            return new ViewCell() {View = root};

        }

    }
}

using Prism.Unity;
using Xamarin.Forms;

namespace AlviLin.Device
{
    public partial class App : PrismApplication
    {
        /// <summary>
        /// Builds the data template for an editable item with a caption, a value editor, a list of valid values and a suffix
        /// </summary>
        public DataTemplate CreateComboBoxTemplate()
        {
            // The factory runs once per cell the list creates, so each cell gets its own controls
            // and its own event handlers; nothing here is shared between rows.
            return new DataTemplate(() =>
            {
                var root = new ViewCell();

                //create the grid that hosts the item renderer
                var rootGrid = new Grid()
                {
                    Style = (Style)App.Current.Resources["GridItemRenderer"]
                };

                var stackLayout = new StackLayout()
                {
                    Style= (Style)App.Current.Resources["ItemRenderer"]
                };
                var binding = new Binding("IsVisible");
                //add the visibility binding to the item renderer
                stackLayout.SetBinding(Xamarin.Forms.StackLayout.IsVisibleProperty, binding);

                //add the caption label
                var labelCaption = new Label()
                {
                    FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    LineBreakMode = LineBreakMode.WordWrap
                };
                labelCaption.SetBinding(Label.TextProperty, new Binding("Label", BindingMode.OneTime));
                stackLayout.Children.Add(labelCaption);

                //create the main grid
                var grid = new Grid() { BackgroundColor = (Color)App.Current.Resources["LightBackgroundColor"] };
                grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                // The second column is fixed at 50 units to hold the dropdown arrow and picker,
                // and the editor takes the remaining width.
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(50) });

                //add the editor control
                var bindingItemValue = new Binding("ItemValue.Value", BindingMode.TwoWay);
                var editor = new Editor()
                {
                    Keyboard = Keyboard.Plain,
                    FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Small, typeof(Editor)),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = (Color)App.Current.Resources["LightBackgroundColor"],
                    TextColor = (Color)App.Current.Resources["Accent"],
                    AutoSize = EditorAutoSizeOption.TextChanges,
                };
                editor.Focused += this.ItemFocused;
                editor.Unfocused += this.ItemUnfocused;
                editor.SetBinding(Editor.TextProperty, bindingItemValue);
                grid.Children.Add(editor);
                Grid.SetColumn(editor, 0);

                //add the dropdown image
                var labelDropdown = new Label()
                {
                    Text = "▾",
                    HorizontalTextAlignment = TextAlignment.Center,
                    Margin = 5,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    BackgroundColor = Color.Transparent
                };
                Grid.SetColumn(labelDropdown, 1);
                grid.Children.Add(labelDropdown);

                //add the picker as well. this will be triggered from the dropdown image and will be tapped
                var pickerBindingSelectedItem = new Binding("SelectedItem", BindingMode.TwoWay);
                var pickerBindingItemsSource = new Binding("ValidValueListItems");
                // ItemDisplayBinding is resolved against each entry of ValidValueListItems, so
                // every valid value must expose an ItemValue property to get a caption in the
                // list.
                var pickerBindingItemDisplayTextBinding = new Binding("ItemValue");
                
                // The picker shares column 1 with the dropdown label and has a transparent
                // background and text, so only the arrow shows while a tap in that column opens
                // the picker.
                var picker = new Picker()
                {
                    BackgroundColor = Color.Transparent,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    TextColor = Color.Transparent,
                    ItemDisplayBinding = pickerBindingItemDisplayTextBinding,
                    Margin = 5,
                };
                // Only Focused is wired for the picker; selection is reported through
                // SelectedIndexChanged instead of Unfocused.
                picker.Focused+= this.ItemFocused;
                picker.SelectedIndexChanged += OnSelectedChanged;
                // ItemsSource is bound before SelectedItem, so the bound selection is matched
                // against the list of values and not reset when the list arrives.
                picker.SetBinding(Picker.ItemsSourceProperty, pickerBindingItemsSource);
                picker.SetBinding(Picker.SelectedItemProperty, pickerBindingSelectedItem);

                grid.Children.Add(picker);
                Grid.SetColumn(picker, 1);

                stackLayout.Children.Add(grid);

                //add the suffix label
                var labelBinding = new Binding("Suffix", BindingMode.OneTime);
                var suffix = new Label()
                {
                    FontAttributes = FontAttributes.Italic,
                    FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                };
                suffix.SetBinding(Label.TextProperty, labelBinding);
                suffix.LineBreakMode = LineBreakMode.WordWrap;
                // The suffix hides only when its text equals the empty string; a null Suffix does
                // not fire this trigger and the label stays visible.
                suffix.Triggers.Add(new Trigger(typeof(Label)) { Property = Label.TextProperty, Value = "", Setters = { new Setter() { Property = VisualElement.IsVisibleProperty, Value = false } } });
                stackLayout.Children.Add(suffix);

                //add the element stacklayout to the cell root
                rootGrid.Children.Add(stackLayout);
                root.View = rootGrid;

				//send back the root
				return root;

            });
        }
   }

}

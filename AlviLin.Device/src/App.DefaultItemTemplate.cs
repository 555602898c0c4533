using System.Net.Http;
using System.Net.Http.Headers;
using System.Xml.Serialization;

using AlviLin.Device.Resources;
using AlviLin.DataDomain.Common;
using AlviLin.DataDomain.DeviceDb;

using AlviLin.Device.Services;

using Newtonsoft.Json;
using Prism;
using Prism.Unity;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Services;

using Plugin.Iconize;
using Prism.Logging;

using AlviLin.DataDomain.Common;
using AlviLin.Device.Services;
using AlviLin.DataDomain.DeviceDb;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Essentials;
using Xamarin.Forms;
using Telerik.XamarinForms.DataGrid;
using AlviLin.Device.Foundation.Converters;

namespace AlviLin.Device
{
    public partial class App : PrismApplication
    { 
#if LEFT_OUT // a second OnStart; App.xaml.cs holds the one built
        protected override void OnStart()
        {
            base.OnStart();
        }
#endif

        private DataTemplate CreateItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Style = (Style)Resources["GridItemRenderer"]
                };

                var itemLayout = new StackLayout
                {
                    Style = (Style)Resources["ItemRenderer"]
                };
                // Lets an item hide its whole layout through its IsVisible property.
                itemLayout.SetBinding(VisualElement.IsVisibleProperty, "IsVisible");

                var itemLabel = new Label
                {
                    FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    LineBreakMode = LineBreakMode.WordWrap
                };
                // OneTime binding: the label is read once when the cell binds and later changes to
                // Label are not shown.
                itemLabel.SetBinding(Label.TextProperty, "Label", BindingMode.OneTime);
                itemLayout.Children.Add(itemLabel);

                // Disabled, so the value can be read but not typed into; AutoSize lets the editor
                // grow as the bound text changes.
                var valueEditor = new Editor
                {
                    IsEnabled = false,
                    TextColor = (Color)Resources["Accent"],
                    AutoSize = EditorAutoSizeOption.TextChanges
                };
                // Default binding mode is used here, so the value follows later changes to
                // ItemValue.Value.
                valueEditor.SetBinding(Editor.TextProperty, "ItemValue.Value");
                // Each templated cell adds its own handlers, so ItemFocused and ItemUnfocused
                // receive the Editor of whichever item raised the event.
                valueEditor.Focused += ItemFocused;
                valueEditor.Unfocused += ItemUnfocused;
                itemLayout.Children.Add(valueEditor);

                var suffixLabel = new Label
                {
                    FontAttributes = FontAttributes.Italic,
                    FontSize = Xamarin.Forms.Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                    LineBreakMode = LineBreakMode.WordWrap
                };
                // Also OneTime, so the trigger above only sees the suffix value present at bind
                // time.
                suffixLabel.SetBinding(Label.TextProperty, "Suffix", BindingMode.OneTime);

                // Hides the suffix only when its text equals the empty string exactly; a null
                // suffix does not match this value, so that label stays visible.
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

                grid.Children.Add(itemLayout);

                return new ViewCell
                {
                    View = grid
                };
            });
        }
    }
}

// Stands in for Telerik UI for Xamarin (RadCheckBox), written from this app's callers: a check box whose
// IsChecked follows the Xamarin.Forms CheckBox it shows, and the other way round.
using Xamarin.Forms;

namespace Telerik.XamarinForms.Primitives
{
    public class RadCheckBox : ContentView
    {
        public static readonly BindableProperty IsCheckedProperty =
            BindableProperty.Create(nameof(IsChecked), typeof(bool?), typeof(RadCheckBox), (bool?)false, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((RadCheckBox)b)._box.IsChecked = ((bool?)n) == true);

        readonly CheckBox _box = new CheckBox();

        public RadCheckBox()
        {
            _box.CheckedChanged += (s, e) =>
            {
                if (IsChecked != e.Value) IsChecked = e.Value;
            };
            Content = _box;
        }

        public bool? IsChecked
        {
            get => (bool?)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }
    }
}

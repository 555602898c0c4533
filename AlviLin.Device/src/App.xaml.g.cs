namespace AlviLin.Device {
    using Xamarin.Forms;
    
    
    public partial class App : global::Prism.Unity.PrismApplication {
        
        private object LoadDataTemplate() {
            ViewCell itemRenderer = new ViewCell();
            
            Grid grid = new Grid();
            grid.Style = (Style)Resources["GridItemRenderer"];
            
            StackLayout stack = new StackLayout();
            stack.Style = (Style)Resources["ItemRenderer"];
            stack.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisible"));
            
            Label labelLabel = new Label();
            labelLabel.SetBinding(Label.TextProperty, new Binding("Label", BindingMode.OneTime));
            labelLabel.FontSize = global::Xamarin.Forms.Device.GetNamedSize(NamedSize.Small, typeof(Label));
            labelLabel.FontAttributes = FontAttributes.Bold;
            stack.Children.Add(labelLabel);
            
            Label valueLabel = new Label();
            valueLabel.SetBinding(Label.TextProperty, new Binding("ItemValue.Value") { TargetNullValue = "" });
            valueLabel.FontSize = global::Xamarin.Forms.Device.GetNamedSize(NamedSize.Small, typeof(Label));
            valueLabel.LineBreakMode = LineBreakMode.WordWrap;
            valueLabel.TextColor = (Color)Resources["Accent"];
            Trigger valueEmptyTrigger = new Trigger(typeof(Label)) { Property = Label.TextProperty, Value = "" };
            valueEmptyTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            valueLabel.Triggers.Add(valueEmptyTrigger);
            stack.Children.Add(valueLabel);
            
            Label suffixLabel = new Label();
            suffixLabel.SetBinding(Label.TextProperty, new Binding("Suffix", BindingMode.OneTime));
            suffixLabel.FontAttributes = FontAttributes.Italic;
            suffixLabel.FontSize = global::Xamarin.Forms.Device.GetNamedSize(NamedSize.Micro, typeof(Label));
            suffixLabel.LineBreakMode = LineBreakMode.WordWrap;
            Trigger suffixEmptyTrigger = new Trigger(typeof(Label)) { Property = Label.TextProperty, Value = "" };
            suffixEmptyTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            suffixLabel.Triggers.Add(suffixEmptyTrigger);
            stack.Children.Add(suffixLabel);
            
            grid.Children.Add(stack);
            itemRenderer.View = grid;
            return itemRenderer;
        }
    }
}

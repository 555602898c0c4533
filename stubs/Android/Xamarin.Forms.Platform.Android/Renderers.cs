// Stand-in for Xamarin.Forms' Android renderer bases (VisualElementRenderer, ViewRenderer, the date and time
// picker renderers) and Platform's renderer lookup: a renderer holds its Forms element and a native view of
// the phone stand-in; the host creates the registered renderer for an element with
// Platform.CreateRendererWithContext.
using System;
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.Widget;
using Xamarin.Forms.Internals;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer : IRegisterable
    {
        VisualElement Element { get; }
        AView View { get; }
        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public static class Platform
    {
        public static readonly BindableProperty RendererProperty =
            BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), null);

        public static IVisualElementRenderer GetRenderer(VisualElement bindable) => (IVisualElementRenderer)bindable.GetValue(RendererProperty);

        public static void SetRenderer(VisualElement bindable, IVisualElementRenderer value) => bindable.SetValue(RendererProperty, value);

        /// <summary>The renderer registered for the element's type (or a base type), given the element; null when none is.</summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            var type = Registrar.Registered.GetHandlerTypeForObject(element);
            // When no renderer type is registered this stub gives null, while the library falls
            // back to a default renderer.
            if (type == null || !typeof(IVisualElementRenderer).IsAssignableFrom(type))
                return null;
            var renderer = (IVisualElementRenderer)Activator.CreateInstance(type, context);
            renderer.SetElement(element);
            return renderer;
        }
    }

    public class FormsViewGroup : global::Android.Views.ViewGroup
    {
        public FormsViewGroup(Context context) : base(context) { }
    }

    public abstract class VisualElementRenderer<TElement> : FormsViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context) { }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public AView View => this;

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        /// <summary>
        /// This call gives child elements no renderers here, while the library's renderer also sets
        /// up a packager that renders the element's children.
        /// </summary>
        public void SetElement(TElement element)
        {
            var old = Element;
            if (old != null)
            {
                old.PropertyChanged -= OnElementPropertyChanged;
                old.FocusChangeRequested -= OnFocusChangeRequested;
            }
            Element = element;
            if (element != null)
            {
                element.PropertyChanged += OnElementPropertyChanged;
                element.FocusChangeRequested += OnFocusChangeRequested;
                Platform.SetRenderer(element, this);
            }
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }

        protected virtual void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs e) { }

        /// <summary>Tells the element whether it has the focus (raising its Focused/Unfocused events).</summary>
        protected void SetElementFocused(bool focused) => ((IVisualElementController)Element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, focused);

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            for (var i = 0; i < ChildCount; i++)
                GetChildAt(i).Layout(0, 0, r - l, b - t);
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context) { }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null)
                RemoveView(Control);
            Control = control;
            AddView(control);
        }
    }

    public class ViewRenderer : ViewRenderer<View, AView>
    {
        public ViewRenderer(Context context) : base(context) { }
    }

    /// <summary>Shows the date in a text field; focusing the picker opens the date dialog, whose OK sets Date.</summary>
    public class DatePickerRenderer : ViewRenderer<DatePicker, EditText>
    {
        DatePickerDialog _dialog;

        public DatePickerRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<DatePicker> e)
        {
            base.OnElementChanged(e);
            if (Control == null)
                SetNativeControl(new EditText(Context));
            UpdateText();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == DatePicker.DateProperty.PropertyName || e.PropertyName == DatePicker.FormatProperty.PropertyName)
                UpdateText();
        }

        protected override void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
        {
            base.OnFocusChangeRequested(sender, e);
            e.Result = true;
            if (e.Focus)
            {
                var date = Element.Date;
                // The dialog gets no minimum or maximum date here, while the library's renderer
                // applies the picker's MinimumDate and MaximumDate to it.
                _dialog = CreateDatePickerDialog(date.Year, date.Month - 1, date.Day);
                _dialog.DismissEvent += (s, a) => SetElementFocused(false);
                _dialog.Show();
                SetElementFocused(true);
            }
            else
            {
                _dialog?.Dismiss();
                SetElementFocused(false);
            }
        }

        protected virtual DatePickerDialog CreateDatePickerDialog(int year, int month, int day) =>
            new DatePickerDialog(Context, (o, e) => ((IElementController)Element).SetValueFromRenderer(DatePicker.DateProperty, e.Date), year, month, day);

        void UpdateText() => Control.Text = Element.Date.ToString(Element.Format);
    }

    /// <summary>Shows the time in a text field; focusing the picker opens the time dialog, whose OK sets Time.</summary>
    public class TimePickerRenderer : ViewRenderer<TimePicker, EditText>
    {
        TimePickerDialog _dialog;

        public TimePickerRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<TimePicker> e)
        {
            base.OnElementChanged(e);
            if (Control == null)
                SetNativeControl(new EditText(Context));
            UpdateText();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == TimePicker.TimeProperty.PropertyName || e.PropertyName == TimePicker.FormatProperty.PropertyName)
                UpdateText();
        }

        protected override void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
        {
            base.OnFocusChangeRequested(sender, e);
            e.Result = true;
            if (e.Focus)
            {
                var time = Element.Time;
                _dialog = CreateTimePickerDialog(time.Hours, time.Minutes);
                _dialog.DismissEvent += (s, a) => SetElementFocused(false);
                _dialog.Show();
                SetElementFocused(true);
            }
            else
            {
                _dialog?.Dismiss();
                SetElementFocused(false);
            }
        }

        /// <summary>
        /// The dialog always shows a 24-hour clock in this stub, while the library chooses a
        /// 24-hour or 12-hour clock from the picker's format or the device's setting.
        /// </summary>
        protected virtual TimePickerDialog CreateTimePickerDialog(int hours, int minutes) =>
            new TimePickerDialog(Context, (o, e) => ((IElementController)Element).SetValueFromRenderer(TimePicker.TimeProperty, new TimeSpan(e.HourOfDay, e.Minute, 0)), hours, minutes, true);

        void UpdateText() => Control.Text = DateTime.Today.Add(Element.Time).ToString(Element.Format);
    }
}

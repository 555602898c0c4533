// Stand-in for Mono.Android's dialogs: Dialog, AlertDialog with its buttons, DatePickerDialog and
// TimePickerDialog. A shown dialog is on the phone's screen (Phone.Dialogs); the host presses its buttons
// with PerformClick, which, as on Android, runs the button's handler and then dismisses the dialog.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.StandIn;

namespace Android.App
{
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        IDialogInterfaceOnDismissListener _onDismiss;
        bool _dismissed;

        public Dialog(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public string Title { get; private set; }
        public bool IsShowing { get; private set; }

        public event EventHandler DismissEvent;

        public void SetTitle(string title) => Title = title;

        public virtual void Show()
        {
            _dismissed = false;
            IsShowing = true;
            if (!Phone.Dialogs.Contains(this))
                Phone.Record(Phone.Dialogs, "dialog", this);
        }

        /// <summary>Takes the dialog off the screen without dismissing it.</summary>
        public void Hide()
        {
            IsShowing = false;
            Phone.Remove(Phone.Dialogs, this);
        }

        public void Dismiss()
        {
            IsShowing = false;
            Phone.Remove(Phone.Dialogs, this);
            if (_dismissed)
                return;
            _dismissed = true;
            _onDismiss?.OnDismiss(this);
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// This stub has no cancel listener or cancel event, so Cancel only dismisses; on Android,
        /// cancelling also notifies the cancel listener.
        /// </summary>
        public void Cancel() => Dismiss();

        public void SetOnDismissListener(IDialogInterfaceOnDismissListener listener) => _onDismiss = listener;
    }

    public class AlertDialog : Dialog
    {
        readonly Dictionary<int, (string Text, EventHandler<DialogClickEventArgs> Handler)> _buttons =
            new Dictionary<int, (string, EventHandler<DialogClickEventArgs>)>();

        public AlertDialog(Context context) : base(context) { }

        public string Message { get; private set; }

        public void SetMessage(string message) => Message = message;

        /// <summary>Sets (or replaces) the button at whichButton (a DialogButtonType value).</summary>
        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler) =>
            _buttons[whichButton] = (text, handler);

        /// <summary>The buttons shown, by DialogButtonType value.</summary>
        public IReadOnlyDictionary<int, string> Buttons => _buttons.ToDictionary(b => b.Key, b => b.Value.Text);

        /// <summary>The user presses the button at which.</summary>
        public void PerformClick(int which)
        {
            if (!_buttons.TryGetValue(which, out var button))
                throw new ArgumentException("The dialog has no button " + which);
            button.Handler?.Invoke(this, new DialogClickEventArgs(which));
            Dismiss();
        }

        public override string ToString() =>
            $"{GetType().Name} \"{Title ?? Message}\" [{string.Join(", ", _buttons.OrderBy(b => b.Key).Select(b => b.Value.Text))}]";
    }

    public class DatePickerDialog : AlertDialog
    {
        readonly EventHandler<DateSetEventArgs> _callBack;

        public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            _callBack = callBack;
            DatePicker = new Android.Widget.DatePicker(context);
            DatePicker.UpdateDate(year, monthOfYear, dayOfMonth);
            SetButton((int)DialogButtonType.Positive, "OK", (s, e) =>
                _callBack?.Invoke(this, new DateSetEventArgs(DatePicker.Year, DatePicker.Month, DatePicker.DayOfMonth)));
            SetButton((int)DialogButtonType.Negative, "Cancel", null);
        }

        public Android.Widget.DatePicker DatePicker { get; }

        public void UpdateDate(int year, int monthOfYear, int dayOfMonth) => DatePicker.UpdateDate(year, monthOfYear, dayOfMonth);

        public override string ToString() => base.ToString() + " " + DatePicker.DateTime.ToString("yyyy-MM-dd");

        public class DateSetEventArgs : EventArgs
        {
            public DateSetEventArgs(int year, int monthOfYear, int dayOfMonth)
            {
                Year = year;
                MonthOfYear = monthOfYear;
                DayOfMonth = dayOfMonth;
            }

            public int Year { get; }
            public int MonthOfYear { get; }
            public int DayOfMonth { get; }
            public DateTime Date => new DateTime(Year, MonthOfYear + 1, DayOfMonth);
        }
    }

    public class TimePickerDialog : AlertDialog
    {
        readonly EventHandler<TimeSetEventArgs> _callBack;

        /// <summary>
        /// is24HourView is ignored here; on Android it chooses between a 24-hour clock and an AM/PM
        /// clock.
        /// </summary>
        public TimePickerDialog(Context context, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView) : base(context)
        {
            _callBack = callBack;
            UpdateTime(hourOfDay, minute);
            SetButton((int)DialogButtonType.Positive, "OK", (s, e) => _callBack?.Invoke(this, new TimeSetEventArgs(Hour, Minute)));
            SetButton((int)DialogButtonType.Negative, "Cancel", null);
        }

        /// <summary>The time the dialog's clock shows.</summary>
        public int Hour { get; private set; }
        public int Minute { get; private set; }

        public void UpdateTime(int hourOfDay, int minuteOfHour)
        {
            Hour = hourOfDay;
            Minute = minuteOfHour;
        }

        public override string ToString() => base.ToString() + $" {Hour:00}:{Minute:00}";

        public class TimeSetEventArgs : EventArgs
        {
            public TimeSetEventArgs(int hourOfDay, int minute)
            {
                HourOfDay = hourOfDay;
                Minute = minute;
            }

            public int HourOfDay { get; }
            public int Minute { get; }
        }
    }
}

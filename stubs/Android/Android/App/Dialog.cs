// Stand-in for the Android host: dialogs. A shown dialog is on the device's screen
// (Device.Dialogs) until dismissed; the device answers it through its buttons (GetButton(which)
// .PerformClick()), its items (ClickItem) or Back (Cancel, when cancelable).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        private Window _window;
        private bool _created;

        public Dialog(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public Window Window => _window ?? (_window = new Window(Context));

        public bool IsShowing { get; private set; }

        public string Title { get; private set; }

        public bool Cancelable { get; private set; } = true;

        public bool CanceledOnTouchOutside { get; private set; } = true;

        internal event Action<Dialog> Dismissed;

        internal event Action<Dialog> Canceled;

        public void SetTitle(string title)
        {
            Title = title;
        }

        public void SetCancelable(bool flag)
        {
            Cancelable = flag;
        }

        public void SetCanceledOnTouchOutside(bool cancel)
        {
            CanceledOnTouchOutside = cancel;
        }

        public void SetContentView(View view)
        {
            Window.DecorView.RemoveAllViews();
            Window.DecorView.AddView(view);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)Window.DecorView.FindViewById(id);
        }

        public void Show()
        {
            if (IsShowing)
                return;
            if (!_created)
            {
                _created = true;
                OnCreate(null);
            }
            IsShowing = true;
            Window.DecorView.IsAttached = true;
            Device.AddDialog(this);
            OnStart();
        }

        public void Dismiss()
        {
            if (!IsShowing)
                return;
            IsShowing = false;
            Window.DecorView.IsAttached = false;
            Device.RemoveDialog(this);
            Dismissed?.Invoke(this);
        }

        public void Cancel()
        {
            if (!IsShowing)
                return;
            Canceled?.Invoke(this);
            Dismiss();
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }
    }

    public class AlertDialog : Dialog
    {
        private readonly SortedDictionary<int, Button> _buttons = new SortedDictionary<int, Button>();
        private EventHandler<DialogClickEventArgs> _itemsHandler;

        protected AlertDialog(Context context) : base(context)
        {
        }

        public string Message { get; private set; }

        public string[] Items { get; private set; }

        /// <summary>
        /// The buttons the dialog has (negative, neutral, positive).
        /// </summary>
        public IEnumerable<Button> Buttons => _buttons.Values;

        public void SetMessage(string message)
        {
            Message = message;
        }

        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler)
        {
            var button = new Button(Context) { Text = text };
            button.DefaultClick = () =>
            {
                handler?.Invoke(this, new DialogClickEventArgs(whichButton));
                Dismiss();
            };
            _buttons[whichButton] = button;
        }

        public void SetButton2(string text, EventHandler<DialogClickEventArgs> handler)
        {
            SetButton((int)DialogButtonType.Negative, text, handler);
        }

        public Button GetButton(int whichButton)
        {
            return _buttons.TryGetValue(whichButton, out var button) ? button : null;
        }

        internal void SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
        {
            Items = items;
            _itemsHandler = handler;
        }

        /// <summary>
        /// The device taps item number which of the list.
        /// </summary>
        public void ClickItem(int which)
        {
            _itemsHandler?.Invoke(this, new DialogClickEventArgs(which));
            Dismiss();
        }

        public class Builder : Java.Lang.Object
        {
            private readonly Context _context;
            private readonly List<Action<AlertDialog>> _steps = new List<Action<AlertDialog>>();

            public Builder(Context context)
            {
                _context = context;
            }

            public Builder SetTitle(string title)
            {
                _steps.Add(d => d.SetTitle(title));
                return this;
            }

            public Builder SetMessage(string message)
            {
                _steps.Add(d => d.SetMessage(message));
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _steps.Add(d => d.SetButton((int)DialogButtonType.Positive, text, handler));
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _steps.Add(d => d.SetButton((int)DialogButtonType.Negative, text, handler));
                return this;
            }

            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
            {
                _steps.Add(d => d.SetItems(items, handler));
                return this;
            }

            public Builder SetCancelable(bool cancelable)
            {
                _steps.Add(d => d.SetCancelable(cancelable));
                return this;
            }

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(_context);
                foreach (var step in _steps)
                    step(dialog);
                return dialog;
            }

            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }
        }
    }

    public enum ProgressDialogStyle
    {
        Spinner = 0,
        Horizontal = 1,
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context)
        {
        }

        public ProgressDialogStyle Style { get; private set; }

        public bool Indeterminate { get; set; }

        public void SetProgressStyle(ProgressDialogStyle style)
        {
            Style = style;
        }
    }

    /// <summary>
    /// The device picks a date with UpdateDate and answers with the positive button ("OK"), which
    /// hands the date to the app.
    /// </summary>
    public class DatePickerDialog : AlertDialog
    {
        public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            UpdateDate(year, monthOfYear, dayOfMonth);
            // Only a positive button is added here, unlike Android's DatePickerDialog, which also
            // has a Cancel button; the date is handed to the callback when OK is tapped.
            SetButton((int)DialogButtonType.Positive, "OK", (sender, args) => callBack?.Invoke(this, new DateSetEventArgs(Date)));
        }

        public DateTime Date { get; private set; }

        /// <summary>
        /// Months count from zero, as Android's do.
        /// </summary>
        public void UpdateDate(int year, int month, int dayOfMonth)
        {
            Date = new DateTime(year, month + 1, dayOfMonth);
        }

        public class DateSetEventArgs : EventArgs
        {
            public DateSetEventArgs(DateTime date)
            {
                Date = date;
            }

            public DateTime Date { get; }
        }
    }
}

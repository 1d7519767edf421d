/*
 * Base layout for editing a single property value of the current item. The host context must
 * implement IHasObservationPresenter, which supplies the presenters. Identifiers are fixed at
 * construction. Either InitializeForPropertyValue stores a value directly, or InitializeForItemId
 * asks the presenter for the current item's value first; both end in the subclass's
 * InitializePropertyValue. UpdatePropertyValue does nothing until a value has been stored, and
 * otherwise hands over to the subclass's UpdatePropertyValueImpl.
 */
namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
    using System;
    using Android.Content;
    using Android.Views;
    using Android.Widget;
    using Core;
    using Core.Interfaces.Presenters;
    using Core.Interfaces.Views;
    using Core.Logging;
    using Core.Models;
    using Core.Presenters;
    using CustomViews;

    public abstract class PropertyValueViewBase : LinearLayout, IPropertyValueView
    {
        protected static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        protected PropertyValueViewBase(Context context, string contextId, string propertyId, string userId, string sheetId)
            : base(context)
        {
            PropertyId = propertyId;
            UserId = userId;
            SheetId = sheetId;
            ContextId = contextId;
        }

        public IObservationViewPagerCallback ViewPagerCallback { get; set; }

        /// <summary>
        /// Resolved from Context on every access; throws when the view is hosted outside an
        /// IHasObservationPresenter context.
        /// </summary>
        protected IObservationPresenterBase PresenterBase
        {
            get
            {
                var iHasObservationPresenter = Context as IHasObservationPresenter;
                if (iHasObservationPresenter != null)
                {
                    return iHasObservationPresenter.ObservationPresenterBase;
                }

                throw new ApplicationException("PropertyValueViewBase should be used inside an activity that implements IHasObservationPresenter");
            }
        }

        protected IObservationPresenter ObservationPresenter
        {
            get
            {
                var iHasObservationPresenter = Context as IHasObservationPresenter;
                if (iHasObservationPresenter != null)
                {
                    return iHasObservationPresenter.ObservationPresenter;
                }

                throw new ApplicationException("PropertyValueViewBase should be used inside an activity that implements IHasObservationPresenter");
            }
        }

        /// <summary>
        /// Null until InitializeForPropertyValue runs.
        /// </summary>
        protected TempPropertyValue TempPropertyValue
        {
            get
            {
                return _tempPropertyValue;
            }
        }

        public abstract View RequestsFocusInDialogView { get; }

        public void InitializeForPropertyValue(TempPropertyValue tempPropertyValue)
        {
            Log.Debug(m => m("InitializeForPropertyValue - temp property value: {0}", tempPropertyValue));
            _tempPropertyValue = tempPropertyValue;
            InitializePropertyValue();
        }

        /// <summary>
        /// When there is no current item, or the presenter has no value for PropertyId, the method
        /// returns without calling InitializePropertyValue and leaves any stored value as it was.
        /// </summary>
        public void InitializeForItemId()
        {
            Log.Debug(m => m("IntiliazeForItemId"));
            var currentItemId = PresenterBase.CurrentItemId;
            if (currentItemId == null)
            {
                Log.Debug(m => m("InitializeForItemId - current item not set"));
                return;
            }

            TempPropertyValue tempPropertyValue;
            if (PresenterBase.TryGetPropertyValue(currentItemId, PropertyId, out tempPropertyValue))
            {
                InitializeForPropertyValue(tempPropertyValue);
            }
            else
            {
                Log.Warn(m => m("InitializeForItemId - property value not found"));
            }
        }

        public void UpdatePropertyValue()
        {
            if (TempPropertyValue == null) return;

            UpdatePropertyValueImpl();
        }

        protected abstract void UpdatePropertyValueImpl();
        protected abstract void InitializePropertyValue();

        /// <summary>
        /// False both before initialization and when the stored property value holds no Value.
        /// </summary>
        protected bool HasCurrentValue
        {
            get
            {
                return TempPropertyValue != null && TempPropertyValue.PropertyValue.Value != null;
            }
        }

        /// <summary>
        /// Callers should check HasCurrentValue first; a stored Value of another type makes the
        /// cast throw InvalidCastException.
        /// </summary>
        protected TValue GetCurrentValue<TValue>()
            where TValue : Value
        {
            return (TValue)TempPropertyValue.PropertyValue.Value;
        }

        protected ObservationApiContext GetObservationApiContext()
        {
            return ObservationApiContextManager.Instance.GetContext(ContextId);
        }

        /// <summary>
        /// The scanned text goes into the focus view only when that view is an EditText; otherwise
        /// it is ignored.
        /// </summary>
        public void SetScannedValue(string scannedValue)
        {
            var editText = RequestsFocusInDialogView as EditText;
            if (editText != null)
            {
                editText.Text = scannedValue;
            }
        }

        public string UserId { get; private set; }

        public string SheetId { get; private set; }

        public string PropertyId { get; private set; }

        public string ContextId { get; private set; }

        public View MainView { get; protected set; }

        private TempPropertyValue _tempPropertyValue;
    }
}

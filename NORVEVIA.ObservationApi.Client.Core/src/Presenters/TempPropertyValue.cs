/*
 * Tracks edits to one PropertyValue. It clones the Value when the property value is set and
 * compares that clone with the live Value to classify the change. Edits are written straight onto
 * the wrapped object, and SetPropertyValue takes a new baseline.
 */
using System;
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
    public class TempPropertyValue
    {
        private PropertyValue _propertyValue;
        private Value _originalValue;

        public TempPropertyValue(PropertyValue propertyValue)
        {
            if (propertyValue == null)
            {
                throw new ArgumentNullException("propertyValue");
            }
            SetPropertyValue(propertyValue);
        }

        public void ClearCurrentValue()
        {
            PropertyValue.Value = null;
        }

        public void UpdateCurrentValue(Value value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            // Links the new value to the wrapped property value before it replaces the current
            // one.
            value.PropertyValueId = PropertyValue.PropertyValueId;
            PropertyValue.Value = value;
        }

        public void SetPropertyValue(PropertyValue propertyValue)
        {
            _propertyValue = propertyValue;
            // Cloned so that later changes to the live Value cannot alter the baseline.
            _originalValue = propertyValue.Value != null ? propertyValue.Value.Clone() : null;
        }

        public TempPropertyValueState State
        {
            get
            {
                // Null to value is Added, and value to null is Deleted. Two non-null values go
                // through Equals and are Modified if they differ. Two nulls are Unchanged. For
                // example, clearing and then restoring an equal value gives Unchanged.
                if (OriginalValue == null && PropertyValue.Value != null)
                {
                   return TempPropertyValueState.Added;
                }
                if (OriginalValue != null && PropertyValue.Value == null)
                {
                    return TempPropertyValueState.Deleted;
                }
                if (!Equals(OriginalValue, PropertyValue.Value))
                {
                    return TempPropertyValueState.Modified;
                }
                return TempPropertyValueState.Unchanged;
            }
        }

        public PropertyValue PropertyValue
        {
            get { return _propertyValue; }
        }

        public Value OriginalValue
        {
            get { return _originalValue; }
        }

        public bool HasErrors { get; set; }
    }
}

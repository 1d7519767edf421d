/*
 * Fluent setters that replace the Value of a PropertyValue with a new typed value object and
 * return the same instance for chaining. Each new value copies the current PropertyValueId, so the
 * identifier must be set first, and changing it later leaves the value object holding the old one.
 * They leave IsNew, IsChanged and IsDeleted alone, and a null source throws when its identifier is
 * read.
 */
using System;

namespace NORVEVIA.ObservationApi.Client.Core.Models {
    public static class PropertyValueExtensions {
        public static PropertyValue SetIntegerValue(this PropertyValue source, int value) {
            source.Value = new IntegerValue() { PropertyValueId = source.PropertyValueId, Integer = value };

            return source;
        }

        public static PropertyValue SetStringValue(this PropertyValue source, string value) {
            source.Value = new StringValue() { PropertyValueId = source.PropertyValueId, String = value };

            return source;
        }

        public static PropertyValue SetDecimalValue(this PropertyValue source, decimal value) {
            source.Value = new DecimalValue() { PropertyValueId = source.PropertyValueId, Decimal = value };

            return source;
        }

        public static PropertyValue SetBooleanValue(this PropertyValue source, bool value) {
            source.Value = new BooleanValue() { PropertyValueId = source.PropertyValueId, Boolean = value };

            return source;
        }

        public static PropertyValue SetDatetimeValue(this PropertyValue source, DateTime value) {
            source.Value = new DatetimeValue() { PropertyValueId = source.PropertyValueId, Datetime = value };

            return source;
        }

        /// <summary>
        /// Stores only the identifier of the code table value, not its display text.
        /// </summary>
        public static PropertyValue SetCodeTableValueValue(this PropertyValue source, string codeTableValueId) {
            source.Value = new CodeTableValueValue() { PropertyValueId = source.PropertyValueId, CodeTableValueId = codeTableValueId };

            return source;
        }
    }
}

/*
 * Holds a single code table value id string as a Value; two instances are equal when their runtime
 * types match exactly and their ids are equal by ordinal string comparison, including when both
 * are null.
 */
using SQLite;

namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class CodeTableValueValue : Value, IDbTable
    {
        public string CodeTableValueId { set; get; }

        public override string ToString()
        {
            return string.Format("CodeTableValueId: '{0}'",
                CodeTableValueId);
        }

        private bool Equals(CodeTableValueValue other)
        {
            return string.Equals(CodeTableValueId, other.CodeTableValueId);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;

            if (ReferenceEquals(this, obj)) return true;

            if (obj.GetType() != GetType()) return false;

            return Equals((CodeTableValueValue) obj);
        }

        public override int GetHashCode()
        {
            // A null id hashes to 0, which agrees with two null ids comparing equal.
            return CodeTableValueId?.GetHashCode() ?? 0;
        }

        public override Value Clone()
        {
            return new CodeTableValueValue
            {
                PropertyValueId = PropertyValueId,
                CodeTableValueId = CodeTableValueId
            };
        }

        public override string ToValueString()
        {
            // The raw id is returned unchanged, so this can be null.
            return CodeTableValueId;
        }
    }
}

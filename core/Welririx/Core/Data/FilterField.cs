/*
 * Holds the operator, direction and joiner enums used by operatives and filters, along with
 * FilterField, which tests one value in memory against its operator and Value, and SortField,
 * which only carries a sort for a provider.
 */
using System;
using System.Collections;

namespace Welririx.Core.Data
{
    /// <summary>How a value is compared; the code spells some of them two ways.</summary>
    public enum ComparisonOperator
    {
        EqualTo,
        /// <summary>
        /// Each alias shares a value with the name above it, so code can use either name and a
        /// switch sees a single case.
        /// </summary>
        Equals = EqualTo,
        NotEqualTo,
        GreaterThan,
        GreaterThanOrEqual,
        GreaterThanEquals = GreaterThanOrEqual,
        LessThan,
        LessThanOrEqual,
        LessThanEquals = LessThanOrEqual,
        Like,
        In,
        Is,
        IsNot
    }

    public enum OrderByDirection
    {
        ASC,
        Ascending = ASC,
        DES,
        Descending = DES
    }

    /// <summary>How the operatives of a list are joined.</summary>
    public enum Concatinator
    {
        And,
        Or
    }

    /// <summary>A filter on one field, applied by a provider or to values in memory.</summary>
    public class FilterField
    {
        public string Id { get; set; }
        public string Family { get; set; }
        public string Table { get; set; }
        public string Field { get; set; }
        public ComparisonOperator Operator { get; set; }
        public object Value { get; set; }

        /// <summary>Whether <paramref name="value"/> meets the filter.</summary>
        public bool PassesFilter(object value)
        {
            // DBNull from a data row counts as null, so Is matches it.
            if (value == DBNull.Value) value = null;
            switch (Operator)
            {
                case ComparisonOperator.Is: return value == null;
                case ComparisonOperator.IsNot: return value != null;
                case ComparisonOperator.In:
                    // Each item of an enumerable Value is compared through Compare; a Value that
                    // is not enumerable matches nothing.
                    foreach (object item in (Value as IEnumerable) ?? new object[0])
                        if (Compare(value, item) == 0) return true;
                    return false;
                case ComparisonOperator.Like:
                    // Like is a substring test that ignores case, with % trimmed only from the
                    // ends of the pattern: %abc% matches xABCy.
                    return value != null && Value != null && value.ToString().IndexOf(Value.ToString().Trim('%'), StringComparison.OrdinalIgnoreCase) >= 0;
            }
            // With a null on either side, EqualTo is true only when both are null, and NotEqualTo
            // is true only when exactly one is.
            if (value == null || Value == null) return (Operator == ComparisonOperator.EqualTo) == (value == Value);
            int c = Compare(value, Value);
            switch (Operator)
            {
                case ComparisonOperator.EqualTo: return c == 0;
                case ComparisonOperator.NotEqualTo: return c != 0;
                case ComparisonOperator.GreaterThan: return c > 0;
                case ComparisonOperator.GreaterThanOrEqual: return c >= 0;
                case ComparisonOperator.LessThan: return c < 0;
                // LessThanOrEqual falls to the default.
                default: return c <= 0;
            }
        }

        internal static int Compare(object a, object b)
        {
            // Null sorts before any value.
            if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1;
            if (a is IComparable && a.GetType() == b.GetType()) return ((IComparable)a).CompareTo(b);
            // Values of different types are compared after converting b to a's type, so 5 and "5"
            // compare equal; when that conversion fails, or a is not IComparable, their strings
            // are compared ignoring case.
            try { return ((IComparable)a).CompareTo(Convert.ChangeType(b, a.GetType())); }
            catch (Exception) { return string.Compare(a.ToString(), b.ToString(), StringComparison.OrdinalIgnoreCase); }
        }
    }

    /// <summary>A sort on one field for a provider.</summary>
    public class SortField
    {
        public string Family { get; set; }
        public string Table { get; set; }
        public string Field { get; set; }
        public OrderByDirection Direction { get; set; }
    }
}

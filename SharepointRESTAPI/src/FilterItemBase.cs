using System;
using System.Xml;

namespace SharepointRESTAPI
{
    namespace Sharepoint.Filter
    {
        public abstract class FilterItemBase
        {
            /// <summary>
            /// The format arguments are 0 column, 1 operator, 2 value and 3 quote, so ("Title", eq,
            /// "x", string) gives Title eq 'x'.
            /// </summary>
            protected const string filterItemTemplate = "{0} {1} {3}{2}{3}";   // inColumn, inOperator, inValue, inValueType

            public enum eFilterOperator { eq }
            public enum eFilterConcatinator { and, or }
            public FilterItemBase.eFilterOperator Operator { get; set; }
            public object Value { get; set; }
            public Enum EnumValue { get; set; }
            public string FieldName { get { return this.EnumValue.ToString(); } }

            protected FilterItemBase(Enum inFilterColumn, object inFilterValue)
            {
                this.EnumValue = inFilterColumn;
                this.Value = inFilterValue;
            }
            public string ToFilterExpression(Type inValueType)
            {
                // The value is escaped for the URL query, so a space travels as %20 and the
                // server compares the value itself.
                return string.Format(filterItemTemplate, this.FieldName, this.Operator.ToString(), Uri.EscapeDataString(this.Value?.ToString() ?? string.Empty), inValueType == typeof(string) ? @"'" : string.Empty);
            }
        }
    }
}

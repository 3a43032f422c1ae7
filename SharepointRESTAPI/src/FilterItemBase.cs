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
                // XmlConvert.EncodeName escapes characters that are invalid in XML names, such as
                // spaces, which become _x0020_.
                return string.Format(filterItemTemplate, this.FieldName, this.Operator.ToString(), XmlConvert.EncodeName(this.Value?.ToString() ?? string.Empty), inValueType == typeof(string) ? @"'" : string.Empty);
            }
        }
    }
}

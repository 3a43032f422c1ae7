// Stands in for the query processor of the CRM organisation service: evaluates a QueryExpression
// (filters, conditions, link entities, orders, paging) against the records of an Organization.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.Text.RegularExpressions;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace CrmServer
{
    internal class QueryEngine
    {
        private readonly Organization organization;
        private readonly Guid userId;

        public QueryEngine(Organization organization, Guid userId)
        {
            this.organization = organization;
            this.userId = userId;
        }

        // A result row: the main record (alias "") and the records joined to it by alias.
        private class Row : Dictionary<string, Entity>
        {
            public Row() : base(StringComparer.OrdinalIgnoreCase) { }
            public Row(Row other) : base(other, StringComparer.OrdinalIgnoreCase) { }
        }

        public EntityCollection Run(QueryExpression query)
        {
            if (!organization.Knows(query.EntityName))
                throw Fault("The entity with a name = '" + query.EntityName + "' was not found in the MetadataCache.");
            IEnumerable<Row> rows = organization.All(query.EntityName).Select(e => new Row { [string.Empty] = e });
            var links = new List<(LinkEntity Link, string Alias)>();
            foreach (var link in query.LinkEntities)
                rows = Join(rows, link, string.Empty, links);
            rows = rows.Where(r => Matches(query.Criteria, r, string.Empty)).ToList();

            IOrderedEnumerable<Row> ordered = null;
            foreach (var order in query.Orders)
            {
                Func<Row, object> key = r => Comparable(Value(r[string.Empty], order.AttributeName));
                ordered = ordered == null
                    ? (order.OrderType == OrderType.Ascending ? rows.OrderBy(key, ValueComparer.Instance) : rows.OrderByDescending(key, ValueComparer.Instance))
                    : (order.OrderType == OrderType.Ascending ? ordered.ThenBy(key, ValueComparer.Instance) : ordered.ThenByDescending(key, ValueComparer.Instance));
            }
            var list = (ordered ?? rows).ToList();
            if (query.Distinct) list = list.GroupBy(r => r[string.Empty].Id).Select(g => g.First()).ToList();
            if (query.TopCount.HasValue) list = list.Take(query.TopCount.Value).ToList();

            var result = new EntityCollection { EntityName = query.EntityName };
            var page = query.PageInfo;
            // The cookie here carries only the page number, and PageInfo.PagingCookie from the
            // query is never read. The service instead writes the first and last record ids into
            // its cookie and uses a cookie it is given to find the page.
            if (page != null && page.Count > 0)
            {
                var number = Math.Max(page.PageNumber, 1);
                result.MoreRecords = list.Count > number * page.Count;
                result.PagingCookie = "<cookie page=\"" + number + "\" />";
                list = list.Skip((number - 1) * page.Count).Take(page.Count).ToList();
            }
            // This is the number of rows on the returned page, and it is set whether or not
            // ReturnTotalRecordCount was asked for. The service gives -1 unless that flag is set,
            // and otherwise the count of all matching records.
            result.TotalRecordCount = list.Count;
            foreach (var row in list)
            {
                var entity = Project(row[string.Empty], query.ColumnSet);
                foreach (var joined in links)
                {
                    if (!row.TryGetValue(joined.Alias, out var linked) || linked == null) continue;
                    foreach (var column in Columns(linked, joined.Link.Columns))
                        entity[joined.Alias + "." + column.Key] = new AliasedValue(joined.Link.LinkToEntityName, column.Key, column.Value);
                }
                result.Entities.Add(entity);
            }
            return result;
        }

        private IEnumerable<Row> Join(IEnumerable<Row> rows, LinkEntity link, string parentAlias, List<(LinkEntity, string)> links)
        {
            var alias = string.IsNullOrEmpty(link.EntityAlias) ? link.LinkToEntityName : link.EntityAlias;
            links.Add((link, alias));
            var candidates = organization.All(link.LinkToEntityName).Where(c => Matches(link.LinkCriteria, new Row { [string.Empty] = c }, string.Empty)).ToList();
            var joined = new List<Row>();
            foreach (var row in rows)
            {
                row.TryGetValue(parentAlias, out var parent);
                var key = parent == null ? null : Comparable(Value(parent, link.LinkFromAttributeName));
                var matches = key == null ? new List<Entity>() : candidates.Where(c => ValueComparer.Instance.Compare(key, Comparable(Value(c, link.LinkToAttributeName))) == 0).ToList();
                if (matches.Count == 0 && link.JoinOperator == JoinOperator.LeftOuter)
                    joined.Add(new Row(row) { [alias] = null });
                foreach (var match in matches)
                    joined.Add(new Row(row) { [alias] = match });
            }
            IEnumerable<Row> result = joined;
            foreach (var nested in link.LinkEntities)
                result = Join(result, nested, alias, links);
            return result;
        }

        private bool Matches(FilterExpression filter, Row row, string alias)
        {
            if (filter == null) return true;
            var results = filter.Conditions.Select(c => Matches(c, row, alias)).Concat(filter.Filters.Select(f => Matches(f, row, alias))).ToList();
            if (results.Count == 0) return true;
            return filter.FilterOperator == LogicalOperator.And ? results.All(r => r) : results.Any(r => r);
        }

        private bool Matches(ConditionExpression condition, Row row, string alias)
        {
            row.TryGetValue(string.IsNullOrEmpty(condition.EntityName) ? alias : condition.EntityName, out var record);
            var value = record == null ? null : Comparable(Value(record, condition.AttributeName));
            var values = condition.Values.Select(Comparable).ToList();
            object First() => values.Count > 0 ? values[0] : throw Fault("The condition on " + condition.AttributeName + " needs a value.");
            int Compare() => value == null ? int.MinValue : ValueComparer.Instance.Compare(value, Convert(First(), value));
            bool Equal(object v) => value != null && ValueComparer.Instance.Compare(value, Convert(v, value)) == 0;
            var now = DateTime.UtcNow;
            switch (condition.Operator)
            {
                case ConditionOperator.Equal: return Equal(First());
                case ConditionOperator.NotEqual: return value != null && !Equal(First());
                case ConditionOperator.In: return values.Any(Equal);
                case ConditionOperator.NotIn: return value != null && !values.Any(Equal);
                case ConditionOperator.Null: return value == null;
                case ConditionOperator.NotNull: return value != null;
                case ConditionOperator.GreaterThan: return value != null && Compare() > 0;
                case ConditionOperator.GreaterEqual: case ConditionOperator.OnOrAfter: return value != null && Compare() >= 0;
                case ConditionOperator.LessThan: return value != null && Compare() < 0;
                case ConditionOperator.LessEqual: case ConditionOperator.OnOrBefore: return value != null && Compare() <= 0;
                case ConditionOperator.Like: return value != null && Like(value, First());
                case ConditionOperator.NotLike: return value != null && !Like(value, First());
                case ConditionOperator.BeginsWith: return value != null && Like(value, First() + "%");
                case ConditionOperator.DoesNotBeginWith: return value != null && !Like(value, First() + "%");
                case ConditionOperator.EndsWith: return value != null && Like(value, "%" + First());
                case ConditionOperator.DoesNotEndWith: return value != null && !Like(value, "%" + First());
                case ConditionOperator.Contains: return value != null && Like(value, "%" + First() + "%");
                case ConditionOperator.DoesNotContain: return value != null && !Like(value, "%" + First() + "%");
                case ConditionOperator.On: return value is DateTime on && on.Date == ((DateTime)Convert(First(), value)).Date;
                case ConditionOperator.LastXHours: return value is DateTime h && h <= now && h >= now.AddHours(-Number(First()));
                case ConditionOperator.NextXHours: return value is DateTime nh && nh >= now && nh <= now.AddHours(Number(First()));
                case ConditionOperator.LastXDays: return value is DateTime d && d <= now && d >= now.AddDays(-Number(First()));
                case ConditionOperator.NextXDays: return value is DateTime nd && nd >= now && nd <= now.AddDays(Number(First()));
                case ConditionOperator.Today: return value is DateTime t && t.Date == now.Date;
                case ConditionOperator.EqualUserId: return Equal(userId);
                case ConditionOperator.NotEqualUserId: return value != null && !Equal(userId);
                case ConditionOperator.EqualBusinessId: return Equal(organization.BusinessUnitId);
                // Operators such as ThisMonth or Under end in a fault here, while the service
                // evaluates them.
                default: throw Fault("The condition operator " + condition.Operator + " is not supported by this server.");
            }
        }

        private static double Number(object value) => System.Convert.ToDouble(value, CultureInfo.InvariantCulture);

        private static bool Like(object value, object pattern)
        {
            // Only % and _ act as wildcards, and Regex.Escape makes a bracketed class like [a-c]
            // match literally. The service's SQL LIKE reads such brackets as a character class.
            var regex = "^" + Regex.Escape(System.Convert.ToString(pattern, CultureInfo.InvariantCulture)).Replace("%", ".*").Replace("_", ".") + "$";
            return Regex.IsMatch(System.Convert.ToString(value, CultureInfo.InvariantCulture), regex, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        internal static object Value(Entity entity, string attribute)
        {
            if (entity == null || attribute == null) return null;
            if (string.Equals(attribute, entity.LogicalName + "id", StringComparison.OrdinalIgnoreCase) && !entity.Contains(attribute)) return entity.Id;
            return entity.Contains(attribute) ? entity[attribute] : null;
        }

        // Values as they are compared: references by id, options and money by number, numbers as
        // decimal.
        internal static object Comparable(object value)
        {
            switch (value)
            {
                case AliasedValue aliased: return Comparable(aliased.Value);
                case EntityReference reference: return reference.Id;
                case OptionSetValue option: return (decimal)option.Value;
                case Money money: return money.Value;
                case int i: return (decimal)i;
                case long l: return (decimal)l;
                case double d: return (decimal)d;
                case float f: return (decimal)f;
                case Enum e: return (decimal)System.Convert.ToInt32(e);
                default: return value;
            }
        }

        // A condition value (often text from FetchXml) in the type of the record's value.
        private static object Convert(object value, object like)
        {
            if (value == null || like == null || value.GetType() == like.GetType()) return value;
            var text = System.Convert.ToString(value, CultureInfo.InvariantCulture);
            try
            {
                switch (like)
                {
                    case Guid _: return Guid.Parse(text);
                    case decimal _: return text == "true" ? 1m : text == "false" ? 0m : decimal.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
                    case bool _: return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
                    case DateTime _: return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
                    default: return text;
                }
            }
            catch (FormatException)
            {
                throw Fault("'" + text + "' is not a valid value for this attribute.");
            }
        }

        private Entity Project(Entity record, ColumnSet columns)
        {
            var entity = new Entity(record.LogicalName, record.Id);
            foreach (var column in Columns(record, columns))
            {
                var value = column.Value;
                if (value is EntityReference reference)
                {
                    var target = organization.Find(reference.LogicalName, reference.Id);
                    value = new EntityReference(reference.LogicalName, reference.Id) { Name = reference.Name ?? target?.GetAttributeValue<string>(Organization.PrimaryName(reference.LogicalName)) };
                }
                entity[column.Key] = value;
                if (value is OptionSetValue option)
                {
                    var label = organization.OptionLabel(record.LogicalName, column.Key, option.Value);
                    if (label != null) entity.FormattedValues[column.Key] = label;
                }
                else if (value is EntityReference named && named.Name != null)
                    entity.FormattedValues[column.Key] = named.Name;
            }
            return entity;
        }

        internal static IEnumerable<KeyValuePair<string, object>> Columns(Entity record, ColumnSet columns)
        {
            if (columns == null) return Enumerable.Empty<KeyValuePair<string, object>>();
            if (columns.AllColumns) return record.Attributes.ToList();
            return columns.Columns.Where(c => Value(record, c) != null).Select(c => new KeyValuePair<string, object>(c, Value(record, c))).ToList();
        }

        internal static FaultException<OrganizationServiceFault> Fault(string message) =>
            new FaultException<OrganizationServiceFault>(new OrganizationServiceFault { Message = message }, new FaultReason(message));

        private class ValueComparer : IComparer<object>
        {
            public static readonly ValueComparer Instance = new ValueComparer();

            public int Compare(object x, object y)
            {
                if (x == null || y == null) return x == null ? (y == null ? 0 : -1) : 1;
                if (x is string a && y is string b) return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
                if (x.GetType() == y.GetType() && x is IComparable comparable) return comparable.CompareTo(y);
                return string.Compare(System.Convert.ToString(x, CultureInfo.InvariantCulture), System.Convert.ToString(y, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}

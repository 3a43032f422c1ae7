// Stands in for the FetchXml handling of the CRM organisation service: turns a FetchXml query
// into a QueryExpression and a QueryExpression into FetchXml (QueryExpressionToFetchXml).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace CrmServer
{
    internal static class FetchXml
    {
        private static readonly Dictionary<string, ConditionOperator> operators = new Dictionary<string, ConditionOperator>(StringComparer.OrdinalIgnoreCase)
        {
            { "eq", ConditionOperator.Equal }, { "ne", ConditionOperator.NotEqual }, { "neq", ConditionOperator.NotEqual },
            { "gt", ConditionOperator.GreaterThan }, { "ge", ConditionOperator.GreaterEqual }, { "lt", ConditionOperator.LessThan },
            { "le", ConditionOperator.LessEqual }, { "like", ConditionOperator.Like }, { "not-like", ConditionOperator.NotLike },
            { "in", ConditionOperator.In }, { "not-in", ConditionOperator.NotIn }, { "null", ConditionOperator.Null },
            { "not-null", ConditionOperator.NotNull }, { "begins-with", ConditionOperator.BeginsWith },
            { "not-begin-with", ConditionOperator.DoesNotBeginWith }, { "ends-with", ConditionOperator.EndsWith },
            { "not-end-with", ConditionOperator.DoesNotEndWith }, { "on", ConditionOperator.On }, { "on-or-after", ConditionOperator.OnOrAfter },
            { "on-or-before", ConditionOperator.OnOrBefore }, { "last-x-hours", ConditionOperator.LastXHours },
            { "next-x-hours", ConditionOperator.NextXHours }, { "last-x-days", ConditionOperator.LastXDays },
            { "next-x-days", ConditionOperator.NextXDays }, { "today", ConditionOperator.Today }, { "eq-userid", ConditionOperator.EqualUserId },
            { "ne-userid", ConditionOperator.NotEqualUserId }, { "eq-businessid", ConditionOperator.EqualBusinessId }
        };

        public static QueryExpression Parse(string fetchXml)
        {
            var fetch = XElement.Parse(fetchXml);
            // Aggregate fetches fail in this stub, unlike the CRM organisation service, which
            // answers aggregate="true" with grouped and aggregated rows.
            if ((string)fetch.Attribute("aggregate") == "true")
                throw QueryEngine.Fault("Aggregate queries are not supported by this server.");
            var entity = fetch.Element("entity") ?? throw QueryEngine.Fault("The fetch has no entity.");
            var query = new QueryExpression((string)entity.Attribute("name")) { ColumnSet = new ColumnSet(), Distinct = (string)fetch.Attribute("distinct") == "true" };
            if (fetch.Attribute("top") != null) query.TopCount = (int)fetch.Attribute("top");
            if (fetch.Attribute("count") != null)
                query.PageInfo = new PagingInfo { Count = (int)fetch.Attribute("count"), PageNumber = (int?)fetch.Attribute("page") ?? 1 };
            foreach (var child in entity.Elements())
            {
                switch (child.Name.LocalName)
                {
                    case "attribute": query.ColumnSet.AddColumn((string)child.Attribute("name")); break;
                    case "all-attributes": query.ColumnSet.AllColumns = true; break;
                    case "order": query.AddOrder((string)child.Attribute("attribute"), (string)child.Attribute("descending") == "true" ? OrderType.Descending : OrderType.Ascending); break;
                    case "filter": query.Criteria.AddFilter(Filter(child)); break;
                    case "link-entity": query.LinkEntities.Add(Link(query.EntityName, child)); break;
                }
            }
            return query;
        }

        private static LinkEntity Link(string parent, XElement element)
        {
            // Without "from" the link matches on the primary key of the linked entity.
            var link = new LinkEntity(parent, (string)element.Attribute("name"), (string)element.Attribute("to"), (string)element.Attribute("from") ?? (string)element.Attribute("name") + "id",
                (string)element.Attribute("link-type") == "outer" ? JoinOperator.LeftOuter : JoinOperator.Inner)
            { EntityAlias = (string)element.Attribute("alias"), Columns = new ColumnSet() };
            foreach (var child in element.Elements())
            {
                switch (child.Name.LocalName)
                {
                    case "attribute": link.Columns.AddColumn((string)child.Attribute("name")); break;
                    case "all-attributes": link.Columns.AllColumns = true; break;
                    case "filter": link.LinkCriteria.AddFilter(Filter(child)); break;
                    case "link-entity": link.LinkEntities.Add(Link(link.LinkToEntityName, child)); break;
                }
            }
            return link;
        }

        private static FilterExpression Filter(XElement element)
        {
            var filter = new FilterExpression((string)element.Attribute("type") == "or" ? LogicalOperator.Or : LogicalOperator.And);
            foreach (var child in element.Elements())
            {
                if (child.Name.LocalName == "filter") filter.AddFilter(Filter(child));
                if (child.Name.LocalName != "condition") continue;
                var name = (string)child.Attribute("operator");
                // Only operator names in the table are known here, and any other name fails; the
                // CRM service also accepts further FetchXml operators, such as between.
                if (!operators.TryGetValue(name ?? string.Empty, out var op))
                    throw QueryEngine.Fault("The condition operator " + name + " is not supported by this server.");
                var values = child.Elements("value").Select(v => (object)v.Value).ToList();
                if (child.Attribute("value") != null) values.Insert(0, (string)child.Attribute("value"));
                filter.Conditions.Add(new ConditionExpression((string)child.Attribute("entityname"), (string)child.Attribute("attribute"), op, values.ToArray()));
            }
            return filter;
        }

        public static string Render(QueryExpression query)
        {
            var fetch = new XElement("fetch", new XAttribute("version", "1.0"), new XAttribute("mapping", "logical"), new XAttribute("distinct", query.Distinct ? "true" : "false"));
            if (query.TopCount.HasValue) fetch.Add(new XAttribute("top", query.TopCount.Value));
            if (query.PageInfo != null && query.PageInfo.Count > 0)
                fetch.Add(new XAttribute("count", query.PageInfo.Count), new XAttribute("page", Math.Max(query.PageInfo.PageNumber, 1)));
            var entity = new XElement("entity", new XAttribute("name", query.EntityName));
            Columns(entity, query.ColumnSet);
            foreach (var order in query.Orders)
                entity.Add(new XElement("order", new XAttribute("attribute", order.AttributeName), new XAttribute("descending", order.OrderType == OrderType.Descending ? "true" : "false")));
            if (query.Criteria != null && (query.Criteria.Conditions.Count > 0 || query.Criteria.Filters.Count > 0)) entity.Add(Render(query.Criteria));
            foreach (var link in query.LinkEntities) entity.Add(Render(link));
            fetch.Add(entity);
            return fetch.ToString(SaveOptions.DisableFormatting);
        }

        private static void Columns(XElement element, ColumnSet columns)
        {
            if (columns == null) return;
            if (columns.AllColumns) element.Add(new XElement("all-attributes"));
            else foreach (var column in columns.Columns) element.Add(new XElement("attribute", new XAttribute("name", column)));
        }

        private static XElement Render(LinkEntity link)
        {
            var element = new XElement("link-entity", new XAttribute("name", link.LinkToEntityName), new XAttribute("from", link.LinkToAttributeName),
                new XAttribute("to", link.LinkFromAttributeName), new XAttribute("link-type", link.JoinOperator == JoinOperator.LeftOuter ? "outer" : "inner"));
            if (!string.IsNullOrEmpty(link.EntityAlias)) element.Add(new XAttribute("alias", link.EntityAlias));
            Columns(element, link.Columns);
            if (link.LinkCriteria != null && (link.LinkCriteria.Conditions.Count > 0 || link.LinkCriteria.Filters.Count > 0)) element.Add(Render(link.LinkCriteria));
            foreach (var nested in link.LinkEntities) element.Add(Render(nested));
            return element;
        }

        private static XElement Render(FilterExpression filter)
        {
            var element = new XElement("filter", new XAttribute("type", filter.FilterOperator == LogicalOperator.Or ? "or" : "and"));
            foreach (var condition in filter.Conditions)
            {
                // A ConditionOperator missing from the table fails here, while the service's
                // QueryExpressionToFetchXml also renders operators such as Between.
                var name = operators.FirstOrDefault(o => o.Value == condition.Operator).Key
                           ?? throw QueryEngine.Fault("The condition operator " + condition.Operator + " has no FetchXml form here.");
                var rendered = new XElement("condition", new XAttribute("attribute", condition.AttributeName), new XAttribute("operator", name));
                if (!string.IsNullOrEmpty(condition.EntityName)) rendered.Add(new XAttribute("entityname", condition.EntityName));
                if (condition.Operator == ConditionOperator.In || condition.Operator == ConditionOperator.NotIn)
                    foreach (var value in condition.Values) rendered.Add(new XElement("value", Text(value)));
                else if (condition.Values.Count > 0)
                    rendered.Add(new XAttribute("value", Text(condition.Values[0])));
                element.Add(rendered);
            }
            foreach (var nested in filter.Filters) element.Add(Render(nested));
            return element;
        }

        private static string Text(object value)
        {
            switch (value)
            {
                case EntityReference reference: return reference.Id.ToString("B").ToUpperInvariant();
                case Guid id: return id.ToString("B").ToUpperInvariant();
                case OptionSetValue option: return option.Value.ToString(CultureInfo.InvariantCulture);
                case Money money: return money.Value.ToString(CultureInfo.InvariantCulture);
                case DateTime date: return date.ToString("s", CultureInfo.InvariantCulture);
                case bool flag: return flag ? "1" : "0";
                case Enum e: return System.Convert.ToInt32(e).ToString(CultureInfo.InvariantCulture);
                default: return System.Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }
    }
}

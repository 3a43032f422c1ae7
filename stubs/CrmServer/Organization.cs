// Stands in for a CRM organisation (the server side of the CRM organisation service): its records,
// its users and the metadata of the entities it holds, kept in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Xml.Linq;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Metadata;

namespace CrmServer
{
    /// <summary>
    /// One organisation of the stand-in server, found by its address: a name (empty at first,
    /// filled by the caller) or the path of a seed file (see Load). The same address gives the
    /// same organisation for the life of the process.
    /// </summary>
    public class Organization
    {
        private static readonly Dictionary<string, Organization> organizations = new Dictionary<string, Organization>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, int> systemTypeCodes = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            { "account", 1 }, { "contact", 2 }, { "opportunity", 3 }, { "lead", 4 }, { "annotation", 5 }, { "systemuser", 8 },
            { "businessunit", 10 }, { "incident", 112 }, { "usersettings", 150 }, { "appointment", 4201 }, { "letter", 4207 },
            { "phonecall", 4210 }, { "task", 4212 }, { "campaignactivity", 4402 }, { "activitypointer", 4200 }
        };
        private static readonly HashSet<string> activities = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "appointment", "email", "fax", "letter", "phonecall", "task", "campaignactivity", "activitypointer"
        };

        internal readonly object Sync = new object();
        private long version;
        private readonly Dictionary<string, Dictionary<Guid, Entity>> records = new Dictionary<string, Dictionary<Guid, Entity>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> optionLabels = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, int> typeCodes = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        private Organization(string address)
        {
            Address = address;
            Name = address;
            // Every organisation has these system entities, with or without records.
            foreach (var system in new[] { "systemuser", "businessunit", "usersettings" }) Table(system);
        }

        /// <summary>
        /// The organisation at an address. An address naming a file (.xml or a path) is loaded
        /// from that file; one that names a missing file has no server behind it.
        /// </summary>
        public static Organization Get(string address)
        {
            address = address ?? string.Empty;
            lock (organizations)
            {
                if (organizations.TryGetValue(address, out var known)) return known;
                var organization = new Organization(address);
                if (address.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) || address.IndexOfAny(new[] { '/', '\\' }) >= 0)
                {
                    if (!File.Exists(address))
                        throw new EndpointNotFoundException("There was no endpoint listening at local://" + address + ".");
                    organization.Load(address);
                }
                organizations[address] = organization;
                return organization;
            }
        }

        /// <summary>
        /// Forgets an organisation (the next Get makes it anew).
        /// </summary>
        public static void Remove(string address)
        {
            lock (organizations)
                organizations.Remove(address ?? string.Empty);
        }

        public string Address { get; }
        public string Name { get; set; }
        public Guid OrganizationId { get; } = Guid.NewGuid();
        public Guid BusinessUnitId { get; } = Guid.NewGuid();
        public string Version { get; set; } = "9.0.0.0";

        /// <summary>
        /// While false, every call fails as if the server did not answer.
        /// </summary>
        public bool Online { get; set; } = true;

        /// <summary>
        /// Stores a copy of a record (a new id if it has none) and gives its id.
        /// </summary>
        public Guid Add(Entity entity)
        {
            lock (Sync)
            {
                var copy = new Entity(entity.LogicalName, entity.Id == Guid.Empty ? Guid.NewGuid() : entity.Id);
                foreach (var attribute in entity.Attributes) copy[attribute.Key] = attribute.Value;
                if (!copy.Contains(copy.LogicalName + "id")) copy[copy.LogicalName + "id"] = copy.Id;
                if (!copy.Contains("statecode")) copy["statecode"] = new OptionSetValue(0);
                copy["versionnumber"] = NextVersion();
                foreach (var label in entity.FormattedValues)
                    if (copy[label.Key] is OptionSetValue option) SetOptionLabel(copy.LogicalName, label.Key, option.Value, label.Value);
                Table(copy.LogicalName)[copy.Id] = copy;
                return copy.Id;
            }
        }

        /// <summary>
        /// Declares an entity the organisation knows even while it has no records.
        /// </summary>
        public void AddEntity(string logicalName)
        {
            lock (Sync) Table(logicalName);
        }

        public void SetOptionLabel(string entity, string attribute, int value, string label)
        {
            lock (Sync) optionLabels[entity + "|" + attribute + "|" + value] = label;
        }

        internal string OptionLabel(string entity, string attribute, int value) =>
            optionLabels.TryGetValue(entity + "|" + attribute + "|" + value, out var label) ? label : null;

        internal Dictionary<Guid, Entity> Table(string logicalName)
        {
            if (!records.TryGetValue(logicalName, out var table))
            {
                records[logicalName] = table = new Dictionary<Guid, Entity>();
                // Entities outside the system table get codes counting up from 10000 in the order
                // they are first seen. This includes system entities such as email or fax, which
                // on the service keep their own fixed codes.
                typeCodes[logicalName] = systemTypeCodes.TryGetValue(logicalName, out var code) ? code : 10000 + typeCodes.Count(c => c.Value >= 10000);
            }
            return table;
        }

        /// <summary>
        /// The row version a record takes when it is stored or changed (versionnumber), rising
        /// across the organisation.
        /// </summary>
        internal long NextVersion() => ++version;

        internal bool Knows(string logicalName) => records.ContainsKey(logicalName);

        internal IEnumerable<string> EntityNames => records.Keys.ToList();

        internal IEnumerable<Entity> All(string logicalName) =>
            records.TryGetValue(logicalName ?? string.Empty, out var table) ? table.Values.ToList() : new List<Entity>();

        internal Entity Find(string logicalName, Guid id) =>
            records.TryGetValue(logicalName ?? string.Empty, out var table) && table.TryGetValue(id, out var entity) ? entity : null;

        /// <summary>
        /// Reads a seed file:
        /// &lt;organization name="..."&gt;&lt;entity name="contact"&gt;&lt;record id="..."&gt;
        /// &lt;attribute name="telephone1"&gt;+49 30 1234&lt;/attribute&gt;
        /// &lt;attribute name="parentcustomerid" type="reference" entity="account"&gt;guid&lt;/attribute&gt;
        /// &lt;attribute name="statuscode" type="option" label="Active"&gt;1&lt;/attribute&gt; ...
        /// (types: string, int, decimal, double, money, bool, guid, datetime, reference, option).
        /// Users are records of systemuser with a domainname.
        /// </summary>
        public void Load(string file)
        {
            var root = XDocument.Load(file).Root;
            Name = (string)root.Attribute("name") ?? Name;
            Version = (string)root.Attribute("version") ?? Version;
            foreach (var entityElement in root.Elements("entity"))
            {
                var name = (string)entityElement.Attribute("name");
                AddEntity(name);
                foreach (var recordElement in entityElement.Elements("record"))
                {
                    var id = (string)recordElement.Attribute("id");
                    var record = new Entity(name, id == null ? Guid.Empty : Guid.Parse(id));
                    foreach (var attribute in recordElement.Elements("attribute"))
                    {
                        var attributeName = (string)attribute.Attribute("name");
                        record[attributeName] = Parse(attribute);
                        var label = (string)attribute.Attribute("label");
                        if (label != null) record.FormattedValues[attributeName] = label;
                    }
                    Add(record);
                }
            }
        }

        private static object Parse(XElement attribute)
        {
            var text = attribute.Value;
            var invariant = CultureInfo.InvariantCulture;
            switch ((string)attribute.Attribute("type") ?? "string")
            {
                case "int": return int.Parse(text, invariant);
                case "decimal": return decimal.Parse(text, invariant);
                case "double": return double.Parse(text, invariant);
                case "money": return new Money(decimal.Parse(text, invariant));
                case "bool": return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
                case "guid": return Guid.Parse(text);
                case "datetime": return DateTime.Parse(text, invariant, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
                case "reference": return new EntityReference((string)attribute.Attribute("entity"), Guid.Parse(text));
                case "option": return new OptionSetValue(int.Parse(text, invariant));
                default: return text;
            }
        }

        /// <summary>
        /// The metadata of an entity as its records show it: the attributes and their types from
        /// the values held, the labels of options known, the privileges Create/Read/Write/Delete.
        /// </summary>
        internal EntityMetadata Metadata(string logicalName, EntityFilters filters)
        {
            var metadata = new EntityMetadata { LogicalName = logicalName.ToLowerInvariant(), SchemaName = logicalName, IsActivity = activities.Contains(logicalName), DisplayName = Text(logicalName) };
            Set(metadata, "ObjectTypeCode", (int?)typeCodes[logicalName]);
            Set(metadata, "PrimaryIdAttribute", logicalName + "id");
            Set(metadata, "PrimaryNameAttribute", PrimaryName(logicalName));
            // IsCustomEntity follows the small system table alone, so a system entity missing from
            // it, such as email, shows as custom here, unlike on the service.
            Set(metadata, "IsCustomEntity", (bool?)!systemTypeCodes.ContainsKey(logicalName));
            if ((filters & EntityFilters.Attributes) != 0)
            {
                var attributes = new Dictionary<string, AttributeMetadata>(StringComparer.OrdinalIgnoreCase);
                // Only attributes that hold a non-null value in some stored record are listed,
                // each typed by the first value seen. The service lists every attribute an entity
                // defines, whether filled or not.
                foreach (var record in All(logicalName))
                    foreach (var value in record.Attributes)
                        if (!attributes.ContainsKey(value.Key) && value.Value != null)
                            attributes[value.Key] = Attribute(logicalName, value.Key, value.Value);
                Set(metadata, "Attributes", attributes.Values.ToArray());
            }
            if ((filters & EntityFilters.Privileges) != 0)
                Set(metadata, "Privileges", new[] { PrivilegeType.Create, PrivilegeType.Read, PrivilegeType.Write, PrivilegeType.Delete }
                    .Select(type => Privilege(logicalName, type)).ToArray());
            return metadata;
        }

        internal IEnumerable<SecurityPrivilegeMetadata> AllPrivileges =>
            EntityNames.SelectMany(name => new[] { PrivilegeType.Create, PrivilegeType.Read, PrivilegeType.Write, PrivilegeType.Delete }.Select(type => Privilege(name, type)));

        internal static string PrimaryName(string logicalName)
        {
            switch (logicalName.ToLowerInvariant())
            {
                case "contact": case "lead": case "systemuser": return "fullname";
                case "incident": return "title";
                case "annotation": return "subject";
                default: return activities.Contains(logicalName) ? "subject" : "name";
            }
        }

        private SecurityPrivilegeMetadata Privilege(string logicalName, PrivilegeType type)
        {
            var privilege = (SecurityPrivilegeMetadata)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(SecurityPrivilegeMetadata));
            var name = "prv" + type + logicalName;
            Set(privilege, "Name", name);
            Set(privilege, "PrivilegeType", type);
            Set(privilege, "PrivilegeId", NameGuid(name));
            Set(privilege, "CanBeGlobal", true);
            return privilege;
        }

        private AttributeMetadata Attribute(string entity, string name, object value)
        {
            AttributeMetadata attribute;
            switch (value)
            {
                case string _: attribute = new StringAttributeMetadata(); break;
                case int _: attribute = new IntegerAttributeMetadata(); break;
                case decimal _: attribute = new DecimalAttributeMetadata(); break;
                case double _: attribute = new DoubleAttributeMetadata(); break;
                case Money _: attribute = new MoneyAttributeMetadata(); break;
                case bool _: attribute = new BooleanAttributeMetadata(); break;
                case DateTime _: attribute = new DateTimeAttributeMetadata(); break;
                case EntityReference reference: attribute = new LookupAttributeMetadata { Targets = new[] { reference.LogicalName } }; break;
                case Guid _: attribute = new UniqueIdentifierAttributeMetadata(); break;
                case EntityCollection _: attribute = new LookupAttributeMetadata(); break;
                case OptionSetValue _:
                    var options = new OptionMetadataCollection();
                    foreach (var option in All(entity).Select(r => r.GetAttributeValue<OptionSetValue>(name)).Where(o => o != null).Select(o => o.Value).Distinct().OrderBy(v => v))
                        options.Add(new OptionMetadata(Text(OptionLabel(entity, name, option) ?? option.ToString(CultureInfo.InvariantCulture)), option));
                    var enumAttribute = name == "statecode" ? new StateAttributeMetadata() : name == "statuscode" ? (EnumAttributeMetadata)new StatusAttributeMetadata() : new PicklistAttributeMetadata();
                    enumAttribute.OptionSet = new OptionSetMetadata(options);
                    attribute = enumAttribute;
                    break;
                default: attribute = new StringAttributeMetadata(); break;
            }
            attribute.LogicalName = name.ToLowerInvariant();
            attribute.SchemaName = name;
            attribute.DisplayName = Text(name);
            Set(attribute, "EntityLogicalName", entity);
            Set(attribute, "IsPrimaryId", (bool?)(name == entity + "id"));
            return attribute;
        }

        internal static Label Text(string text) => new Label(new LocalizedLabel(text, 1033), new[] { new LocalizedLabel(text, 1033) });

        internal static Guid NameGuid(string name)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return new Guid(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(name)));
        }

        // The SDK's metadata types are filled by the server; their setters are not public.
        private static void Set(object target, string property, object value) =>
            target.GetType().GetProperty(property).SetValue(target, value);
    }
}

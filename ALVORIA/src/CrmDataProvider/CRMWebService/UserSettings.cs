/*
 * Two early-bound wrappers over the CRM SDK Entity. Each class passes its logical name to the base
 * constructor and tags itself with the same name through the EntityLogicalName attribute. Each
 * property reads and writes the attribute of the matching lower-case name in the entity's
 * attribute collection.
 */
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Client;

namespace CrmDataProvider.CRMWebService
{
    /// <summary>
    /// The CRM record usersettings of one user: the formats and languages the CRM shows the user.
    /// </summary>
    [EntityLogicalName(EntityLogicalName)]
    public class UserSettings : Entity
    {
        public const string EntityLogicalName = "usersettings";

        public UserSettings() : base(EntityLogicalName) { }

        /// <summary>
        /// GetAttributeValue gives the type's default when the record lacks the attribute, so an
        /// unset format reads as null rather than throwing. The indexer setter adds the attribute
        /// or replaces it.
        /// </summary>
        public string DateFormatString { get => GetAttributeValue<string>("dateformatstring"); set => this["dateformatstring"] = value; }
        public string TimeFormatString { get => GetAttributeValue<string>("timeformatstring"); set => this["timeformatstring"] = value; }
        public string DateSeparator { get => GetAttributeValue<string>("dateseparator"); set => this["dateseparator"] = value; }
        public string TimeSeparator { get => GetAttributeValue<string>("timeseparator"); set => this["timeseparator"] = value; }
        /// <summary>
        /// Nullable ints keep an absent language or locale apart from zero.
        /// </summary>
        public int? UILanguageId { get => GetAttributeValue<int?>("uilanguageid"); set => this["uilanguageid"] = value; }
        public int? LocaleId { get => GetAttributeValue<int?>("localeid"); set => this["localeid"] = value; }
    }

    /// <summary>
    /// The CRM record activityparty: one party (sender, recipient, ...) of an activity.
    /// </summary>
    [EntityLogicalName(EntityLogicalName)]
    public class ActivityParty : Entity
    {
        public const string EntityLogicalName = "activityparty";

        public ActivityParty() : base(EntityLogicalName) { }

        public EntityReference PartyId { get => GetAttributeValue<EntityReference>("partyid"); set => this["partyid"] = value; }
        public string AddressUsed { get => GetAttributeValue<string>("addressused"); set => this["addressused"] = value; }
    }
}

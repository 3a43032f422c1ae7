using System;
using System.Collections.Generic;
using System.Globalization;
using System.ServiceModel;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace ALVORIA.CrmDataProvider.Titan.Settings
{
    /// <summary>
    /// The settings the CRM keeps for a product: the records of alvoria_setting (name, value,
    /// product), read once.
    /// </summary>
    public class SettingsEntity
    {
        public const string EntityName = "alvoria_setting";
        public const string NameField = "alvoria_name";
        public const string ValueField = "alvoria_value";
        public const string ProductField = "alvoria_product";

        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public eProduct Product { get; private set; }
        public eProductType ProductType { get; private set; }

        /// <summary>
        /// Reads the product's settings (those without product apply to all). An organisation
        /// without the settings entity gives no settings, or the server's fault with throwOnError.
        /// </summary>
        public static SettingsEntity RetrieveSettingsEntity(eProduct product, eProductType type, ManagedConnection connection, bool throwOnError = false, bool includeInactive = false)
        {
            var settings = new SettingsEntity { Product = product, ProductType = type };
            var query = new QueryExpression(EntityName) { ColumnSet = new ColumnSet(NameField, ValueField, ProductField) };
            if (!includeInactive) query.Criteria.AddCondition("statecode", ConditionOperator.Equal, 0);
            try
            {
                foreach (var record in connection.CrmCommunicator.RetrieveMultiple(query).Entities)
                {
                    var forProduct = record.GetAttributeValue<OptionSetValue>(ProductField);
                    var name = record.GetAttributeValue<string>(NameField);
                    if (name == null || (forProduct != null && forProduct.Value != (int)product)) continue;
                    if (forProduct != null || !settings.values.ContainsKey(name))
                        settings.values[name] = record.GetAttributeValue<string>(ValueField) ?? string.Empty;
                }
            }
            catch (FaultException<OrganizationServiceFault> e)
            {
                connection.DebugMsg("Settings not read: " + e.Message);
                if (throwOnError) throw;
            }
            return settings;
        }

        /// <summary>
        /// The value of a setting, or defaultValue (throwIfMissing: a KeyNotFoundException).
        /// </summary>
        public string GetValue(string name, string defaultValue, bool throwIfMissing = false)
        {
            if (name != null && values.TryGetValue(name, out var value)) return value;
            if (throwIfMissing) throw new KeyNotFoundException(name);
            return defaultValue;
        }
    }

    /// <summary>
    /// The date and time formats of the signed-in CRM user; the current culture's when the CRM
    /// has none for the user.
    /// </summary>
    public static class UserSettings
    {
        public static global::CrmDataProvider.CRMWebService.UserSettings CurrentUserSettings
        {
            get
            {
                try
                {
                    var settings = ManagedConnection.Instance.CrmCommunicator.UserSettings;
                    if (settings != null) return settings;
                }
                catch (Exception e) when (!(e is OutOfMemoryException))
                {
                    ManagedConnection.Instance.DebugMsg("UserSettings: " + e.Message);
                }
                var format = CultureInfo.CurrentCulture.DateTimeFormat;
                return new global::CrmDataProvider.CRMWebService.UserSettings
                {
                    DateFormatString = format.ShortDatePattern,
                    TimeFormatString = format.ShortTimePattern,
                    DateSeparator = format.DateSeparator,
                    TimeSeparator = format.TimeSeparator
                };
            }
        }
    }

    /// <summary>
    /// The scheduled calls of the predictive dialer (entity titan_pd_calllog_scheduled).
    /// </summary>
    public static class Titan_pd_calllog_scheduled
    {
        public const string SchemaNameTitan_PD_CallLog = "titan_pd_calllog_scheduled";
        public const string SchemaNameTitan_PD_Call_ID = "titan_pd_call_id";
        public const string FieldNameTitan_PD_CallLog_status = "titan_pd_calllog_status";
        public const string FieldNameTitan_Client_claimed = "titan_client_claimed";
        public const string FieldNameTitan_Processed = "titan_processed";
        public const string FieldNameStatuscode = "statuscode";
    }

    /// <summary>
    /// The labels of the status of a scheduled call.
    /// </summary>
    public static class Titan_pd_calllog_scheduled_Status
    {
        public const string OpenClaimed = "Open";
        public const string Claimed = "Claimed";
        public const string Successful = "Successful";
        public const string Failed = "Failed";
        public const string NotConnected = "Not connected";
        public const string Reschedule = "Reschedule";
    }
}

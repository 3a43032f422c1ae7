/*
 * Holds the outcome of a licence check as settable values with no logic of its own.
 * ManagedConnection.CheckLicense fills only LicenseState and LicenseMessage, so every other value
 * keeps its default (empty strings, zero counts, DateTime.MinValue dates, false flags).
 */
using System;

namespace ALVORIA.CrmDataProvider.Licensing
{
    /// <summary>
    /// The answer of a licence check: the state of the licence, the user's access and what was
    /// granted.
    /// </summary>
    public class LicenseResult
    {
        public enum eLicenseStates
        {
            NoLicenseFound = 0,
            Trialing,
            AllowByActivation,
            DenyByExpiration,
            Expired
        }

        public enum eUserAccessStatus
        {
            Unknown = 0,
            WaitingForLicense,
            Granted,
            Denied
        }

        /// <summary>
        /// LicenseState starts as NoLicenseFound and UserAccessState as Unknown, since both are the
        /// 0 member of their enum, until a caller sets them.
        /// </summary>
        public eLicenseStates LicenseState { get; set; }
        public eUserAccessStatus UserAccessState { get; set; }
        public string LicenseMessage { get; set; } = string.Empty;
        public string LicenseModellDescription { get; set; } = string.Empty;
        public string GrantedLicensedBU { get; set; } = string.Empty;
        public int GrantedLicences { get; set; }
        public int GrantedPerUserLicences { get; set; }
        public DateTime LicenseExpirationDate { get; set; }
        public bool LicenseExpired { get; set; }
        public DateTime MaintainanceExpirationDate { get; set; }
        public bool MaintainanceExpired { get; set; }
    }
}

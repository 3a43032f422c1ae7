/*
 * Builds request addresses under the site users collection, either to look up one user by email or
 * login, or to filter the collection by a column. The constructor registers four filterable
 * columns with their value types in the base ColumnMap. The action overload fills the template's
 * two slots with an action segment and a second segment that stays empty. The filter overloads
 * pass no slots and hand SiteUsersEndpointFilter items to the base.
 */
using System;
using System.Collections.Generic;
using SharepointRESTAPI.Sharepoint.Filter;

namespace SharepointRESTAPI.Sharepoint.EndPoints
{
    public class SiteUsersEndpoint : EndPointBase
    {
        public enum eActions
        {
            None,
            getbyemail,
            getbylogin
        }

        /// <summary>
        /// A member added here is not registered in ColumnMap unless the constructor also adds it.
        /// </summary>
        public enum eColumns
        {
            LoginName,
            Email,
            IsSiteAdmin,
            Title
        }


        /// <summary>
        /// These names include "Id", which is absent from eColumns and ColumnMap.
        /// </summary>
        private List<string> kv = new List<string>() { "LoginName", "Email", "Id", "Title", "IsSiteAdmin" };

        public SiteUsersEndpoint(SharepointBase inSPBase)
            : base("SiteUsers{0}{1}", inSPBase)
        {
            // Each filterable column is registered with its value type; IsSiteAdmin is bool.
            base.ColumnMap.Add(eColumns.LoginName, typeof(string));
            base.ColumnMap.Add(eColumns.Email, typeof(string));
            base.ColumnMap.Add(eColumns.IsSiteAdmin, typeof(bool));
            base.ColumnMap.Add(eColumns.Title, typeof(string));
        }

        protected override List<string> SelectColumns
        {
            get
            {
                return null;
            }
        }



        public string FilteredQuery(eActions eAction, string inUserEmail = null)
        {
            string odatastring = string.Empty;
            // getbyemail inserts the email as given. getbylogin first passes it through
            // FormatLoginName, then percent-encodes the result, so a "#" becomes "%23" and a "|"
            // becomes "%7C".
            string actionstring = "/" + eAction.ToString();
            if (eAction == eActions.None)
                actionstring = string.Empty;
            else if (eAction == eActions.getbyemail)
                actionstring = "/" + string.Format("getbyemail('{0}')", inUserEmail);
            else if (eAction == eActions.getbylogin)
                actionstring = "/" + string.Format("getbylogin('{0}')", Uri.EscapeDataString(_sharepointBase.FormatLoginName(inUserEmail)));

            // odatastring stays empty, so the second segment contributes nothing.
            return base.FilteredQuery(new object[] { actionstring, odatastring }, null, false, false, FilterItemBase.eFilterConcatinator.or);
        }


        public virtual string FilteredQuery(List<SiteUsersEndpointFilter> inFilter, FilterItemBase.eFilterConcatinator eFilterOperator = FilterItemBase.eFilterConcatinator.or)
        {
            // No path segments; only the filter list and operator shape the query.
            return base.FilteredQuery(null, inFilter, true, true, eFilterOperator);
        }

        /// <summary>
        /// Builds a single filter from one column and value, using SiteUsersEndpointFilter as the
        /// filter type and no slot values, as in the list overload.
        /// </summary>
        public virtual string FilteredQuery(Enum inFilterColumn, object inValue, FilterItemBase.eFilterConcatinator eFilterOperator = FilterItemBase.eFilterConcatinator.or)
        {
            return FilteredQuery(null, typeof(SiteUsersEndpointFilter), inFilterColumn, inValue, true, true, eFilterOperator);
        }
    }
}

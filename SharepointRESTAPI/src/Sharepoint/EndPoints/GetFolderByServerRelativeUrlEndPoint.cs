/*
 * Builds request addresses for one folder located by its server-relative path, optionally followed
 * by an action such as listing its files or subfolders, breaking permission inheritance or adding
 * a role assignment. The constructor gives the base a template with two slots, and FilteredQuery
 * fills slot {0} with the path and slot {1} with the action text, passing no filters.
 */
using System.Collections.Generic;
using SharepointRESTAPI.Sharepoint.Filter;

namespace SharepointRESTAPI.Sharepoint.EndPoints
{
    public class GetFolderByServerRelativeUrlEndPoint : EndPointBase
    {

        public enum eActions
        {
            None,
            ListItemAllFields,
            Files,
            Folders,
            /// <summary>
            /// These last two names are not sent as written: FilteredQuery replaces each with a
            /// fixed call carrying arguments.
            /// </summary>
            breakroleinheritance,
            addroleassignment
        }

        public GetFolderByServerRelativeUrlEndPoint(SharepointBase inSPBase)
            : base("GetFolderByServerRelativeUrl('{0}'){1}", inSPBase)
        {

        }

        protected override List<string> SelectColumns
        {
            get
            {
                return null;
            }
        }


        /// <summary>
        /// inPrincipalId and inRoleId are read with .Value only for addroleassignment, and throw
        /// InvalidOperationException there if null.
        /// </summary>
        public string FilteredQuery(eActions eAction, string inPath,int? inPrincipalId=null,int? inRoleId=null)
        {

            // Other actions keep this default; for example, Files becomes "/Files" in slot {1},
            // and None becomes an empty string.
            string actionstring = "/" + eAction.ToString();
            if (eAction == eActions.None)
                actionstring = string.Empty;
            else if (eAction == eActions.breakroleinheritance)
                actionstring = "/breakroleinheritance(copyroleassignments=false, clearsubscopes=true)";
            else if (eAction == eActions.addroleassignment)
                actionstring = string.Format("/addroleassignment(principalid={0},roleDefId={1})", inPrincipalId.Value, inRoleId.Value);

            // Path comes first, then the action, in the order the base formats them.
            return base.FilteredQuery(new object[] { inPath, actionstring }, null, false, false, FilterItemBase.eFilterConcatinator.or);
        }
    }
}

/*
 * Builds the address of the role definitions collection from the "roledefinitions{0}" template,
 * with an optional action segment. There are no filters and no column list.
 */
using System.Collections.Generic;
using SharepointRESTAPI.Sharepoint.Filter;

namespace SharepointRESTAPI.Sharepoint.EndPoints
{
    public class RoleDefinitionsEndPoint : EndPointBase
    {
        public enum eActions
        {
            None
        }
        public RoleDefinitionsEndPoint(SharepointBase inSPBase)
            : base("roledefinitions{0}", inSPBase)
        {

        }

        protected override List<string> SelectColumns
        {
            get
            {
                return null;
            }
        }


        public string FilteredQuery(eActions eAction)
        {
            // The action name is added after a slash. None is the enum's only member, and it
            // clears the segment, so the result is plain "roledefinitions".
            string actionstring = "/" + eAction.ToString();
            if (eAction == eActions.None)
                actionstring = string.Empty;
            return base.FilteredQuery(new object[] { actionstring}, null, false,false,FilterItemBase.eFilterConcatinator.or);
        }


    }
}

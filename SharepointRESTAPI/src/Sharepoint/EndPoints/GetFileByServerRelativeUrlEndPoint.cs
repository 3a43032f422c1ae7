/*
 * Builds the address of a single file, found by its server-relative path, with an optional action
 * after it. The constructor stores a three-slot template. FilteredQuery fills the slots with the
 * path, the action segment and any extra check-in parameter, then passes them to the base query
 * builder. That call uses no filters and no column list.
 */
using System.Collections.Generic;
using SharepointRESTAPI.Sharepoint.Filter;

namespace SharepointRESTAPI.Sharepoint.EndPoints
{
    public class GetFileByServerRelativeUrlEndPoint : EndPointBase
    {

        public enum eActions
        {
            None,
            Checkout,
            CheckIn,
            ListItemAllFields,
            OpenBinaryStream,
            LockedByUser
        }

        public enum eCheckInType
        {
            Minor,
            Major,
            NoIncrement
        }

        public GetFileByServerRelativeUrlEndPoint(SharepointBase inSPBase)
            : base("GetFileByServerRelativeUrl('{0}'){1}{2}", inSPBase)
        {

        }

        protected override List<string> SelectColumns
        {
            get
            {
                return null;
            }
        }



        public string FilteredQuery(eActions eAction, string inPath,eCheckInType inCheckinType=eCheckInType.NoIncrement,string inCheckinComment= "checkin by docsync.example")
        {
            string additionalParameterCheckin = string.Empty;
            // The enum member's name becomes the path segment. For example, Checkout gives
            // "/Checkout".
            string actionstring = "/" + eAction.ToString();
            // None clears the segment, so the result ends at "GetFileByServerRelativeUrl('path')".
            if (eAction == eActions.None)
                actionstring = string.Empty;
            else if (eAction == eActions.CheckIn)
            {
                // The check-in type is sent as its integer value. For example, Major gives
                // "/CheckIn?checkintype=1", and the default NoIncrement gives 2.
                actionstring = string.Format("/CheckIn?checkintype={0}", ((int)inCheckinType).ToString());
                // Passed as a separate segment after the action; it begins with "&", since the
                // action already holds "?checkintype=", so the address carries one "?" mark. The
                // comment is not escaped.
                additionalParameterCheckin = string.Format("&comment='{0}'", inCheckinComment);
            }

            return base.FilteredQuery(new object[] { inPath, actionstring, additionalParameterCheckin }, null, false, false, FilterItemBase.eFilterConcatinator.or);
        }

    }
}

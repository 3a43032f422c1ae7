/*
 * Builds request strings for a folders resource. The constructor gives the base class the fixed
 * template "Folders". FilteredQuery formats that template with no arguments and no filters.
 * CreateFolderPayLoad builds the JSON body that describes a new folder. SelectColumns returns
 * null, so the base receives no column list.
 */
using System.Collections.Generic;
using SharepointRESTAPI.Sharepoint.Filter;

namespace SharepointRESTAPI.Sharepoint.EndPoints
{
    public class FoldersEndpoint : EndPointBase
    {

        public enum eActions
        {
            None,
            ListItemAllFields
        }

        public FoldersEndpoint(SharepointBase inSPBase)
            : base("Folders", inSPBase)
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
        /// Doubled braces are literal braces in string.Format. Single quotes in the folder name
        /// are escaped before it is inserted into the JSON string.
        /// </summary>
        public static string CreateFolderPayLoad(string inFolderName,bool includeMetaData=false)
        {
            // A null name skips escaping, and string.Format then inserts an empty string for it.
            // For example, Bob's becomes Bob\'s.
            if (inFolderName != null)
                inFolderName = inFolderName.Replace("'", "\\'");
            // When includeMetaData is true, the body also carries a fixed Description property.
            if(includeMetaData==false)
                return string.Format("{{ '__metadata': {{ 'type': 'SP.Folder' }}, 'ServerRelativeUrl': '{0}' }}", inFolderName);
            else
                return string.Format("{{'__metadata':{{'type':'SP.Folder'}},'ServerRelativeUrl': '{0}' ,'Description':'test'}}", inFolderName);
        }

        public string FilteredQuery()
        {
            return base.FilteredQuery(null, null, false,false,FilterItemBase.eFilterConcatinator.or);
        }

    }
}

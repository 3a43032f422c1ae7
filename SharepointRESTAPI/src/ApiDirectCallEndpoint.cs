/*
 * Builds the URI for calling a folder's file collection directly, for example to upload a file by
 * name with overwrite. The action text and the folder name fill the base template. Select and
 * filter are switched off, so the result is the bare endpoint URI.
 */
using System.Collections.Generic;

namespace SharepointRESTAPI
{
    using Sharepoint.EndPoints;
    using Sharepoint.Filter;

    namespace Sharepoint.EndPoints
    {
        public class ApiDirectCallEndpoint : EndPointBase
        {
            /// <summary>
            /// The endpoint template takes the action as {0} and the folder (first option) as {1}.
            /// </summary>
            public ApiDirectCallEndpoint(SharepointBase inSPBase) : base("GetFolderByServerRelativeUrl('{1}')/Files{0}", inSPBase) { }

            public enum eActions { None, UploadFile }

            protected override List<string> SelectColumns
            {
                get
                {
                    return null;
                }
            }

            public string FilteredQuery(eActions eAction, params string[] inOptions)
            {
                string _eAction = @"/_api/web" + eAction.ToString();
                if (eAction == eActions.None) _eAction = string.Empty;
                else if (eAction == eActions.UploadFile)
                {
                    // The file name comes from inOptions[1] and the folder from inOptions[0]
                    // below, so an upload needs two options. Example: ("Docs", "a.txt") gives
                    // GetFolderByServerRelativeUrl('Docs')/Files/add( overwrite = True, url =
                    // 'a.txt') under the web prefix.
                    _eAction = string.Format(@"/add( overwrite = True, url = '{1}')", inOptions);
                }

                return base.FilteredQuery(new object[] {_eAction, inOptions?[0] }, inFilters: null, supportsSelect: false, supportsFilter: false);

            }

        }
    }
}

using System.Collections.Generic;

using SPExtras;

namespace SharepointRESTAPI
{
    using Sharepoint.EndPoints;
    using Sharepoint.Filter;

    namespace Sharepoint.EndPoints
    {
        public class ApiDirectCallEndpoint : EndPointBase
        {
            /// <summary>
            /// The endpoint template is fixed as "contextinfo" and has no format placeholders.
            /// </summary>
            public ApiDirectCallEndpoint(SharepointBase inSPBase) : base("contextinfo", inSPBase) { }

            public enum eActions { None, UploadFile }

            protected override List<string> SelectColumns
            {
                get
                {
                    // No extra columns; SelectExpression then uses only the ColumnMap keys.
                    return null;
                }
            }

            public string FilteredQuery(eActions eAction, string[] inOptions = null)
            {
                string _eAction = @"/_api/web" + eAction.ToString();
                // None sends the bare endpoint parameter as an empty string.
                if (eAction == eActions.None) _eAction = string.Empty;
                else if (eAction == eActions.UploadFile)
                {
                    _eAction = string.Format(@"/add( overwrite = True, url = '{0}')", inOptions);
                }

                // Select and filter are turned off, so the result is always the endpoint address
                // alone.
                return base.FilteredQuery(new object[] {_eAction }, inFilters: null, supportsSelect: false, supportsFilter: false);

            }

        }
    }
}

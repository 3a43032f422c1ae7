using System;
using System.Collections.Generic;
using System.Globalization;

namespace ALVORIA.CrmDataProvider.Helper
{
    /// <summary>
    /// The CRM's record lookup page, shown in an embedded browser; after the user picks, the
    /// page's returnValue holds the chosen records.
    /// </summary>
    public class CRMSearchDialogWrapper
    {
        public class SearchResult
        {
            public Guid Id { get; set; }
            public int ObjectTypeCode { get; set; }
            public string ObjectTypeName { get; set; }
            public string Name { get; set; }
        }

        public CRMSearchDialogWrapper(string serverName)
        {
            Url = serverName + "/_controls/lookup/lookupinfo.aspx?LookupStyle=single&browse=0&objecttypes=1,2,4";
        }

        /// <summary>
        /// The address the browser is to show.
        /// </summary>
        public string Url { get; }

        private const string SelectionScript =
            "(function(){var r=window.returnValue,s='';if(r&&r.items)for(var i=0;i<r.items.length;i++){var t=r.items[i];" +
            "s+=t.id+'\\t'+t.type+'\\t'+(t.typename||'')+'\\t'+(t.name||'')+'\\n';}return s;})()";

        /// <summary>
        /// The records chosen on the page the browser shows (through its InvokeScript).
        /// </summary>
        public List<SearchResult> GetSelectedRecords(object browser)
        {
            var results = new List<SearchResult>();
            var invoke = browser?.GetType().GetMethod("InvokeScript", new[] { typeof(string), typeof(object[]) });
            var text = invoke?.Invoke(browser, new object[] { "eval", new object[] { SelectionScript } }) as string;
            foreach (var line in (text ?? string.Empty).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = line.Split('\t');
                if (parts.Length < 4 || !Guid.TryParse(parts[0], out var id)) continue;
                int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var code);
                results.Add(new SearchResult { Id = id, ObjectTypeCode = code, ObjectTypeName = parts[2], Name = parts[3] });
            }
            return results;
        }
    }
}

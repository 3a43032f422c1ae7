using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Newtonsoft.Json;
using SharepointRESTAPI.JSON;
using SharepointRESTAPI.JSON.Sharepoint;

namespace SharepointRESTAPI.DataObjects
{
    /// <summary>
    /// A list or document library of the site, with the addresses (below the web's REST root) of
    /// its items and fields.
    /// </summary>
    public class SharepointList : DataObjectBase
    {
        public SharepointList(SharepointBase inDataHandler, JSONBase inJson, DataObjectBase inParent) : base(inDataHandler, inJson, inParent) { }

        public JSONBase Json { get { return _Json; } }

        private JSONList List { get { return (JSONList)_Json; } }

        public override string Id { get { return List.Id; } }

        public override string SchemaName { get { return List.EntityTypeName; } }

        public override string DisplayName { get { return List.Title; } }

        public int BaseTemplate { get { return List.BaseTemplate; } }

        public bool Hidden { get { return List.Hidden; } }

        public bool EnableVersioning { get { return List.EnableVersioning; } }

        public bool ForceCheckout { get { return List.ForceCheckout; } }

        /// <summary>
        /// The library's address below the site ("/Shared Documents"), read from its entity type
        /// name.
        /// </summary>
        public string FriendlyListUri { get { return "/" + XmlConvert.DecodeName(List.EntityTypeName); } }

        public string ListItemUri(JSONListItemAllFields inItem) { return $"Lists(guid'{Id}')/items({inItem.Id})"; }

        public string FieldMetadataUri() { return $"Lists(guid'{Id}')/Fields"; }

        public string FieldMetadataItemByType(string inInternalName) { return FieldMetadataUri() + $"?$filter=InternalName eq '{inInternalName}'"; }

        /// <summary>
        /// Form values that set the given fields of an item.
        /// </summary>
        public string ListItemPayLoad(Dictionary<string, object> inAttributes)
        {
            return JsonConvert.SerializeObject(new { formValues = inAttributes.Select(a => new { FieldName = a.Key, FieldValue = a.Value?.ToString() }), bNewDocumentUpdate = false });
        }

        public string ListItemPayLoad(string inUserEmail)
        {
            return ListItemPayLoad(new Dictionary<string, object> { { "Author", NameOfField(inUserEmail) } });
        }

        /// <summary>
        /// A people-field value naming the given user.
        /// </summary>
        public string NameOfField(string inUserLogin)
        {
            return JsonConvert.SerializeObject(new[] { new { Key = _dataHandler.FormatLoginName(inUserLogin) } });
        }
    }
}

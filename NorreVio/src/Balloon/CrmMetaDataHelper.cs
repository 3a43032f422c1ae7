/*
 * Converts CRM metadata objects into call model items that a WPF list can bind to.
 * WrappCrmDataList maps each list element through WrappCrmDataObject. For a CrmMetaDataObject item
 * that method builds a CallModelCrmData, copies the identity, entity type, URL, type code, type
 * name and values, and subscribes the new model to the entity's RelatedCasesChanged event. Any
 * other non-null item becomes a plain CallModelBase carrying only the ID and primary name.
 */
namespace NorreVio.Balloon {
    using NorreVio.Classes;
    using NorreVio.Models;
    using System.Collections.Generic;

    public class CrmMetaDataHelper {
        /// <summary>
        /// Method to wrapp the CrmMetaDadaObjectLIst to an ListView WPF usable list.
        /// </summary>
        /// <param name="list">The list with CrmMetaDataObjects.</param>
        /// <returns></returns>
        public static CallModelDataList WrappCrmDataList(List<BaseMetaDataObject> list) {
            // A null input gives a null result rather than an empty list, and an empty input gives
            // an empty list.
            CallModelDataList retList = null;
            if (list != null) {
                retList = new CallModelDataList();
                list.ForEach(item => {
                    // A null element adds a null entry, because WrappCrmDataObject returns null
                    // for it.
                    retList.Add(WrappCrmDataObject(item));
                });
            }
            return retList;
        }

        /// <summary>
        /// Pairs names with values by index, so names [a, b, a] with values [1, 2, 3] give {a: 1,
        /// b: 2}, because a repeated name keeps its first value. If the two counts differ, the
        /// result is empty.
        /// </summary>
        private static Dictionary<string, string> getCrmValues(CrmMetaDataObject baseMetaDataObject) {
            Dictionary<string, string> result = new Dictionary<string, string>();
            if (baseMetaDataObject.ValueListArray.Count == baseMetaDataObject.ValueNameListArray.Count) {
                for (int i = 0; i < baseMetaDataObject.ValueNameListArray.Count; i++) {
                    if (!result.ContainsKey(baseMetaDataObject.ValueNameListArray[i].ToString()))
                        result.Add(  baseMetaDataObject.ValueNameListArray[i].ToString(),
                            baseMetaDataObject.ValueListArray[i].ToString());
                }
            }
            return result;
        }

        public static CallModelBase WrappCrmDataObject(BaseMetaDataObject item) {
            CallModelBase result = null;
            var entity = item as CrmMetaDataObject;
            if (entity != null) {
                CallModelCrmData retObject = new CallModelCrmData();
                retObject.ID = item.EntityGuid;
                retObject.PrimaryName = item.PrimaryValue;

                // Each known icon ID maps to the enum member of the same name, and any other value
                // falls to custom.
                switch (entity.CrmIconID) {
                    case CrmMetaDataObject.eCrmIconID.account:
                        retObject.CrmEntityType = CallModelCrmData.CrmEntityTypeEnum.account;
                        break;
                    case CrmMetaDataObject.eCrmIconID.contact:
                        retObject.CrmEntityType = CallModelCrmData.CrmEntityTypeEnum.contact;
                        break;
                    case CrmMetaDataObject.eCrmIconID.phonecall:
                        retObject.CrmEntityType = CallModelCrmData.CrmEntityTypeEnum.phonecall;
                        break;
                    case CrmMetaDataObject.eCrmIconID.lead:
                        retObject.CrmEntityType = CallModelCrmData.CrmEntityTypeEnum.lead;
                        break;
                    case CrmMetaDataObject.eCrmIconID.custom:
                        retObject.CrmEntityType = CallModelCrmData.CrmEntityTypeEnum.custom;
                        break;
                    default:
                        retObject.CrmEntityType = CallModelCrmData.CrmEntityTypeEnum.custom;
                        break;
                }
                retObject.CrmUrl = entity.CrmUrl;
                retObject.EntityObjectTypeCode = entity.EntityObjectTypeCode;
                retObject.EntityObjectTypeName = entity.EntityObjectTypeName;
                retObject.CrmValues = entity.CrmValues;
                // BaseCrmValues is assigned the same value as CrmValues.
                retObject.BaseCrmValues = retObject.CrmValues;

                System.EventHandler crmMetaDataObjectRelatedCasesChanged = new System.EventHandler(retObject.CrmMetaDataObjectRelatedCasesChanged);
                // Each call adds a new subscription, so wrapping the same entity twice attaches
                // two wrappers, and the entity keeps a reference to each of them.
                entity.RelatedCasesChanged += crmMetaDataObjectRelatedCasesChanged;

                result = retObject;
            }
            else {
                // A null item yields null.
                if (item != null) {
                    result = new CallModelBase();
                    result.ID = item.EntityGuid;
                    result.PrimaryName = item.PrimaryValue;
                }
            }
            return result;
        }
    }
}

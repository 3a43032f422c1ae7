/*
 * Builds Dynamics CRM records (leads, accounts, contacts, phone number records, phone calls,
 * letters, chat sessions, cases, notes, export rows and file notes) for the telephony client, and
 * opens CRM pages in a browser. Every create method sends one Entity to
 * UIController.Instance.ManagedConnection.CrmCommunicator. Several of them read shared settings on
 * the UIController singleton, above all MaskPhoneNumbers and the cached CrmUserObject. Some
 * methods swallow failures and return Guid.Empty, some wrap them in CustomException, and some let
 * them reach the caller. The browser path first runs the popup filters on the active call, then
 * checks the URL is http or https, then starts a process. The rest are small phone number and
 * string helpers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using Hardcodet.Wpf.TaskbarNotification;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Client;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.Helper;
using ALVORIA.CrmDataProvider.MetaData;
using ALVORIA.CrmDataProvider.PerfectCoding;
using NorreVio.Classes;
using NorreVio.Controller;
using NorreVio.Models;
using NorreVio.Windows;
using System.Threading;
using System.Reflection;
using System.IO;

namespace NorreVio.Helper
{
    public partial class ControllerHelper
    {
        public static string AlternativeUrlProcessing(string entityID, string number, string entityGUID,
          string entityTypeCode, string initialCallerInfo, string direction)
        {
            return null;
        }

        /// <summary>
        /// Creates a lead holding either the caller's number or, in masked mode, only owner data.
        /// Any exception from the user lookup or from Create is swallowed, so a Guid.Empty result
        /// is the only sign of failure.
        /// </summary>
        public static Guid CreateNewLeadEntity(string newPhoneNumber, string fieldname = "telephone1")
        {
            // Starts as the default Guid, which is Guid.Empty, and stays so unless Create returns
            // a new id.
            var insertedGuid = new Guid();
            try
            {
                var newItem = new Entity("lead");
                // In masked mode the phone number is never written to the lead. The lead gets an
                // owner and the Windows account name instead.
                if (UIController.Instance.MaskPhoneNumbers)
                {
                    var currentCrmUser = WindowsIdentity.GetCurrent().Name;

                    // The CRM user is looked up once and cached on the shared UIController. Every
                    // later masked create in this class reuses the cached object, whichever record
                    // type it creates.
                    if (UIController.Instance.CrmUserObject == null)
                        UIController.Instance.CrmUserObject = CrmHelper.GetCRMUser(currentCrmUser);

                    // ownerid is sent only when the lookup found a user with a real id. Otherwise
                    // the request carries no ownerid at all.
                    if (UIController.Instance.CrmUserObject != null &&
                        UIController.Instance.CrmUserObject.ID != Guid.Empty)
                    {
                        var ownerID = new EntityReference("systemuser", UIController.Instance.CrmUserObject.ID);
                        newItem.Attributes.Add("ownerid", ownerID);
                    }
                    // new_phonenumbers receives the Windows account name, not a number. This marks
                    // who created the masked record.
                    newItem.Attributes.Add("new_phonenumbers", WindowsIdentity.GetCurrent().Name);
                }
                else
                    newItem.Attributes.Add(fieldname, newPhoneNumber);

                // Without masking, the number goes into the field named by fieldname, which
                // defaults to telephone1.
                insertedGuid = UIController.Instance.ManagedConnection.CrmCommunicator.Create(newItem);
            }
            catch
            {
                //no-op
            }
            return insertedGuid;
        }

        /// <summary>
        /// Same steps as CreateNewLeadEntity, for an account record. Failures are swallowed and
        /// return Guid.Empty.
        /// </summary>
        public static Guid CreateNewAccountEntity(string newPhoneNumber, string fieldname = "telephone1")
        {
            var insertedGuid = new Guid();
            try
            {
                var newItem = new Entity("account");
                if (UIController.Instance.MaskPhoneNumbers)
                {
                    var currentCrmUser = WindowsIdentity.GetCurrent().Name;

                    if (UIController.Instance.CrmUserObject == null)
                        UIController.Instance.CrmUserObject = CrmHelper.GetCRMUser(currentCrmUser);

                    if (UIController.Instance.CrmUserObject != null &&
                        UIController.Instance.CrmUserObject.ID != Guid.Empty)
                    {
                        var ownerID = new EntityReference("systemuser", UIController.Instance.CrmUserObject.ID);
                        newItem.Attributes.Add("ownerid", ownerID);
                    }
                    newItem.Attributes.Add("new_phonenumbers", WindowsIdentity.GetCurrent().Name);
                }
                else
                    newItem.Attributes.Add(fieldname, newPhoneNumber);

                insertedGuid = UIController.Instance.ManagedConnection.CrmCommunicator.Create(newItem);
            }
            catch
            {
                //no-op
            }
            return insertedGuid;
        }

        /// <summary>
        /// Same steps as CreateNewLeadEntity, for a contact record. The one addition is a
        /// customization branch that fills two more fields.
        /// </summary>
        public static Guid CreateNewContactEntity(string newPhoneNumber, string fieldname = "telephone1")
        {
            var insertedGuid = new Guid();
            try
            {
                var newItem = new Entity("contact");
                if (UIController.Instance.MaskPhoneNumbers)
                {
                    var currentCrmUser = WindowsIdentity.GetCurrent().Name;

                    if (UIController.Instance.CrmUserObject == null)
                        UIController.Instance.CrmUserObject = CrmHelper.GetCRMUser(currentCrmUser);

                    if (UIController.Instance.CrmUserObject != null &&
                        UIController.Instance.CrmUserObject.ID != Guid.Empty)
                    {
                        var ownerID = new EntityReference("systemuser", UIController.Instance.CrmUserObject.ID);
                        newItem.Attributes.Add("ownerid", ownerID);
                    }
                    newItem.Attributes.Add("new_phonenumbers", WindowsIdentity.GetCurrent().Name);
                }
                else
                {
                    newItem.Attributes.Add(fieldname, newPhoneNumber);

                    // Only the unmasked path reaches this branch. When IsObnoNixCustomization is
                    // on, jobtitle and lastname get the fixed text shown.
                    if (UIController.Instance.IsObnoNixCustomization)
                    {
                        newItem.Attributes.Add("jobtitle", "iUi");
                        newItem.Attributes.Add("lastname", "iUi");
                    }
                }
                insertedGuid = UIController.Instance.ManagedConnection.CrmCommunicator.Create(newItem);
            }
            catch
            {
                //no-op
            }
            return insertedGuid;
        }

        /// <summary>
        /// Creates the per-entity phone number child record and links it to its parent contact,
        /// account or lead by pID. Unlike the create methods above, failures reach the caller here.
        /// </summary>
        public static Guid CreateNewPhoneNumberEntity(string pNewphonenumber, Guid pID, string pEntityName)
        {
            var newGuid = new Guid();
            Entity phonenumberEntity = null;
            // The parent type selects the child entity: contact to cf_contactphonenumber, account
            // to cf_accountphonenumber, lead to cf_leadphonenumber. The match is exact and
            // case-sensitive.
            if (pEntityName.Equals("contact"))
                phonenumberEntity = new Entity("cf_contactphonenumber");
            else if (pEntityName.Equals("account"))
                phonenumberEntity = new Entity("cf_accountphonenumber");
            else if (pEntityName.Equals("lead"))
                phonenumberEntity = new Entity("cf_leadphonenumber");

            // Any other parent type, for example "Contact" with a capital C, stops the method here
            // before anything is sent.
            if ( phonenumberEntity == null )
                throw new CustomException(1307982, "Bad entity value for creating new phone number.");

            phonenumberEntity.Attributes.Add("cf_phonenumber", pNewphonenumber);
            // Masked mode also stamps the Windows account name, but the full number is still
            // stored in cf_phonenumber.
            if (UIController.Instance.MaskPhoneNumbers)
                phonenumberEntity.Attributes.Add("new_phonenumbers", WindowsIdentity.GetCurrent().Name);

            // The owner is the user of the open CRM connection, not the cached CrmUserObject used
            // by the masked create methods.
            phonenumberEntity.Attributes.Add("ownerid", new EntityReference("systemuser", UIController.Instance.ManagedConnection.CrmCommunicator.GetCurrentCrmUser().UserId));

            // Exactly one of these three lookups gets set, the one matching the entity type chosen
            // above.
            if (pEntityName.Equals("contact"))
                phonenumberEntity.Attributes.Add("cf_contactid", new EntityReference(pEntityName, pID));

            if (pEntityName.Equals("account"))
                phonenumberEntity.Attributes.Add("cf_accountid", new EntityReference(pEntityName, pID));

            if (pEntityName.Equals("lead"))
                phonenumberEntity.Attributes.Add("cf_leadid", new EntityReference(pEntityName, pID));

            // Every new phone number record starts with the status reason held in the UIController
            // setting IxnoRix_UnknownStatus.
            phonenumberEntity.Attributes.Add("cf_statusreason", new OptionSetValue(UIController.Instance.IxnoRix_UnknownStatus));
            // cf_lastcall is the local clock time, not converted to UTC.
            phonenumberEntity.Attributes.Add("cf_lastcall", DateTime.Now);
            // cf_phone keeps only the last three characters: "0301234567" gives "567". A number
            // shorter than three characters throws ArgumentOutOfRangeException here, outside the
            // try, so it reaches the caller unwrapped.
            phonenumberEntity.Attributes.Add("cf_phone", pNewphonenumber.Substring(pNewphonenumber.Length - 3));
            // A failed Create is logged in debug mode and rethrown as CustomException with the
            // same code as the bad-type error. The original message goes to the debug log only.
            try
            {
                var returnGuid = UIController.Instance.ManagedConnection.CrmCommunicator.Create(phonenumberEntity);
                newGuid = returnGuid;
            }
            catch (Exception ex)
            {
                if (UIController.Instance.DebugMode)
                    UIController.Instance.DebugMsg("Exception on create the specific entity: " + ex.Message);
                throw new CustomException(1307982, "Error while creating new specific entity  of type " + pEntityName);
            }
            return newGuid;
        }

        /// <summary>
        /// Creates a new_chatsession activity whose participants are the given contacts, accounts
        /// and leads. Every failure, including the CustomException thrown inside, is caught by the
        /// outer handler, logged in debug mode, and turned into Guid.Empty.
        /// </summary>
        public static Guid CreateChatActivity(string inSubject, string inDescription, string inID,
           List<CrmMetaDataObject> ContactsData, bool inIsOutgoingCall)
        {
            if (UIController.Instance.DebugMode)
                UIController.Instance.DebugMsg("Creating  chat activitity Activity after Handle Queue.");

            Entity activity = null;
            try
            {
                var fax = new Entity("new_chatsession");
                activity = fax;

                if (activity == null)
                    throw new CustomException(1307981, "Chat could not be created in CRM.");

                activity.Attributes.Add("subject", inSubject);
                activity.Attributes.Add("description", inDescription);

                // The call ID is capped at 45 characters.
                if (inID != null && inID.Length > 45)
                {
                    var shortInID = inID.Substring(0, 45);
                    inID = shortInID;
                }

                activity.Attributes.Add("new_callguid", inID);

                // new_direction gets this fixed option value for every chat session created here.
                var state = new OptionSetValue(100000000);

                activity.Attributes.Add("new_direction", state);

                if (UIController.Instance.DebugMode)
                    UIController.Instance.DebugMsg("Chat state completed.");

                // The owner is the user of the open CRM connection.
                activity.Attributes.Add("ownerid", new EntityReference("systemuser", UIController.Instance.ManagedConnection.CrmCommunicator.GetCurrentCrmUser().UserId));

                var ap = new EntityCollection();
                ap.EntityName = "activityparty";

                var contact = new Entity("activityparty");
                contact.Attributes.Add("partyid", new EntityReference("systemuser", UIController.Instance.ManagedConnection.CrmCommunicator.GetCurrentCrmUser().UserId));

                ap.Entities.Add(contact);

                EntityCollection or = new EntityCollection();
                or.EntityName = "activityparty";
                // A null or empty list leaves the participant collection empty. Only entries whose
                // type is exactly contact, account or lead become activity parties; any other type
                // is skipped.
                if (ContactsData != null)
                {
                    if (ContactsData.Count > 0)
                    {
                        foreach (CrmMetaDataObject HelperContact in ContactsData)
                        {
                            if (HelperContact.EntityObjectTypeName.Equals("contact") ||
                                HelperContact.EntityObjectTypeName.Equals("account") ||
                                HelperContact.EntityObjectTypeName.Equals("lead"))
                            {
                                contact = new Entity("activityparty");
                                contact.Attributes.Add("partyid",
                                    new EntityReference(HelperContact.EntityObjectTypeName,
                                        HelperContact.EntityGuid));
                                or.Entities.Add(contact);
                            }
                        }
                    }
                }

                // The participants are stored as an EntityCollection of activityparty records in
                // participatingcontactids.
                activity.Attributes.Add("participatingcontactids", or);

                if (UIController.Instance.DebugMode)
                    UIController.Instance.DebugMsg("Creating call.");

                var insertedGuid = new Guid();
                // A failed Create becomes CustomException 1307981. The outer catch below then
                // turns it into Guid.Empty, so callers never see the exception.
                try
                {
                    insertedGuid = UIController.Instance.ManagedConnection.CrmCommunicator.Create(activity);
                }
                catch (Exception exc)
                {
                    if (UIController.Instance.DebugMode)
                        UIController.Instance.DebugMsg("Could not creat chat session!\n" + exc.Message);
                    throw new CustomException(1307981, "Chat session could not be created in CRM.");
                }

                if (UIController.Instance.DebugMode)
                    UIController.Instance.DebugMsg("Activity was created  successfully, result: " +
                                                   insertedGuid.ToString());
                return insertedGuid;
            }
            catch (Exception x)
            {
                if (UIController.Instance.DebugMode)
                    UIController.Instance.DebugMsg("Create chat session has failed. Exception info: " + x.Message +
                                                   ". StackTrace: " + x.StackTrace);
            }

            if (UIController.Instance.DebugMode)
                UIController.Instance.DebugMsg("Activity could not be created.");
            return Guid.Empty;
        }

        /// <summary>
        /// Creates a letter activity between the current CRM user and the given contacts, accounts
        /// and leads. Any exception is logged in debug mode and returns Guid.Empty.
        /// </summary>
        public static Guid CreateLetterActivity(string inSubject, string inDescription,
            List<CrmMetaDataObject> ContactsData, string RegardingGUID, string RegardingType, bool inIsOutgoingCall)
        {
            if (UIController.Instance.DebugMode)
                UIController.Instance.DebugMsg("Creating  Letter Activity after Handle Queue.");

            try
            {
                if (UIController.Instance.DebugMode)
                    UIController.Instance.DebugMsg("Setting contact details.");

                var activity = new Entity("letter");

                activity.Attributes.Add("subject", inSubject);
                activity.Attributes.Add("description", inDescription);

                if (UIController.Instance.DebugMode)
                    UIController.Instance.DebugMsg("Setting status completed.");

                activity.Attributes.Add("ownerid",
                    new EntityReference("systemuser",
                        UIController.Instance.ManagedConnection.CrmCommunicator.GetCurrentCrmUser().UserId));

                // ap holds the current user as the single party on the user side of the letter.
                var ap = new EntityCollection();
                ap.EntityName = "activityparty";

                var contact = new Entity("activityparty");

                contact.Attributes.Add("partyid",
                    new EntityReference("systemuser",
                        UIController.Instance.ManagedConnection.CrmCommunicator.GetCurrentCrmUser().UserId));

                ap.Entities.Add(contact);

                // or holds the remote parties. Only contact, account and lead entries are kept,
                // and a null or empty list leaves it empty.
                var or = new EntityCollection();
                or.EntityName = "activityparty";
                if (ContactsData != null && ContactsData.Count > 0)
                {
                    foreach (var HelperContact in ContactsData)
                    {
                        if (HelperContact.EntityObjectTypeName.Equals("contact") ||
                            HelperContact.EntityObjectTypeName.Equals("account") ||
                            HelperContact.EntityObjectTypeName.Equals("lead"))
                        {
                            contact = new Entity("activityparty");
                            contact.Attributes.Add("partyid",
                                new EntityReference(HelperContact.EntityObjectTypeName, HelperContact.EntityGuid));
                            or.Entities.Add(contact);
                        }
                    }
                }

                // directioncode is true for outgoing and false for incoming, which matches the
                // from/to choice below.
                if (inIsOutgoingCall)
                    activity.Attributes.Add("directioncode", true);
                else
                    activity.Attributes.Add("directioncode", false);

                // Outgoing letters go from the current user to the contacts, incoming letters from
                // the contacts to the current user.
                if (inIsOutgoingCall)
                {
                    activity.Attributes.Add("from", ap);
                    activity.Attributes.Add("to", or);
                }
                else
                {
                    activity.Attributes.Add("to", ap);
                    activity.Attributes.Add("from", or);
                }

                if (UIController.Instance.DebugMode)
                    UIController.Instance.DebugMsg("Creating Letter Activity.");

                var insertedGuid = new Guid();
                // Create runs inside the outer try, so a server error ends in the catch below and
                // the method returns Guid.Empty.
                insertedGuid = UIController.Instance.ManagedConnection.CrmCommunicator.Create(activity);

                return insertedGuid;
            }
            catch (Exception x)
            {
                if (UIController.Instance.DebugMode)
                    UIController.Instance.DebugMsg("Create Letter Activity has failed. Exception info: " + x.Message +
                                                   ". StackTrace: " + x.StackTrace);
            }

            if (UIController.Instance.DebugMode)
                UIController.Instance.DebugMsg("Activity could not be created.");
            return Guid.Empty;
        }

        /// <summary>
        /// Creates a case (incident) with Normal priority and, when given, a customer. Exceptions
        /// from metadata or Create reach the caller.
        /// </summary>
        public static Guid CreateIncidentActivity(Guid prospectID, string prospectType)
        {
            var appointment = new Entity("incident");
            // The option value for the label "Normal" is read from metadata. -1 means no matching
            // option, and then prioritycode is left out.
            var value = GetOptionSetValue("incident", "prioritycode", "Normal");
            if (value != -1)
            {
                appointment.Attributes.Add("prioritycode", new OptionSetValue(value));
            }
            if (prospectID != Guid.Empty)
            {
                // Only contact and account become the customer. Any other type, or an empty id,
                // creates the case with no customer.
                if (prospectType == "contact" || prospectType == "account")
                {
                    appointment.Attributes.Add("customerid", new EntityReference(prospectType, prospectID));
                }
            }
            return UIController.Instance.ManagedConnection.CrmCommunicator.Create(appointment);
        }

        /// <summary>
        /// Creates a note-like activity in the entity named by
        /// ServerSettingsController.ClientNotesEntityName, with a fixed subject. Exceptions reach
        /// the caller.
        /// </summary>
        public static Guid CreateCustomClientNoteActivity(Guid prospectID, string prospectType)
        {
            var appointment = new Entity(ServerSettingsController.Instance.ClientNotesEntityName);
            appointment.Attributes.Add("subject", "Log Note");

            // The option labelled "Note" of cf_activitytypecode is looked up on that configured
            // entity. -1 leaves the field out.
            var value = GetOptionSetValue(ServerSettingsController.Instance.ClientNotesEntityName,
                "cf_activitytypecode", "Note");

            if (value != -1)
                appointment.Attributes.Add("cf_activitytypecode", new OptionSetValue(value));


            if (prospectID != Guid.Empty)
            {
                // regardingobjectid is set only for a contact or account with a non-empty id.
                if (prospectType == "contact" || prospectType == "account")
                {
                    appointment.Attributes.Add("regardingobjectid", new EntityReference(prospectType, prospectID));
                }
            }

            return UIController.Instance.ManagedConnection.CrmCommunicator.Create(appointment);
        }

        /// <summary>
        /// Finds the numeric value of an option set option by its label. It returns -1 when
        /// metadata is missing or no option matches. Only the first localized label of each option
        /// is compared, and the comparison is exact and case-sensitive.
        /// </summary>
        public static int GetOptionSetValue(string entityname, string attributename, string labelValue)
        {
            if (UIController.Instance.MetaData != null)
            {
                // The guard requires metadata to be loaded and ActivityEntities to be non-empty,
                // while the search itself runs over Entities.
                if (UIController.Instance.MetaData.ActivityEntities != null &&
                    UIController.Instance.MetaData.ActivityEntities.Count > 0)
                {
                    var entity = UIController.Instance.MetaData.Entities.Where(row => row.LogicalName == entityname)
                        .FirstOrDefault();
                    if (entity != null)
                    {
                        // AttributeOnDemand fetches the attribute's metadata. The cast yields an
                        // EnumAttributeMetadata only for option-set style attributes.
                        var enumAttribute = entity.AttributeOnDemand(UIController.Instance.MetaData, attributename,
                            EntityFilters.All) as EnumAttributeMetadata;
                        var optionList = enumAttribute.OptionSet.Options;
                        // Takes the first option whose first label equals labelValue. Example:
                        // labelValue "Note" matches an option labelled "Note" and returns its
                        // Value, such as 100000001.
                        var selectedOption = optionList.Where(row => row.Label.LocalizedLabels.FirstOrDefault().Label == labelValue).FirstOrDefault();
                        if (selectedOption != null && selectedOption.Value.HasValue)
                        {
                            return selectedOption.Value.Value;
                        }
                        else
                        {
                            // Only the label "Normal" has fallbacks. The method tries "Normal
                            // (1419)" first, then "1", and returns the first one that has a value.
                            if (labelValue == "Normal")
                            {
                                OptionMetadata selectedOptionAlternative = null;
                                selectedOptionAlternative =
                                    optionList.Where(
                                        row => row.Label.LocalizedLabels.FirstOrDefault().Label == "Normal (1419)")
                                        .FirstOrDefault();
                                if (selectedOptionAlternative != null && selectedOptionAlternative.Value.HasValue)
                                {
                                    return selectedOptionAlternative.Value.Value;
                                }
                                else
                                {
                                    selectedOptionAlternative =
                                        optionList.Where(row => row.Label.LocalizedLabels.FirstOrDefault().Label == "1")
                                            .FirstOrDefault();
                                    if (selectedOptionAlternative != null && selectedOptionAlternative.Value.HasValue)
                                    {
                                        return selectedOptionAlternative.Value.Value;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // -1 tells callers such as CreateIncidentActivity to leave the field unset.
            return -1;
        }

        /// <summary>
        /// Creates an annotation attached to the given record and owned by the current CRM user.
        /// Exceptions reach the caller.
        /// </summary>
        public static Guid CreateNoteActivity(Guid prospectID, string prospectType)
        {
            var appointment = new Entity("annotation");
            // A note names its record in objectid; it has no regardingobjectid and no scheduled end.
            appointment.Attributes.Add("objectid", new EntityReference(prospectType, prospectID));
            appointment.Attributes.Add("ownerid",
                new EntityReference("systemuser",
                    UIController.Instance.ManagedConnection.CrmCommunicator.GetCurrentCrmUser().UserId));

            return UIController.Instance.ManagedConnection.CrmCommunicator.Create(appointment);
        }

        /// <summary>
        /// Creates one cf_demandeseisrs2000exports row for a call, linked to a contact when one is
        /// known. Any exception is logged through the member debugger and returns Guid.Empty.
        /// </summary>
        [MethodName("CreateNewDemandeEISEntity")]
        public static Guid CreateNewDemandeEISEntity(DateTime? pTimeOfCall, string pNumber, string pName,
            CallModelBase pAssignedContact = null, BaseMetaDataObject pAssignedDataObject = null)
        {
            // The scoped debugger exists only while debugging is active. Every use checks both
            // flags, and the finally block stops it.
            IDebugger Debug = null;
            if (Debugger.DebuggingIsActive)
                Debug = Debugger.UserDebugger.StartMemberDebugging("CreateNewDemandeEISEntity", null);
            try
            {
                if (Debugger.DebuggingIsActive && Debug != null)
                {
                    string LogMessage = "";

                    LogMessage = "Creating phone call entry ";

                    // Builds one log line that describes whichever contact source is present.
                    if (pAssignedContact != null)
                    {
                        if (pAssignedContact is CallModelCrmData)
                            LogMessage += "for " + (pAssignedContact as CallModelCrmData).EntityObjectTypeName + ". GUID: " +
                                          pAssignedContact.ID.ToString() + " | ";
                    }
                    else
                    {
                        if (pAssignedDataObject != null)
                            LogMessage += "for a datamodel representing a " + pAssignedDataObject.EntityObjectTypeName +
                                          ". GUID: " + pAssignedDataObject.EntityGuid.ToString() + " | ";
                        else
                            LogMessage += "for an undefined/assigned contact.";
                    }

                    LogMessage += ". Called number is: " + pNumber + ". Called name is: " + pName;
                    Debug.Information(LogMessage);
                }

                var myEntity = new Entity("cf_demandeseisrs2000exports");
                // pAssignedContact wins. When it is set but is not a CallModelCrmData contact, no
                // contact is linked and pAssignedDataObject is not consulted.
                if (pAssignedContact != null)
                {
                    if (pAssignedContact is CallModelCrmData &&
                        (pAssignedContact as CallModelCrmData).EntityObjectTypeName == "contact")
                    {
                        myEntity.Attributes.Add("cf_contactid",
                            new EntityReference("contact", pAssignedContact.ID));
                        myEntity.Attributes.Add("cf_contactname", pAssignedContact.PrimaryName);
                    }
                }
                else if (pAssignedDataObject != null && pAssignedDataObject.EntityObjectTypeName == "contact")
                {
                    myEntity.Attributes.Add("cf_contactid",
                        new EntityReference("contact", pAssignedDataObject.EntityGuid));
                    myEntity.Attributes.Add("cf_contactname", pAssignedDataObject.PrimaryValue);
                }

                // pTimeOfCall must have a value. A null throws InvalidOperationException here, and
                // the catch turns it into Guid.Empty.
                myEntity.Attributes.Add("cf_heureappel", pTimeOfCall.Value.ToUniversalTime());
                myEntity.Attributes.Add("cf_numeroappele", pNumber);
                // pName is only a fallback. A linked contact's name, added above, takes
                // precedence, and this check keeps Add from hitting a duplicate key.
                if (!myEntity.Attributes.ContainsKey("cf_contactname"))
                {
                    myEntity.Attributes.Add("cf_contactname", pName);
                }
                return UIController.Instance.ManagedConnection.CrmCommunicator.Create(myEntity);
            }
            catch (Exception exe)
            {
                if (Debugger.DebuggingIsActive && Debug != null)
                {
                    Debug.Error(exe);
                    for (var checkEx = exe.InnerException; checkEx != null; checkEx = checkEx.InnerException)
                        Debug.InnerError(checkEx);
                    Debug.LastException = exe;
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive && Debug != null)
                {
                    Debug.StopMemberDebugging();
                }
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Builds the encoded absolute URL that opens the annotation with id inGuid. It returns an
        /// empty string when the entity metadata has no object type code.
        /// </summary>
        public static string GetNewNoteUrlActivity(string inGuid)
        {
            // GetCustomizeableEntity must find annotation; its result is dereferenced right away.
            var Data = UIController.Instance.MetaData.GetCustomizeableEntity("annotation");
            var objTypeCode = Data.ObjectTypeCode;

            if (objTypeCode.HasValue)
            {
                var ObjTypeCode = objTypeCode.Value;

                // inGuid must be a valid GUID string, or new Guid throws FormatException. The
                // relative open URL is resolved against the managed connection and then encoded.
                return
                    Url.CreateUrlFromRelativeSource(
                            UIController.Instance.MetaData.GetRelativeEntityOpenUrlFromUrlList2011("annotation",
                                new Guid(inGuid)),
                            UIController.Instance.ManagedConnection, false)
                        .ToEncodedString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Same as GetNewNoteUrlActivity, for the new_chatsession entity.
        /// </summary>
        public static string GetChatUrlActivity(string inGuid)
        {
            var Data = UIController.Instance.MetaData.GetCustomizeableEntity("new_chatsession");
            var objTypeCode = Data.ObjectTypeCode;

            if (objTypeCode.HasValue)
            {
                var ObjTypeCode = objTypeCode.Value;

                return
                    Url.CreateUrlFromRelativeSource(
                            UIController.Instance.MetaData.GetRelativeEntityOpenUrlFromUrlList2011("new_chatsession",
                                new Guid(inGuid)),
                            UIController.Instance.ManagedConnection, false)
                        .ToEncodedString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Creates a completed phone call for masked mode only. With MaskPhoneNumbers off it
        /// creates nothing and returns Guid.Empty. Exceptions outside the owner lookup reach the
        /// caller.
        /// </summary>
        public static Guid IxnoRix_CreatePhoneCallActivity(string _phonenumber, Guid _id, string _type, string _IxnoRixRelatedPhoneNumberLookup = null)
        {
            var appointment = new Entity("phonecall");
            if (UIController.Instance.MaskPhoneNumbers)
            {
                // The subject shows only the last three characters, for example "0301234567" gives
                // "567", while cf_phone keeps the full number. _phonenumber needs at least three
                // characters, or Substring throws.
                appointment.Attributes.Add("subject", _phonenumber.Substring(_phonenumber.Length - 3));
                appointment.Attributes.Add("cf_phone", _phonenumber);
                // One timestamp, converted to UTC, serves as both the scheduled end and the actual
                // end, so the two match exactly.
                var Scheduleend = DateTime.Now;
                appointment.Attributes.Add("scheduledend", Scheduleend.ToUniversalTime());
                appointment.Attributes.Add("actualend", Scheduleend.ToUniversalTime());
                // Failures in the user lookup are logged in debug mode and ignored, so the call is
                // still created, just without this owner.
                try
                {
                    var currentCrmUser = WindowsIdentity.GetCurrent().Name;

                    if (UIController.Instance.CrmUserObject == null)
                        UIController.Instance.CrmUserObject = CrmHelper.GetCRMUser(currentCrmUser);

                    if (UIController.Instance.CrmUserObject != null && UIController.Instance.CrmUserObject.ID != Guid.Empty)
                    {
                        var ownerID = new EntityReference("systemuser", UIController.Instance.CrmUserObject.ID);
                        if (UIController.Instance.DebugMode)
                            UIController.Instance.DebugMsg("Created USER: " + ownerID.Name);
                        // Setting the indexer when ownerid is present avoids the duplicate-key
                        // error that Add would raise.
                        if (appointment.Attributes.Contains("ownerid"))
                        {
                            appointment.Attributes["ownerid"] = ownerID;
                        }
                        else
                            appointment.Attributes.Add("ownerid", ownerID);
                    }
                }
                catch (Exception ex)
                {
                    if (UIController.Instance.DebugMode)
                        UIController.Instance.DebugMsg("Created OWNER EXCEPTION: " + ex.Message + "/" + ex.StackTrace);
                    //no-op
                }
                appointment.Attributes.Add("new_phonenumbers", WindowsIdentity.GetCurrent().Name);

                // Attach party
                var entityColOptional = new EntityCollection();
                entityColOptional.EntityName = "activityparty";

                var ing = new Entity("activityparty");
                ing.Attributes.Add("partyid", new EntityReference("systemuser", UIController.Instance.ManagedConnection.CrmCommunicator.GetCurrentCrmUser().UserId));
                entityColOptional.Entities.Add(ing);

                var entityCollection = new EntityCollection();
                entityCollection.EntityName = "activityparty";

                // The remote party is accepted only for contact, account, lead or systemuser. Any
                // other type sets the collection to null. A null _type throws
                // NullReferenceException on the first Equals.
                if (_type.Equals("contact") ||  _type.Equals("account") || _type.Equals("lead") || _type.Equals("systemuser"))
                {
                    ing = new Entity("activityparty");
                    ing.Attributes.Add("partyid", new EntityReference(_type, _id));
                    entityCollection.Entities.Add(ing);
                }
                else
                    entityCollection = null;
                // _type is used as the entity name of the regarding lookup, with no check on its
                // value.
                if (_id != Guid.Empty)
                {
                    appointment.Attributes.Add("regardingobjectid", new EntityReference(_type, _id));
                }
                // The lookup id is tied to the phone number entity of the party type. Example:
                // _type "lead" gives cf_leadphonenumber, which fills cf_pnlead. For any other type
                // the name stays empty, none of the cases match, and nothing is added. A value
                // that is not a GUID makes new Guid throw FormatException.
                if (_IxnoRixRelatedPhoneNumberLookup != null)
                {
                    var entityLogicalName = string.Empty;
                    if (_type != null)
                    {
                        switch (_type)
                        {
                            case "contact":
                                entityLogicalName = "cf_contactphonenumber";
                                break;
                            case "lead":
                                entityLogicalName = "cf_leadphonenumber";
                                break;
                            case "account":
                                entityLogicalName = "cf_accountphonenumber";
                                break;
                        }
                    }
                    var entityReference = new EntityReference(entityLogicalName, new Guid(_IxnoRixRelatedPhoneNumberLookup));
                    if (entityReference != null)
                    {
                        switch (entityReference.LogicalName)
                        {
                            case "cf_leadphonenumber":
                                appointment.Attributes.Add("cf_pnlead", entityReference);
                                break;
                            case "cf_contactphonenumber":
                                appointment.Attributes.Add("cf_pncontact", entityReference);
                                break;
                            case "cf_accountphonenumber":
                                appointment.Attributes.Add("cf_pnaccount", entityReference);
                                break;
                        }
                    }
                }
                // Create is outside any try, so server errors reach the caller.
                return UIController.Instance.ManagedConnection.CrmCommunicator.Create(appointment);
            }
            else
            {
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Main phone call creator: it fills the call's fields, parties, regarding link and, in
        /// masked mode, the number-related lookups, then creates the record. Any failure inside is
        /// logged and returns Guid.Empty, unless the outer handler rethrows because
        /// Debugger.ThrowOnException is set.
        /// </summary>
        [MethodName("CreatePhoneCallActivityHelper")]
        public static Guid CreatePhoneCallActivity(string inSubject, string inDescription, Guid inRemotePartyID,
            string inRemotePartyType, string inRegardingGUID,
            string inRegardingType, string phonenumber, bool inIsOutgoingCall, CTICallItem callItem = null,
            string IxnoRixRelatedPhoneNumberLookup = null, decimal duration = 0)
        {
            IDebugger Debug = null;
            if (Debugger.DebuggingIsActive)
                Debug = Debugger.UserDebugger.StartMemberDebugging("createPhoneCallActivity", null);

            try
            {
                try
                {
                    if (Debugger.DebuggingIsActive && Debug != null)
                    {
                        var LogMessage = inSubject + " | " + inDescription + " | Remote party is a " + inRemotePartyID +
                                         " using GUID " + inRemotePartyType + ". The regarding object is a " + inRegardingGUID +
                                         " and has the object type " + inRegardingType + ". The current phonenumber is " +
                                         phonenumber + ". This call is outgoing: " + inIsOutgoingCall.ToString();
                        if (callItem != null)
                            LogMessage += ". The current call item has the following ID: " + callItem.ID.ToString();
                        else
                            LogMessage += ". There is no CTI CallItem linked to this phone call";
                        LogMessage += ". IxnoRixRelatedPhoneNumberLookup is: " + IxnoRixRelatedPhoneNumberLookup;
                        Debug.Information(LogMessage);
                    }

                    var appointment = new Entity("phonecall");

                    // The subject is added only when it is non-empty. This leaves the key free for
                    // the masked branch below, which may add a shortened number as subject without
                    // a duplicate-key error.
                    if (!string.IsNullOrEmpty(inSubject))
                    {
                        appointment.Attributes.Add("subject", inSubject);
                    }
                    appointment.Attributes.Add("description", inDescription);
                    appointment.Attributes.Add("phonenumber", phonenumber);
                    // Convert.ToInt32 rounds the minutes to the nearest even integer on a tie, so
                    // 2.5 becomes 2 and 3.5 becomes 4. The precise decimal goes into new_duration
                    // or cf_duration below.
                    var durationint = Convert.ToInt32(duration);
                    appointment.Attributes.Add("actualdurationminutes", durationint);

                    try
                    {
                        // Looks up which duration field the phonecall entity has. A missing
                        // phonecall entity or a metadata error ends in the catch below.
                        var entities = UIController.Instance.MyMetaDataCollection.Entities;
                        var lookedEntity =
                            entities.Where(val => val.LogicalName.Equals("phonecall", StringComparison.OrdinalIgnoreCase))
                                .FirstOrDefault();
                        // The duration goes into new_duration, or into cf_duration when only that
                        // one exists. Metadata failures here are logged and do not stop the call
                        // from being created.
                        var lookedEntityAttributes =
                            lookedEntity
                                .AttributesOnDemand(UIController.Instance.MyMetaDataCollection, EntityFilters.All).ToList()
                                .Where(val => val.LogicalName.Equals("new_duration", StringComparison.OrdinalIgnoreCase) ||
                                              val.LogicalName.Equals("cf_duration", StringComparison.OrdinalIgnoreCase))
                                .Select(val => val.LogicalName.ToLowerInvariant()).ToList();
                        if (lookedEntityAttributes.Count > 0)
                        {
                            appointment.Attributes.Add(lookedEntityAttributes.Contains("new_duration") ? "new_duration" : "cf_duration", duration);
                        }
                    }
                    catch (Exception e)
                    {
                        if (Debugger.DebuggingIsActive && Debug != null)
                            Debug.Error(e);
                    }

                    // With SetPhoneCallDateTime on, both end times are stamped with the current
                    // time in UTC.
                    if (UIController.Instance.SetPhoneCallDateTime)
                    {
                        appointment.Attributes.Add("scheduledend", DateTime.Now.ToUniversalTime());
                        appointment.Attributes.Add("actualend", DateTime.Now.ToUniversalTime());
                    }
                    // ownerid is added here first, so the masked branch below must replace it
                    // rather than Add it again.
                    appointment.Attributes.Add("ownerid",
                        new EntityReference("systemuser",
                            UIController.Instance.ManagedConnection.CrmCommunicator.GetCurrentCrmUser().UserId));

                    // entityCollOptional holds the current CRM user as the single party on the
                    // user side.
                    var entityCollOptional = new EntityCollection();
                    entityCollOptional.EntityName = "activityparty";

                    var ing = new Entity("activityparty");
                    ing.Attributes.Add("partyid",
                        new EntityReference("systemuser",
                            UIController.Instance.ManagedConnection.CrmCommunicator.GetCurrentCrmUser().UserId));
                    entityCollOptional.Entities.Add(ing);

                    var entityCollection = new EntityCollection();
                    entityCollection.EntityName = "activityparty";
                    // Remote parties are accepted only for these four types. For any other type
                    // the collection becomes null, and the call gets no party on that side.
                    // inRemotePartyType must not be null, because Equals is called on it.
                    if (inRemotePartyType.Equals("contact") || inRemotePartyType.Equals("account") || inRemotePartyType.Equals("lead") || inRemotePartyType.Equals("systemuser"))
                    {
                        ing = new Entity("activityparty");
                        ing.Attributes.Add("partyid", new EntityReference(inRemotePartyType, inRemotePartyID));
                        entityCollection.Entities.Add(ing);
                    }
                    else
                        entityCollection = null;
                    try
                    {
                        // With AutoFillRegarding on, an explicit regarding id wins unless its type
                        // is systemuser. Otherwise the remote party becomes the regarding record,
                        // again unless it is a systemuser. Example: inRegardingGUID empty, remote
                        // party lead X gives regarding lead X.
                        if (RegistryController.Instance.AutoFillRegarding)
                        {
                            if (!string.IsNullOrEmpty(inRegardingGUID) && inRegardingType != "systemuser")
                            {
                                var guid = new Guid(inRegardingGUID);
                                appointment.Attributes.Add("regardingobjectid", new EntityReference(inRegardingType, guid));
                            }
                            else if (inRemotePartyID != Guid.Empty && inRemotePartyType != "systemuser")
                            {
                                appointment.Attributes.Add("regardingobjectid",
                                    new EntityReference(inRemotePartyType, inRemotePartyID));
                            }
                        }
                    }
                    catch
                    {
                        //no-op
                    }
                    if (inIsOutgoingCall)
                        appointment.Attributes.Add("directioncode", true);
                    else
                        appointment.Attributes.Add("directioncode", false);

                    // Outgoing calls go from the current user to the remote party, incoming calls
                    // the other way. A null remote collection simply leaves that side out.
                    if (inIsOutgoingCall)
                    {
                        appointment.Attributes.Add("from", entityCollOptional);
                        if (entityCollection != null)
                            appointment.Attributes.Add("to", entityCollection);
                    }
                    else
                    {
                        if (entityCollection != null)
                            appointment.Attributes.Add("from", entityCollection);

                        appointment.Attributes.Add("to", entityCollOptional);
                    }

                    // Masked mode replaces the owner with the cached CRM user, stamps the Windows
                    // account name, and fills the number-related lookups that follow.
                    if (UIController.Instance.MaskPhoneNumbers)
                    {
                        try
                        {
                            var currentCrmUser = WindowsIdentity.GetCurrent().Name;

                            if (UIController.Instance.CrmUserObject == null)
                                UIController.Instance.CrmUserObject = CrmHelper.GetCRMUser(currentCrmUser);

                            if (UIController.Instance.CrmUserObject != null && UIController.Instance.CrmUserObject.ID != Guid.Empty)
                            {
                                var ownerID = new EntityReference("systemuser", UIController.Instance.CrmUserObject.ID);
                                if (UIController.Instance.DebugMode)
                                    UIController.Instance.DebugMsg("Created USER: " + ownerID.Name);
                                // ownerid was already added above, so this normally takes the
                                // replacing branch.
                                if (appointment.Attributes.Contains("ownerid"))
                                {
                                    appointment.Attributes["ownerid"] = ownerID;
                                }
                                else
                                    appointment.Attributes.Add("ownerid", ownerID);
                            }
                        }
                        catch (Exception ex)
                        {
                            if (UIController.Instance.DebugMode)
                                UIController.Instance.DebugMsg("Created OWNER EXCEPTION: " + ex.Message + "/" + ex.StackTrace);
                        }
                        appointment.Attributes.Add("new_phonenumbers", WindowsIdentity.GetCurrent().Name);
                        // The callItem details apply only when a CTI call item is given.
                        if (callItem != null)
                        {
                            // Without a subject, the last three digits become the subject:
                            // "0301234567" gives "567". Numbers of three characters or fewer are
                            // used whole.
                            if (string.IsNullOrEmpty(inSubject))
                            {
                                var subjectNumber = string.Empty;
                                if (phonenumber.Length > 3)
                                {
                                    subjectNumber = phonenumber.Substring(phonenumber.Length - 3);
                                }
                                else
                                {
                                    subjectNumber = phonenumber;
                                }
                                appointment.Attributes.Add("subject", subjectNumber);
                            }

                            // callItem.AssignedDataObject must not be null here, or the property
                            // access throws, and the outer catch returns Guid.Empty.
                            if (callItem.AssignedDataObject.CF_PhoneNUmberEntityReference != null)
                            {
                                var insertedEntityReference = callItem.AssignedDataObject.CF_PhoneNUmberEntityReference;
                                if (insertedEntityReference != null)
                                {

                                    // For incoming calls, PopUpCall runs on a background task and
                                    // does not wait for the phone call to be created.
                                    if (!inIsOutgoingCall)
                                        System.Threading.Tasks.Task.Factory.StartNew(() => callItem.PopUpCall(insertedEntityReference));

                                    // The logical name of the phone number reference picks the
                                    // matching lookup on the call: cf_pnlead, cf_pncontact or
                                    // cf_pnaccount. Other names add nothing.
                                    switch (insertedEntityReference.LogicalName)
                                    {
                                        case "cf_leadphonenumber":
                                            appointment.Attributes.Add("cf_pnlead", insertedEntityReference);
                                            break;
                                        case "cf_contactphonenumber":
                                            appointment.Attributes.Add("cf_pncontact", insertedEntityReference);
                                            break;
                                        case "cf_accountphonenumber":
                                            appointment.Attributes.Add("cf_pnaccount", insertedEntityReference);
                                            break;
                                    }
                                }
                            }

                            // Calls not marked IsTop3 store the full number in cf_phone. IsTop3
                            // calls instead record which of telephone1 to telephone3 was dialled,
                            // as option value 1 to 3. Any other PhonePosition adds nothing.
                            if (!callItem.IsTop3)
                                appointment.Attributes.Add("cf_phone", phonenumber);
                            else
                            {
                                if (!string.IsNullOrEmpty(callItem.PhonePosition))
                                {
                                    switch (callItem.PhonePosition)
                                    {
                                        case "telephone1":
                                            var phonepick = new OptionSetValue(1);
                                            appointment.Attributes.Add("cf_calledphone", phonepick);
                                            break;
                                        case "telephone2":
                                            var phonepick2 = new OptionSetValue(2);
                                            appointment.Attributes.Add("cf_calledphone", phonepick2);
                                            break;
                                        case "telephone3":
                                            var phonepick3 = new OptionSetValue(3);
                                            appointment.Attributes.Add("cf_calledphone", phonepick3);
                                            break;
                                    }
                                }
                            }
                        }

                        #region IxnoRixPhone
                        // Handling IxnoRix Relation Fields
                        if (callItem == null && IxnoRixRelatedPhoneNumberLookup != null)
                        {
                            var entityLogicalName = string.Empty;
                            if (inRemotePartyType != null)
                            {
                                switch (inRemotePartyType)
                                {
                                    case "contact":
                                        entityLogicalName = "cf_contactphonenumber";
                                        break;
                                    case "account":
                                        entityLogicalName = "cf_accountphonenumber";
                                        break;
                                    case "lead":
                                        entityLogicalName = "cf_leadphonenumber";
                                        break;
                                }
                            }
                            var entityReference = new EntityReference(entityLogicalName, new Guid(IxnoRixRelatedPhoneNumberLookup));
                            if (entityReference != null)
                            {
                                switch (entityReference.LogicalName)
                                {
                                    case "cf_leadphonenumber":
                                        appointment.Attributes.Add("cf_pnlead", entityReference);
                                        break;
                                    case "cf_contactphonenumber":
                                        appointment.Attributes.Add("cf_pncontact", entityReference);
                                        break;
                                    case "cf_accountphonenumber":
                                        appointment.Attributes.Add("cf_pnaccount", entityReference);
                                        break;
                                }
                            }
                        }
                        #endregion
                    }


                    if (Debugger.DebuggingIsActive && Debug != null)
                        Debug.Information("Creating phone call.");

                    // The Create result is returned as the new phone call id.
                    var insertedGuid = UIController.Instance.ManagedConnection.CrmCommunicator.Create(appointment);

                    if (Debugger.DebuggingIsActive && Debug != null)
                        Debug.Information("Phone call was created successfully! New ID of phone call activity instance: " +
                                          insertedGuid.ToString());

                    return insertedGuid;
                }
                catch (Exception x)
                {
                    if (Debugger.DebuggingIsActive && Debug != null)
                        Debug.Error(
                            "Create call failed. One or more lookups are null. Active Call Information/popup cannot be created! Exception info: " +
                            x.Message + ".", x);

                    return Guid.Empty;
                }
            }
            catch (Exception exe)
            {
                if (Debugger.DebuggingIsActive && Debug != null)
                {
                    Debug.Error(exe);
                    for (var checkEx = exe.InnerException; checkEx != null; checkEx = checkEx.InnerException)
                        Debug.InnerError(checkEx);
                    Debug.LastException = exe;
                }

                if (Debugger.ThrowOnException)
                    throw exe;

                if (Debugger.DebuggingIsActive && Debug != null)
                    Debug.Information("Create Phone Call Activity has failed.");

                return Guid.Empty;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && Debug != null)
                {
                    Debug.Information("Create Phone Call Activity after Handle Queue successfully");
                    Debug.StopMemberDebugging();
                }
            }
        }

        /// <summary>
        /// Opens url in a browser through OpenURLinBrowser, always asking for a new window. Every
        /// failure is logged and turned into false, unless ThrowOnException is set.
        /// </summary>
        [MethodName("OpenUrlInInternetExplorer")]
        public static bool OpenUrlInInternetExplorer(string url,
            RegistryController.PositionDirection direction = RegistryController.PositionDirection.none,
            bool visibility = true)
        {
            IDebugger Debug = null;
            if (Debugger.DebuggingIsActive)
                Debug = Debugger.UserDebugger.StartMemberDebugging("OpenUrlInInternetExplorer", null);
            string DebugStopMsg = string.Empty;
            try
            {
                if (Debugger.DebuggingIsActive && Debug != null)
                    Debug.Information("Opening page with direction = " + direction.ToString() + ". URL is: " + url);

                // OpenURLinBrowser rewrites its url argument by ref. Passing a copy leaves the
                // caller's string unchanged.
                string myUrl = url;

                bool Output = false;

                try
                {
                    Output = OpenURLinBrowser(ref myUrl, direction, true, visibility);
                }
                catch (Exception exc)
                {
                    if (Debugger.DebuggingIsActive && Debug != null)
                        Debug.Error(exc);
                    Output = false;
                }

                if (Debugger.DebuggingIsActive && Debug != null)
                    DebugStopMsg = "Return => " + Output.ToString();

                return Output;
            }
            catch (Exception e)
            {
                if (Debugger.DebuggingIsActive && Debug != null)
                {
                    Debug.Error(e);
                    for (Exception checkEx = e.InnerException; checkEx != null; checkEx = checkEx.InnerException)
                        Debug.InnerError(checkEx);
                    Debug.LastException = e;
                }

                if (Debugger.ThrowOnException)
                    throw e;

                if (Debugger.DebuggingIsActive && Debug != null)
                    DebugStopMsg = "withinCatch => ";
                return false;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && Debug != null)
                {
                    Debug.StopMemberDebugging(DebugStopMsg);
                }
            }
        }

        /// <summary>
        /// Shows a ReqWindow for url on its own thread and posts crmParams as URL-encoded form
        /// data. The method returns as soon as the thread starts.
        /// </summary>
        public static void OpenInBrowser(string url,
            RegistryController.PositionDirection positionDirection = RegistryController.PositionDirection.none,
            params KeyValuePair<string, string>[] crmParams)
        {
            // The form data is encoded on the new thread, and the window is created there too.
            // Nothing else is done with the reference.
            var t = new Thread(() =>
            {
                var postData =
                    ParamsToUrlEncoded(crmParams);
                var reqWindow = new ReqWindow(postData, url, positionDirection);
            });
            // UI objects need a single-threaded apartment, so the apartment state must be set
            // before Start.
            t.SetApartmentState(ApartmentState.STA);
            // As a background thread it does not keep the process alive when the application
            // exits.
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>
        /// Joins the pairs as key=value with each part escaped. Example: ("a b","x&amp;y") and
        /// ("k", null) give "a%20b=x%26y&amp;k=". A null value becomes empty.
        /// </summary>
        private static string ParamsToUrlEncoded(KeyValuePair<string, string>[] crmParams)
        {
            return string.Join("&", crmParams.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? string.Empty)));
        }

        /// <summary>
        /// Runs the popup filters for the active call, computes a window geometry for the log,
        /// checks the URL is http or https, and starts the configured browser. It returns false
        /// when a filter blocks, the URL is rejected, or the launch throws. An empty url skips
        /// everything and returns true.
        /// </summary>
        [MethodName("OpenURLinBrowser")]
        private static bool OpenURLinBrowser(ref string url, RegistryController.PositionDirection positionDirection, bool? openUrlInNewWindow, bool visibility)
        {
            bool status = true;

            IDebugger Debug = null;
            if (Debugger.DebuggingIsActive)
                Debug = Debugger.UserDebugger.StartMemberDebugging("OPenURLinBrowser", null);
            string DebugStopMsg = string.Empty;
            try
            {
                try
                {
                    if (!string.IsNullOrEmpty(url))
                    {
                        // Replaces '#' with a space in the part after "#!" and one more character.
                        // Example: "...#!/x#y" gives "...#!/x y".
                        int index = url.IndexOf("#!");

                        string input = url.Substring(index + 3);

                        string output = input.Replace('#', ' ');

                        url = url.Substring(0, index + 3) + output;

                        // Percent fixes: a double-encoded "%2523" becomes "%23", CRLF ("%0D%0A")
                        // is removed, and a tab ("%09") becomes a space ("%20"). "%3A1" is
                        // replaced literally with "%3A0".
                        url = url.Replace("%2523", "%23");
                        url = url.Replace("%3A1", "%3A0");
                        url = url.Replace("%0D%0A", "");
                        url = url.Replace("%09", "%20");

                        if (Debugger.DebuggingIsActive && Debug != null)
                        {
                            Debug.Information(url + " " + positionDirection.ToString());
                        }

                        if (Debugger.DebuggingIsActive && Debug != null && UIController.Instance.LinkedPluginDataManager.ActiveCall != null)
                        {
                            Debug.Information("OPEN URL Method said: CALLED FROM: " + UIController.Instance.LinkedPluginDataManager.ActiveCall.InitialCallerID);
                        }

                        // The caller-number filters run only when PreventPopupTelephoneNumber is
                        // configured.
                        if (!string.IsNullOrEmpty(ServerSettingsController.Instance.PreventPopupTelephoneNumber))
                        {
                            if (Debugger.DebuggingIsActive && Debug != null)
                                Debug.Information("!!! EVLATOR IS *PROPERLY* AFOOT!!! * SETTING VALUE: " + UIController.Instance.CoreSettingsClass.PreventPopup);
                            // The shared CoreSettingsClass.PreventPopup flag is cleared here, so
                            // the change is seen by every later caller of this method.
                            if (UIController.Instance.CoreSettingsClass.PreventPopup == true)
                            {
                                if (Debugger.DebuggingIsActive && Debug != null)
                                    Debug.Information("EVLATOR IS **FINALLY** MAD AFOOT!!! * DISABLED due to Ticket 177869");
                                UIController.Instance.CoreSettingsClass.PreventPopup = false;
                            }

                            var evlator_Puted = false;

                            if (!string.IsNullOrEmpty(UIController.Instance.LinkedPluginDataManager.ActiveCall.InitialCallerID))
                            {
                                if (Debugger.DebuggingIsActive && Debug != null)
                                    Debug.Information("OPEN URL Method said: InitialCallerID is: " + UIController.Instance.LinkedPluginDataManager.ActiveCall.InitialCallerID);

                                // This is a case-sensitive substring test. With the setting "100",
                                // a CallerNumber of "TEL:100" or "TEL:1001" blocks the popup.
                                if (UIController.Instance.LinkedPluginDataManager.ActiveCall.CallerNumber.IndexOf(
                                    "TEL:" + ServerSettingsController.Instance.PreventPopupTelephoneNumber) > -1)
                                {
                                    if (Debugger.DebuggingIsActive && Debug != null)
                                        Debug.Error("OPEN URL Method said: Not displaying popup, because of source TEL from EVLATOR filter parameter (1)");

                                    return false;
                                }
                            }

                            // This block runs only if PreventPopup is still true at this point. It
                            // then requires the upper-cased CallerNumber to equal "TEL:" plus the
                            // setting exactly, and returns false unless it does.
                            if (UIController.Instance.CoreSettingsClass.PreventPopup == true)
                            {
                                try
                                {
                                    if (Debugger.DebuggingIsActive && Debug != null)
                                        Debug.Information("OPEN URL Method said: Checking the caller number.");

                                    if (!string.IsNullOrEmpty(UIController.Instance.LinkedPluginDataManager.ActiveCall.InitialCallerID))
                                    {
                                        if (Debugger.DebuggingIsActive && Debug != null)
                                        {
                                            Debug.Information("OPEN URL Method said: CALLERNUMBER - LinkedPluginInfo Set by OVerride: CALLERNUMBER • " + UIController.Instance.LinkedPluginDataManager.ActiveCall.InitialCallerID);
                                            Debug.Information("CALLED: " + UIController.Instance.LinkedPluginDataManager.ActiveCall.CallerNumber);
                                        }

                                        if (UIController.Instance.LinkedPluginDataManager.ActiveCall.CallerNumber.ToUpper() == "TEL:" + ServerSettingsController.Instance.PreventPopupTelephoneNumber && !string.IsNullOrEmpty(ServerSettingsController.Instance.PreventPopupTelephoneNumber))
                                        {
                                            if (Debugger.DebuggingIsActive && Debug != null)
                                                Debug.Information("OPEN URL Method said: Not displaying popup, because of source TEL from EVLATOR filter parameter (2)");

                                            evlator_Puted = true;
                                        }
                                    }
                                }
                                catch
                                {
                                    //no-op
                                }

                                if (!evlator_Puted)
                                {
                                    if (Debugger.DebuggingIsActive && Debug != null)
                                        Debug.Error("OPEN URL Method said: Not displaying popup, because the caller number did not pass the filter.");

                                    return false;
                                }
                            }

                            if (Debugger.DebuggingIsActive && Debug != null)
                                Debug.Information(
                                    "OPEN URL Method said: Randomly passed all tests. Starting popup. No IP PBX source match and in range of OnRedirectedID. EVLATOR != ON");

                            // When RedirectedID contains the configured number, the popup is
                            // blocked. A match at position 0 does not count, because of the > 0
                            // test.
                            if (UIController.Instance.LinkedPluginDataManager.ActiveCall.RedirectedID != null)
                            {
                                if (Debugger.DebuggingIsActive && Debug != null)
                                    Debug.Information("OPEN URL Method said: OnRedirectedID filtering is works too");
                                if (UIController.Instance.LinkedPluginDataManager.ActiveCall.RedirectedID.IndexOf(ServerSettingsController.Instance.PreventPopupTelephoneNumber) > 0 && !string.IsNullOrEmpty(ServerSettingsController.Instance.PreventPopupTelephoneNumber))
                                {
                                    if (Debugger.DebuggingIsActive && Debug != null)
                                        Debug.Error("OPEN URL Method said: Not displaying popup, because of destination TEL from OnRedirectedID EVLATOR filter parameter (2)");

                                    return false;
                                }
                            }
                        }
                        else
                        {
                            if (Debugger.DebuggingIsActive && Debug != null)
                                Debug.Information("OPEN URL Method said: Setting value in code = display telephone number from notification is not in settings file");
                        }

                        if (Debugger.DebuggingIsActive && Debug != null)
                            Debug.Information("OPEN URL Method said: Opening url in classic way");

                        // Works out a width, height and offset from the chosen screen and the
                        // taskbar position. These values are written to the debug log below.
                        var taskbar = new Taskbar();
                        int cx, cy, taskbarX = 0, taskbarY = 0, PrimaryScreenHeight = 0, PrimaryScreenWidth = 0,
                            finalX = 0, finalY = 0;

                        bool useSecondary = RegistryController.Instance.UseSecondaryScreen;

                        // On the primary screen the taskbar size is the bounds minus the working
                        // area. Example: 1920x1080 bounds with a 1920x1040 working area give
                        // taskbarY 40. A zero difference, here on the X axis, is replaced by the
                        // full working-area width, 1920.
                        if (!useSecondary)
                        {
                            taskbarY = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height -
                                       System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height;
                            if (taskbarY == 0)
                                taskbarY = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height;

                            taskbarX = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width -
                                       System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width;
                            if (taskbarX == 0)
                                taskbarX = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width;

                            PrimaryScreenWidth = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width;
                            PrimaryScreenHeight = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height;
                        }
                        else
                        {
                            // The secondary screen is the first one whose DeviceName is not
                            // "DISPLAY1". If none exists, the primary screen values are used.
                            var setupScreen =
                                System.Windows.Forms.Screen.AllScreens.ToList().Where(row => row.DeviceName != "DISPLAY1").
                                    FirstOrDefault();
                            if (setupScreen != null)
                            {
                                taskbarY = setupScreen.Bounds.Height - setupScreen.WorkingArea.Height;
                                if (taskbarY == 0)
                                    taskbarY = setupScreen.WorkingArea.Height;

                                taskbarX = setupScreen.Bounds.Width - setupScreen.WorkingArea.Width;
                                if (taskbarX == 0)
                                    taskbarX = setupScreen.WorkingArea.Width;

                                PrimaryScreenWidth = setupScreen.WorkingArea.Width;
                                PrimaryScreenHeight = setupScreen.WorkingArea.Height;
                            }
                            else
                            {
                                taskbarY = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height -
                                           System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height;
                                if (taskbarY == 0)
                                    taskbarY = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height;

                                taskbarX = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width -
                                           System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width;
                                if (taskbarX == 0)
                                    taskbarX = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width;

                                PrimaryScreenWidth = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width;
                                PrimaryScreenHeight = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height;
                            }
                        }

                        // On the secondary screen the X offset is always the working-area width.
                        // On the primary screen only a left or top taskbar shifts the origin, by
                        // its size.
                        if (taskbar != null)
                        {
                            switch (taskbar.Position)
                            {
                                case TaskbarPosition.Bottom:
                                    if (!useSecondary)
                                    {
                                        finalX = 0;
                                        finalY = 0;
                                    }
                                    else
                                    {
                                        finalX = PrimaryScreenWidth;
                                        finalY = 0;
                                    }
                                    break;
                                case TaskbarPosition.Left:
                                    if (!useSecondary)
                                    {
                                        finalX = taskbarX;
                                        finalY = 0;
                                    }
                                    else
                                    {
                                        finalX = PrimaryScreenWidth;
                                        finalY = 0;
                                    }
                                    break;
                                case TaskbarPosition.Top:
                                    if (!useSecondary)
                                    {
                                        finalX = 0;
                                        finalY = taskbarY;
                                    }
                                    else
                                    {
                                        finalX = PrimaryScreenWidth;
                                        finalY = taskbar.Size.Height;
                                    }
                                    break;
                                case TaskbarPosition.Right:
                                    if (!useSecondary)
                                    {
                                        finalX = 0;
                                        finalY = 0;
                                    }
                                    else
                                    {
                                        finalX = PrimaryScreenWidth;
                                        finalY = 0;
                                    }
                                    break;
                            }
                        }
                        cx = PrimaryScreenWidth;
                        cy = PrimaryScreenHeight;

                        // right and left halve the width, and right also moves X by that half. top
                        // and bottom halve the height, and bottom also moves Y. Example: width
                        // 1920 with right gives cx 960 and finalX 960 plus the taskbar offset.
                        if (positionDirection != RegistryController.PositionDirection.none)
                        {
                            if (positionDirection == RegistryController.PositionDirection.right)
                            {
                                cx = PrimaryScreenWidth / 2;
                                finalX = cx + finalX;
                            }
                            else if (positionDirection == RegistryController.PositionDirection.left)
                            {
                                cx = PrimaryScreenWidth / 2;
                            }
                            else if (positionDirection == RegistryController.PositionDirection.top)
                            {
                                cy = PrimaryScreenHeight / 2;
                            }
                            else if (positionDirection == RegistryController.PositionDirection.bottom)
                            {
                                cy = PrimaryScreenHeight / 2;
                                finalY = cy + finalY;
                            }
                        }

                        if (Debugger.DebuggingIsActive && Debug != null)
                            Debug.Information("Opening page = " + url + " on last detected position: X = " + cx + " | " +
                                              cy + " / X2 = " + finalY + " / X2 = " + finalX + " | " + visibility.ToString());

                        // Only absolute http or https URLs are launched. Anything else returns
                        // false.
                        if (!IsWebUrl(url))
                        {
                            if (Debugger.DebuggingIsActive && Debug != null)
                                Debug.Error("OPEN URL Method said: Not opening url, because it is not an absolute http or https address.");

                            return false;
                        }

                        // Settings choose the launcher: the first branch passes the URL to a fixed
                        // command, the second lets the shell open it in the default browser, and
                        // the third starts iexplore with the URL.
                        if (RegistryController.Instance.UseOutlookOnly)
                            System.Diagnostics.Process.Start("icq-url:0x30330,&amp;quot;", url);
                        else if (UIController.Instance.UseDefaultBrowserOnly)
                            System.Diagnostics.Process.Start(url);
                        else
                            System.Diagnostics.Process.Start("iexplore", url);

                        if (Debugger.DebuggingIsActive && Debug != null)
                            Debug.Information("Classic method of favorites launch is invoked. Favs window is opening now." + url);

                        status = true;
                    }
                }
                catch (System.Runtime.InteropServices.COMException comException)
                {
                    status = false;
                    if (Debugger.DebuggingIsActive && Debug != null)
                        Debug.Error("COM error while opening the page: " + comException.Message + ". StackTrace: " +
                                    comException.StackTrace + ". ErrorCode: " + comException.ErrorCode, comException);
                }
                catch (Exception exc)
                {
                    status = false;
                    if (Debugger.DebuggingIsActive && Debug != null)
                        Debug.Error("Opening the page has failed: " + exc.Message + ". StackTrace: " + exc.StackTrace, exc);
                }

                if (Debugger.DebuggingIsActive && Debug != null)
                    DebugStopMsg = "Return => " + status.ToString();

                return status;
            }
            catch (Exception e)
            {
                if (Debugger.DebuggingIsActive && Debug != null)
                {
                    Debug.Error(e);
                    for (Exception checkEx = e.InnerException; checkEx != null; checkEx = checkEx.InnerException)
                        Debug.InnerError(checkEx);
                    Debug.LastException = e;
                }

                if (Debugger.ThrowOnException)
                    throw e;

                if(Debugger.DebuggingIsActive && Debug != null)
                    DebugStopMsg = "withinCatch => " + true.ToString();
                return true;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && Debug != null)
                {
                    Debug.StopMemberDebugging(DebugStopMsg);
                }
            }

        }

        private static bool IsWebUrl(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri) &&
                   (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Decides whether a number or SIP-style address belongs to the internal side and should
        /// not be looked up. Addresses with '@' are judged by their domain. Plain numbers are
        /// judged by length and by configured prefixes.
        /// </summary>
        public static bool IsInternalNumber(string phoneNumber)
        {
            // Dont check for internal when phoneNumber is empty or null
            if (string.IsNullOrWhiteSpace(phoneNumber))
                return false;

            // The text after the first '@' is compared case-insensitively with
            // InternalDomainsList. Example: "user@INTRA" matches an entry "intra" and returns
            // true.
            if (phoneNumber.Contains('@'))
            {
                var cutNumber = phoneNumber.Substring(phoneNumber.IndexOf('@') + 1);
                var cutNumberInList =
                     RegistryController.Instance.InternalDomainsList.Where(row => row.Equals(cutNumber, StringComparison.OrdinalIgnoreCase)).Count();
                if (cutNumberInList > 0)
                {
                    if (UIController.Instance.DebugMode)
                        UIController.Instance.DebugMsg("Found internal domain in the domains list: " + cutNumber + ". This phone number will not be recognized.");
                    return true;
                }
                else
                    return false;
            }
            else
            {
                // Check for interpretation of phonenumber as internal
                if (phoneNumber.Length < RegistryController.Instance.MinimumNumberLength)
                    return true;

                // InterpretPrefixAsInternal is a ';'-separated list of prefixes. With "0;9",
                // "0151..." is internal. A trailing ';' gives an empty prefix, which every number
                // starts with.
                if (!string.IsNullOrEmpty(ServerSettingsController.Instance.InterpretPrefixAsInternal))
                {
                    var numberSpaceList =
                        ServerSettingsController.Instance.InterpretPrefixAsInternal.Split(';');
                    if (numberSpaceList != null && numberSpaceList.Any(numberPart => phoneNumber.StartsWith(numberPart)))
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Mirrors left/right and top/bottom. none, and any other value, maps to none.
        /// </summary>
        internal static RegistryController.PositionDirection GetOppositeDirection(RegistryController.PositionDirection direction)
        {
            RegistryController.PositionDirection toReturn = RegistryController.PositionDirection.none;
            switch (direction)
            {
                case RegistryController.PositionDirection.left:
                    toReturn = RegistryController.PositionDirection.right;
                    break;
                case RegistryController.PositionDirection.right:
                    toReturn = RegistryController.PositionDirection.left;
                    break;
                case RegistryController.PositionDirection.bottom:
                    toReturn = RegistryController.PositionDirection.top;
                    break;
                case RegistryController.PositionDirection.top:
                    toReturn = RegistryController.PositionDirection.bottom;
                    break;
            }
            return toReturn;
        }

        /// <summary>
        /// Formats a number with the configured .NET numeric format string for its length, from 4
        /// to 15 characters. Other lengths, or an empty format, return the input unchanged, and
        /// null returns null.
        /// </summary>
        public static string FormatPhoneNumber(string _phonenumber)
        {
            if (_phonenumber == null)
                return null;

            string numberBackup = _phonenumber;
            var formatToUse = (string)null;
            switch (_phonenumber.Length)
            {
                case 15:
                    formatToUse = ServerSettingsController.Instance.PhoneFormat15;
                    break;
                case 14:
                    formatToUse = ServerSettingsController.Instance.PhoneFormat14;
                    break;
                case 13:
                    formatToUse = ServerSettingsController.Instance.PhoneFormat13;
                    break;
                case 12:
                    formatToUse = ServerSettingsController.Instance.PhoneFormat12;
                    break;
                case 11:
                    formatToUse = ServerSettingsController.Instance.PhoneFormat11;
                    break;
                case 10:
                    formatToUse = ServerSettingsController.Instance.PhoneFormat10;
                    break;
                case 9:
                    formatToUse = ServerSettingsController.Instance.PhoneFormat9;
                    break;
                case 8:
                    formatToUse = ServerSettingsController.Instance.PhoneFormat8;
                    break;
                case 7:
                    formatToUse = ServerSettingsController.Instance.PhoneFormat7;
                    break;
                case 6:
                    formatToUse = ServerSettingsController.Instance.PhoneFormat6;
                    break;
                case 5:
                    formatToUse = ServerSettingsController.Instance.PhoneFormat5;
                    break;
                case 4:
                    formatToUse = ServerSettingsController.Instance.PhoneFormat4;
                    break;
            }

            if (!string.IsNullOrEmpty(formatToUse))
            {
                // The number is parsed as Int64 first, so leading zeros are dropped before
                // formatting. "0301234567" (length 10) becomes 301234567 and is then formatted
                // with PhoneFormat10. Non-digit input such as "+49..." throws FormatException.
                numberBackup = Convert.ToInt64(_phonenumber).ToString(formatToUse);
            }

            return numberBackup;
        }

        /// <summary>
        /// Parses "outer~key~value" items separated by '|' into nested dictionaries. Example:
        /// "a~b~c|a~d~e|x~y~z" gives {a:{b:c, d:e}, x:{y:z}}. Items without exactly three parts are
        /// skipped. A repeated key under the same outer key throws ArgumentException from Add.
        /// Empty or null input returns null.
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> ConvertIntoDictionary(string relatedFetches)
        {
            if (string.IsNullOrEmpty(relatedFetches))
                return null;
            Dictionary<string, string> dataDictionary = new Dictionary<string, string>();
            Dictionary<string, Dictionary<string, string>> resultDictionary = new Dictionary<string, Dictionary<string, string>>();
            foreach (var item in Regex.Split(relatedFetches, Regex.Escape('|'.ToString())))
            {
                var itemSplitted = Regex.Split(item, "~");
                if (itemSplitted != null && itemSplitted.Length == 3)
                {
                    if (resultDictionary.ContainsKey(itemSplitted[0]))
                    {
                        if (resultDictionary.TryGetValue(itemSplitted[0], out dataDictionary))
                        {
                            dataDictionary.Add(itemSplitted[1], itemSplitted[2]);
                            resultDictionary[itemSplitted[0]] = dataDictionary;
                        }
                    }
                    else
                    {
                        dataDictionary = new Dictionary<string, string>();
                        dataDictionary.Add(itemSplitted[1], itemSplitted[2]);
                        resultDictionary.Add(itemSplitted[0], dataDictionary);
                    }
                }
            }
            return resultDictionary;
        }

        /// <summary>
        /// Reads a file beside the entry assembly and stores it as a PDF note, attached to the
        /// phone call when its id is non-empty. It returns true on success and false on any failure
        /// after the file opened.
        /// </summary>
        public static bool CreateAnnotation(string text, string filename, Guid phonecallGuid)
        {
            // The file is opened outside the try, so a missing or locked file throws to the caller
            // instead of returning false.
            var s =
                File.Open(
                    System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + @"\" + filename,
                    FileMode.Open, FileAccess.Read);

            try
            {
                // The length is cast to int, so the whole file is read into one buffer.
                var numBytes = (int) s.Length;

                var buff = new byte[numBytes];

                s.Read(buff, 0, numBytes);

                var attachment = new Entity();
                attachment.LogicalName = "annotation";
                attachment.Attributes.Add("isdocument", true);
                attachment.Attributes.Add("subject", "fax attachment");
                attachment.Attributes.Add("notetext", text);
                attachment.Attributes.Add("filename", filename);
                attachment.Attributes.Add("mimetype", "application/pdf");
                // documentbody carries the file bytes as Base64, and the MIME type is always
                // application/pdf whatever the file is.
                attachment.Attributes.Add("documentbody", Convert.ToBase64String(buff));
                attachment.Attributes.Add("ownerid",
                    new EntityReference("systemuser",
                        UIController.Instance.ManagedConnection.CrmCommunicator.GetCurrentCrmUser().UserId));

                // With Guid.Empty the note is created with no objectid, so it is attached to no
                // record.
                if (phonecallGuid != Guid.Empty)
                    attachment.Attributes.Add("objectid", new EntityReference("phonecall", phonecallGuid));

                var createAttachmentRequest = new CreateRequest();
                createAttachmentRequest.Target = attachment;
                bool returned = false;
                // A failed Execute closes the stream and rethrows. The outer catch closes it
                // again, which Close allows, and returns false.
                try
                {
                    var createAttachmentResponse =
                        (CreateResponse)
                            UIController.Instance.ManagedConnection.CrmCommunicator.Execute(createAttachmentRequest);
                    returned = true;
                }
                catch (Exception exception)
                {
                    s.Close();
                    returned = false;
                    if (Debugger.DebuggingIsActive)
                        ALVORIA.CrmDataProvider.ManagedConnection.Instance.DebugMsg("Exception Caught: " + exception.Message);
                    throw exception;
                }
            }
            catch (Exception)
            {
                s.Close();
                return false;
            }
            return true;
        }

    }
}

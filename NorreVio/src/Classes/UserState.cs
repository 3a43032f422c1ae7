/*
 * Records the current user's state in CRM and supplies the list of possible states.
 * GetUserStateOptionList builds a static, process-wide cache of state options, each with a label
 * and a color, from the phone activity entity's alvoria_userstate option set metadata.
 * SetUserStateToCrm queues a pool-thread job that updates the client settings and the taskbar icon
 * and asks GetCurrentUserState for the user's latest state record. The job then creates a new
 * phone activity record unless the same state was written less than five minutes ago.
 * IsUserStateInstalled reports whether that entity exists in the loaded metadata.
 */
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.PerfectCoding;
using ALVORIA.CrmDataProvider.Helper;
using ALVORIA.CrmDataProvider.MetaData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using NorreVio.Controller;
using System.Reflection;
using System.Runtime.Serialization;
using System.Collections;
namespace NorreVio.Classes
{
 public class UserState
 {

 /// <summary>
 /// User whose history records GetCurrentUserState queries; it is used in the fetch in braced "B"
 /// format.
 /// </summary>
 private Guid id;
 /// <summary>
 /// The non-public Members list of ExtensionDataObject holds data-contract members that
 /// deserialization did not map to properties; the option color is read from it through this
 /// property.
 /// </summary>
 private System.Reflection.PropertyInfo membersProperty = typeof(ExtensionDataObject).GetProperty("Members", BindingFlags.Instance | BindingFlags.NonPublic);
 public UserState()
 {
 }
 /// <summary>
 /// Selected option value; 0 means none has been set.
 /// </summary>
 private int userstate;
 public Guid ID
 {
 get { return this.id; }
 set { this.id = value; }
 }

 /// <summary>
 /// Falls back to 100000000 while no state has been set, which is also the default option value
 /// used in SetUserStateToCrm.
 /// </summary>
 private int GetID()
 {
 if (this.userstate == 0) return 100000000;
 return this.userstate;
 }
 private void SetID(int id)
 {
 this.userstate = id;
 }

 /// <summary>
 /// Shared by all instances and filled only once; a call that finds no metadata leaves it empty, so
 /// a later call tries again.
 /// </summary>
 private static List<UserState.UserStateClass> userstates = new List<UserState.UserStateClass>();
 public List<UserState.UserStateClass> GetUserStateOptionList()
 {

 if (userstates.Count == 0)
 {
 var metadatacollection = UIController.Instance.MetaData;
 if (metadatacollection != null)
 {
 if (metadatacollection.ActivityEntities != null && metadatacollection.ActivityEntities.Count > 0)
 {

 var alvoria_callactivity = metadatacollection.Entities.Where(c => c.LogicalName == PhoneActivity.EntityLogicalNameOld).FirstOrDefault();
 if (alvoria_callactivity != null)
 {
 // Each option becomes one UserStateClass with its numeric value, the user-localized label and the
 // color from its extension data.
 foreach (var optionmetadata in (alvoria_callactivity.AttributeOnDemand(metadatacollection, "alvoria_userstate", EntityFilters.All) as EnumAttributeMetadata).OptionSet.Options)
 {

 System.Runtime.Serialization.ExtensionDataObject extensionData = optionmetadata.ExtensionData;
 System.Collections.IList extensionMembers = membersProperty.GetValue(extensionData) as System.Collections.IList;
 string color = string.Empty;
 // Color stays empty when no member's Key matches "Color" via Like.
 foreach (object member in extensionMembers)
 {
 PropertyInfo keyProperty = member.GetType().GetProperty("Key");

 if (keyProperty != null)
 {
 if (((string)keyProperty.GetValue(member) ?? string.Empty).Like("Color"))
 {

 PropertyInfo valueProperty = member.GetType().GetProperty("Value");
 // The member's Value is itself a wrapper, so its own Value property is read to get the color
 // string.
 color = (string)valueProperty.GetValue(member).GetType().GetProperty("Value").GetValue(valueProperty.GetValue(member));

 }
 }
 }

 UserStateClass userStateOption = new UserStateClass();
 userStateOption.ID = optionmetadata.Value.Value;
 userStateOption.Name = optionmetadata.Label.UserLocalizedLabel.Label;
 userStateOption.Color = color;
 userstates.Add(userStateOption);
 }
 }
 }
 }
 }
 return userstates;
 }

 [MethodName("SetUserStateToCrm")]
 public void SetUserStateToCrm()
 {
 // Uses the state held by this instance, or 100000000 when none was set.
 this.SetUserStateToCrm(this.GetID(), string.Empty);
 }
 /// <summary>
 /// True only when activity entities are loaded and the phone activity entity is among the metadata
 /// entities; any exception gives false.
 /// </summary>
 public bool IsUserStateInstalled()
 {
 MetaDataCollection metadatacollection = null;
 bool retVal = false;
 try
 {
 metadatacollection = UIController.Instance.MetaData;
 if (metadatacollection != null)
 {
 if (metadatacollection.ActivityEntities != null && metadatacollection.ActivityEntities.Count > 0)
 {

 if (metadatacollection.Entities.Where(c => c.LogicalName == PhoneActivity.EntityLogicalNameOld).FirstOrDefault() != null)
 {
 return retVal = true;
 }
 }
 }
 }
 catch
 {
 return retVal = false;
 }
 return false;
 }
 /// <summary>
 /// Leaves both ref parameters unchanged when the fetch returns nothing, has no entity element, or
 /// cannot be parsed.
 /// </summary>
 public void GetCurrentUserState(ref string alvoria_state, ref string createdon)
 {
 string xml = string.Empty;
 // The type condition uses the same value that SetUserStateToCrm writes to alvoria_type, so only
 // state records are returned. The newest record comes first.
 xml = "<fetch mapping='logical' version='1.0'><entity name='alvoria_phoneactivityhistroty'><attribute name='alvoria_state' /><attribute name='createdon' /><attribute name='alvoria_phoneactivityhistrotyid' /><order attribute='createdon' descending='true' /><filter type='and'><condition attribute='alvoria_type' operator='eq' value='128100000' /><condition attribute='alvoria_user' operator='eq' value='" + this.ID.ToString("B") + "' /><condition attribute='createdon' operator='last-x-hours' value='3' /></filter></entity></fetch>";
 string result = UIController.Instance.ManagedConnection.CrmCommunicator.Fetch(xml, false, default(Guid?));
 if (!string.IsNullOrEmpty(result))
 {
 try
 {
 // The result is read as a root element whose entity children hold one child element per
 // attribute, named by the attribute's logical name.
 var xe = XDocument.Parse(result);
 XElement xentities = xe.Root.Element("entity");
 if (xentities != null)
 {
 var entitylist = xe.Root.Elements();
 var nodes = xentities.Nodes();
 foreach (XElement entity in entitylist)
 {
 foreach (XNode node in entity.Nodes())
 {
 var element = node as XElement;
 if (element != null)
 {
 string attribute_name = element.Name.LocalName;
 string attribute_value = element.Value;
 if (attribute_name == "createdon")
 {
 createdon = attribute_value;
 }
 if (attribute_name == "alvoria_state")
 {
 alvoria_state = attribute_value;
 }
 }
 }
 }
 }
 }
 catch (System.Exception)
 {
 }
 }
 }

 /// <summary>
 /// Returns as soon as the work is queued. The state record is written on a pool thread that also
 /// changes shared settings and the taskbar icon.
 /// </summary>
 public void SetUserStateToCrm(int userstatus, string description)
 {
 IDebugger performancemember = null;
 if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive)
 {
 performancemember = ALVORIA.CrmDataProvider.PerfectCoding.Debugger.UserDebugger.StartMemberDebugging("SetUserStateToCrm", null);
 }
 try
 {

 // The save runs on a pool thread, so this method returns before the record exists; the work item
 // catches its own exceptions, which the surrounding try block would not see.
 ThreadPool.QueueUserWorkItem(callthread =>
 {
 try
 {
 // Unless the settings' SaveUserState flag is set, the previous state and description are copied
 // to the Last* settings before they are overwritten below.
 if (!UIController.Instance.Settings.SaveUserState)
 {
 UIController.Instance.Settings.LastUserState = UIController.Instance.Settings.UserState;
 UIController.Instance.Settings.LastUserStateDescription = UIController.Instance.Settings.UserStateDescription;
 }
 string alvoria_state = string.Empty;
 string createdon = string.Empty;
 string origin_value = string.Empty;
 // Matches the requested value against the cached option list; the match provides the icon color.
 var user = this.GetUserStateOptionList().Where(item => item.ID == userstatus);
 int optionvalue = 100000000;
 UIController.Instance.Settings.UserStateDescription = description;
 if (user != null)
 {
 UserState userstate = new UserState();
 userstate.ID = UIController.Instance.CurrentUser.Id;
 // A separate instance bound to the current user reads that user's newest state record from the
 // last three hours.
 userstate.GetCurrentUserState(ref alvoria_state, ref createdon);
 origin_value = alvoria_state;
 if (!UIController.Instance.Settings.SaveUserState)
 {
 userstate.SetID(userstatus);
 UIController.Instance.Settings.UserState = userstatus;
 // When no option matches the requested value, the icon uses white.
 string color = user.FirstOrDefault() != null ? user.FirstOrDefault().Color : "#FFFFFF";
 optionvalue = userstatus;
 UIController.Instance.TaskbarIcon.Icon = AdvIcon.GetImageFromBrush(color);
 }
 else
 {
 // With SaveUserState set, the stored state is kept; optionvalue takes that state for the
 // duplicate check, although the record below still stores userstatus.
 optionvalue = UIController.Instance.Settings.UserState;
 }
 // Skips the write when the newest record already holds the same state and is less than five
 // minutes old. Example: a record whose createdon converts to 11:00 local time, with the clock at
 // 11:03, gives a difference of 3 minutes and nothing is created.
 if (!string.IsNullOrEmpty(createdon) && !string.IsNullOrEmpty(alvoria_state) && alvoria_state == optionvalue.ToString())
 {
 DateTime ldate;
 if (DateTime.TryParse(createdon, out ldate))
 {
 var ldatetime = ldate.ConvertTimeFromUtc(TimeZoneInfo.Local);
 var diff = DateTime.Now - ldatetime;
 if (diff.TotalMinutes < 5)
 {
 return;
 }
 }
 }
 // The live status of the call controller's phone switch replaces the stored phone state whenever
 // a call controller exists.
 int phonevalue = UIController.Instance.Settings.PhoneState;
 if (UIController.Instance.ManagedCallcontroller != null)
 {
 phonevalue = (int)UIController.Instance.ManagedCallcontroller.PhoneSwitch.Status;
 }
 Entity entity = new Entity(PhoneActivity.EntityLogicalNameOld);
 entity.SetAttributeValue("alvoria_phoneswitch", UIController.Instance.Settings.PhoneDevice);
 entity.SetAttributeValue("alvoria_clickopenvpn", UIController.Instance.Settings.ClickOpenVpn);
 entity.SetAttributeValue("alvoria_maindevice", UIController.Instance.Settings.IsMain);
 entity.SetAttributeValue("alvoria_activationstate", UIController.Instance.Settings.IsActive);
 entity.SetAttributeValue("alvoria_hotline", UIController.Instance.Settings.Hotline);
 entity.SetAttributeValue("alvoria_enableonringing", UIController.Instance.Settings.EnableOnRinging);
 entity.SetAttributeValue("alvoria_enableoncalling", UIController.Instance.Settings.EnableOnCalling);
 entity.SetAttributeValue("alvoria_statebyserviceaccount", UIController.Instance.Settings.StateByServiceAccount);
 entity.SetAttributeValue("alvoria_autodelayonring", UIController.Instance.Settings.AutoDelayOnRing);
 entity.SetAttributeValue("alvoria_autotransferonring", UIController.Instance.Settings.AutoTransferOnRing);
 // Client settings are copied into the record so that each state entry also captures the phone
 // configuration at that moment.
 entity.SetAttributeValue("alvoria_user", new EntityReference(SystemUser.EntityLogicalNameOld, UIController.Instance.CurrentUser.Id));
 entity.SetAttributeValue("alvoria_state", userstatus);
 // This type value is the one GetCurrentUserState filters on, so the record counts in later
 // duplicate checks.
 entity.SetAttributeValue("alvoria_type", new OptionSetValue(128100000));
 entity.SetAttributeValue("alvoria_isrecordalive", false);
 entity.SetAttributeValue("alvoria_isrecordconferenced", false);
 entity.SetAttributeValue("alvoria_isrecordteam", false);
 entity.SetAttributeValue("alvoria_isrecordtransfered", false);
 entity.SetAttributeValue("alvoria_version", Version.CurrentVersion.RC);
 entity.SetAttributeValue("alvoria_externalmedia", UIController.Instance.Settings.ExternalMedia);
 entity.SetAttributeValue("alvoria_alwaysoncall", UIController.Instance.Settings.AlwaysOnCall);
 entity.SetAttributeValue("alvoria_autoaccept_inbound", UIController.Instance.Settings.AutoAcceptInbound);
 entity.SetAttributeValue("alvoria_autoaccept_outbound", UIController.Instance.Settings.AutoAcceptOutbound);
 entity.SetAttributeValue("alvoria_phonestate", phonevalue);
 var empty_desc = description ?? string.Empty;
 // A null description becomes empty. "Lunch", for example, is stored as "Lunch [" followed by the
 // creation source, the version number and "]".
 entity.SetAttributeValue("alvoria_description", empty_desc + " [" + PhoneActivity.CreationSource + Version.CurrentVersion.Number + "]");


 // Creates the record through the service client when one is available, otherwise through the
 // communicator's own CreateEntity.
 if (UIController.Instance.ManagedConnection.CrmCommunicator.CrmServiceClient != null)
 {
 UIController.Instance.ManagedConnection.CrmCommunicator.CrmServiceClient.Create(entity);
 }
 else
 {
 UIController.Instance.ManagedConnection.CrmCommunicator.CreateEntity(entity);
 }

 }
 }
 catch (Exception)
 {
 }
 });
 if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && performancemember != null)
 performancemember.Information("SetUserStateToCrm Thread aufgerufen");
 }
 catch (Exception exp)
 {
 if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && performancemember != null)
 {
 performancemember.Error(exp);
 Exception currentexp = exp.InnerException;
 while (currentexp != null)
 {
 performancemember.InnerError(currentexp);
 currentexp = currentexp.InnerException;
 }
 performancemember.LastException = exp;
 }
 if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.ThrowOnException)
 {
 throw exp;
 }
 if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && performancemember != null)
 performancemember.Information("SetUserStateToCrm Thread aufgerufen");
 }
 finally
 {
 // Debugging stops right after the queuing, so the measured time does not include the save on the
 // pool thread.
 if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && performancemember != null)
 performancemember.StopMemberDebugging();
 }
 }

 /// <summary>
 /// One entry of the state option list: ID holds the option value, Name the user-localized label,
 /// and Color the color from the option's extension data, or empty.
 /// </summary>
 public class UserStateClass
 {
 private int id;
 private string name;
 private string color;
 public int ID
 {
 get
 {
 return this.id;
 }
 set
 {
 this.id = value;
 }
 }
 public string Name
 {
 get
 {
 return this.name;
 }
 set
 {
 this.name = value;
 }
 }
 public string Color
 {
 get
 {
 return this.color;
 }
 set
 {
 this.color = value;
 }
 }
 }
 }
}

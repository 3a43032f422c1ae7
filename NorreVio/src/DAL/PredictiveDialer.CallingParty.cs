/*
 * Looks up a phone call record by id and returns its first recipient party as a CrmMetaDataObject,
 * with URLs for opening the call attached. Only the recipient attribute is fetched. The method
 * walks its party entries, wraps the first one that carries a party reference, and builds a record
 * URL and a call-dialog URL from the accessible server address. It returns null when nothing
 * matches or any step throws. When debugging is active, one debug session runs for each call, is
 * written to along the way, and is closed in finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Client;
using Microsoft.Xrm.Sdk.Query;

using Microsoft.Crm.Sdk.Messages;

using NorreVio.Classes.ModelPDL;
using CrmMetaDataObject = NorreVio.Classes.ModelPDL.CrmMetaDataObject;
using NorreVio.Classes;
using NorreVio.DAL;
using NorreVio.Controller;

using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.PerfectCoding;
using NorreVio.Helper;

using System.Windows;



namespace NorreVio.DAL
{
   public partial class PredictiveDialer
   {

      /// <summary>
      /// Signature for handlers that receive event args together with a list of PDList entries.
      /// </summary>
      public delegate void PDLChangedHandler(EventArgs a, List<PDList> list);


      [MethodName("GetCallingPartyFromCall")]
      public static CrmMetaDataObject GetCallingPartyFromCall(Guid guid)
      {
         // debug stays null unless debugging is active, which is why every later use checks both
         // the flag and debug.
         IDebugger debug = null;
         if (Debugger.DebuggingIsActive)
         {
            debug = Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging(SDimObject.MNinitDiallingPDLItem);
         }

         CrmMetaDataObject result = null;
         try
         {
            if (Debugger.DebuggingIsActive)
            {
                debug?.Information(guid.ToString());
            }

            // Only the recipient column is requested. A null result or an exception here both lead
            // to a null return.
            var phonecallEntity = UIController.Instance.ManagedConnection.CrmCommunicator.Retrieve(SDimObject.CN_phonecall, guid, new ColumnSet(SDimObject.AN_to));

            EntityCollection rEntityCollection = phonecallEntity?.GetAttributeValue<EntityCollection>(SDimObject.AN_to);

            if (rEntityCollection?.Entities != null)
            {
               if (Debugger.DebuggingIsActive && debug != null)
               {
                  debug.Information(SDimObject.MCGetCallingPartyFromCall + rEntityCollection.Entities.Count);
               }

               // Only the first entry that has a party reference is used, because of the break
               // below. For example, with recipients [entry without partyid, contact A, contact
               // B], the result wraps contact A and B is ignored.
               foreach (var e in rEntityCollection.Entities)
               {
                  var activityparty = e.GetAttributeValue<EntityReference>(SDimObject.AN_partyid);
                  if (activityparty == null)
                  {
                     if (Debugger.DebuggingIsActive && debug != null)
                     {
                        debug.Information(SDimObject.MCGetCallingPartyFromCall + e.LogicalName + SDimObject.MGTypeMatching);
                     }
                     continue;
                  }

                  var cmdo = new CrmMetaDataObject(activityparty);
                  if (cmdo == null)
                  {
                     if (Debugger.DebuggingIsActive && debug != null)
                     {
                        debug.Information(SDimObject.MCGetCallingPartyMdoIsNull);
                     }
                     break;
                  }

                  var forceIFD = ServerSettingsController.Instance.ForceIFD;

                  // The record URL is the server base, which takes the ForceIFD server setting
                  // into account, plus the relative open URL for this phone call id.
                  cmdo.PhoneCallURL = UIController.Instance.ManagedConnection.InitParameters.AccessibleCrmServerNameWithOrganisationOverrideWithCrossCheck(forceIFD) +
                       UIController.Instance.MetaData.GetRelativeEntityOpenUrlFromUrlList2011(SDimObject.CN_phonecall, guid);

                  // Einbau des EntryPoints
                  string x = UIController.Instance.AppID;
                  // The entry point is appended only when AppID is neither empty nor the
                  // empty-Guid string.
                  if (!string.IsNullOrEmpty(x) && x != Guid.Empty.ToString())
                     cmdo.PhoneCallURL += CommandLineParser.ENTRYPOINT + x;


                  // The dialog URL uses the same base followed by the call-dialog marker and the
                  // call id, without the entry point.
                  cmdo.PhoneCallDialogURL = UIController.Instance.ManagedConnection.InitParameters.AccessibleCrmServerNameWithOrganisationOverrideWithCrossCheck(forceIFD) + CommandLineParser.CALLDIALOGGUID + guid.ToString();


                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Information(SDimObject.MCGetCallingPartyGeneralURL);
                  }
                  result = cmdo;
                  break;
               }
            }
            else
            {
               // This branch only logs which step came back empty, and result stays null.
               if (phonecallEntity == null)
               {
                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Error("GetCallingPartyFromCall: phone call not found");
                  }
               }
               else if (rEntityCollection == null)
               {
                  if (Debugger.DebuggingIsActive && debug != null)
                  {
                     debug.Error(SDimObject.MCGetCallingPartyFromRECisNULL);
                  }
               }
               else if (rEntityCollection.Entities == null && Debugger.DebuggingIsActive && debug != null)
               {
                  debug.Error(SDimObject.MCGetCallingPartyEntitiesisNull);
               }
            }

            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Information(SDimObject.MCRetrievePhoneCallETWToPLL + result);
            }
            return result;
         }
         catch (Exception e)
         {
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Error(e);
               // Each inner exception in the chain is logged in turn, from outermost to innermost.
               for (Exception i = e.InnerException; i != null; i = i.InnerException)
               {
                  debug.InnerError(i);
               }

               debug.LastException = e;
            }
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.Information(SDimObject.MCGetCallingPartyFromCallFaulted);
            }

            // On a failure, callers get the same null as when no party was found.
            return null;
         }
         finally
         {
            // Runs on both return paths, so the debug session opened at the start is always
            // closed.
            if (Debugger.DebuggingIsActive && debug != null)
            {
               debug.StopMemberDebugging();
            }
         }
      }
  }
}

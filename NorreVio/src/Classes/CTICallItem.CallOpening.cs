/*
 * Decides which CRM windows to open when a telephony call item is opened, and where to place them
 * on screen. HandleCallOpening first branches on call direction. It then checks whether the number
 * matched CRM data (crmData, assignedObject, ParentRecord) and tests many UIController and
 * RegistryController settings. From these it calls OpenNewEntity, OpenNewActivity,
 * CreateActivityAndOpen or OpenCrmDataInIE, and after most opening steps it calls
 * MarkNumberResolved with the call's number. When two windows are meant to open for one call, one
 * gets a right or bottom position and the other a left or top position, following
 * PopupPositionStyle. FindPersonalNumberMatches adds entries from the personal number list that
 * match a phone number to a result list as BaseMetaDataObject items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using Microsoft.Xrm.Sdk.Client;
using System.Security.Permissions;
using System.ServiceModel.Description;
using Microsoft.Crm.Sdk.Messages;
using NorreVio.Controller;

namespace NorreVio.Classes
{
    public partial class CTICallItem : IDisposable
    {
        #region Kifele ICTICallItem implementáció

        /// <summary>
        /// Runs the opening actions for this call item and returns nothing. Its effects are the
        /// windows it opens, the OpenInCrm flag and the MarkNumberResolved calls, all chosen from
        /// crmData, assignedObject, ParentRecord, RegardedDataObject and the settings.
        /// UIController.Instance and RegistryController.Instance are dereferenced with no null
        /// check, so both must exist before this runs. fromTelNo is only passed on to
        /// MarkNumberResolved and to the log. Settings are read again at each test rather than
        /// cached.
        /// </summary>
        [ALVORIA.CrmDataProvider.PerfectCoding.MethodName("OpeningIE")]
        private void HandleCallOpening(string fromTelNo)
        {
            #region debug
            // Stays null unless debugging is active when the method starts. Every later log call
            // tests both DebuggingIsActive and this variable, so switching debugging on partway
            // through never reaches a null Debugger.
            ALVORIA.CrmDataProvider.PerfectCoding.IDebugger Debugger = null;
            if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive)
            {
                // A new Guid gives each call its own debugging session; the finally block at the
                // end closes it with StopMemberDebugging.
                Debugger = ALVORIA.CrmDataProvider.PerfectCoding.Debugger.PluginDebugger(System.Guid.NewGuid()).StartMemberDebugging("OpenCrmData", null);
            }
            #endregion
            // Every opening step sits inside this try, so an exception from any of them skips all
            // the steps after it for this call. Windows already opened and numbers already marked
            // stay as they are.
            try
            {
                // crmData may be null here, so its count is logged only after a null test.
                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && Debugger != null)
                    Debugger.Information("Launched method-> fromTelNo:" + fromTelNo + " callDirection:" + direction + " crmDataCount: " + (crmData != null ? crmData.Count.ToString() : "crmData==null"));

                // Only Incoming and Outgoing are handled. Any other direction skips both branches
                // and reaches the final log with nothing opened and nothing marked.
                if (CallDirection == PluginDataManager.CallDirection.Incoming)
                {
                    // No CRM data matched, so the number is unrecognized. The choices are a blank
                    // new record (IC_open_new_acc), a new activity (OpenActivityUnrecognized),
                    // both, or nothing. This case does not look at assignedObject at all.
                    if (crmData == null || crmData.Count == 0)
                    {
                        // Without ShowEntityFirst the new record opens before the activity; the
                        // else branch reverses that order. In both orders the window opened first
                        // is placed right or bottom and the one opened second left or top.
                        if (!UIController.Instance.ShowEntityFirst)
                        {
                            if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && Debugger != null)
                                Debugger.Information("If 1 - 102");
                            if (UIController.Instance.IC_open_new_acc)
                            {
                                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && Debugger != null)
                                    Debugger.Information("IC_open_new TRUE");
                                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && Debugger != null)
                                    Debugger.Information("Outlook");
                                // The record gets a side position only when an activity will also
                                // open; a record opened alone keeps the default none.
                                RegistryController.PositionDirection openWindowPosition = RegistryController.PositionDirection.none;
                                if (UIController.Instance.OpenActivityUnrecognized)
                                {
                                    // Example: with fromLeftToRight and OpenActivityUnrecognized
                                    // on, the record goes right and the activity opened below goes
                                    // left. Any other PopupPositionStyle leaves both at none.
                                    if (UIController.Instance.PopupPositionStyle == RegistryController.PositionStyle.fromLeftToRight)
                                        openWindowPosition = RegistryController.PositionDirection.right;
                                    else if (UIController.Instance.PopupPositionStyle == RegistryController.PositionStyle.fromUpToDown)
                                        openWindowPosition = RegistryController.PositionDirection.bottom;
                                }

                                // The number is marked before the window opens, so it still counts
                                // as resolved if OpenNewEntity throws.
                                MarkNumberResolved(fromTelNo);
                                OpenNewEntity(openWindowPosition);
                            }
                            // Runs whether or not a record was opened above, so having both
                            // settings on gives two windows for one unrecognized call.
                            if (UIController.Instance.OpenActivityUnrecognized)
                            {
                                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && Debugger != null)
                                    Debugger.Information("Csak aktivitást kell generalni 2.else 102");
                                // OpenInCrm is set only on this activity path. When this branch
                                // opens just a new record, the flag keeps whatever value it
                                // already had.
                                OpenInCrm = true;
                                RegistryController.PositionDirection openWindowPositionActivity = RegistryController.PositionDirection.none;
                                // Mirrors the record's position: left or top, but only when a
                                // record was opened too. The two separate ifs act like an else-if
                                // because PopupPositionStyle holds one value.
                                if (UIController.Instance.IC_open_new_acc)
                                {
                                    if (UIController.Instance.PopupPositionStyle == RegistryController.PositionStyle.fromLeftToRight)
                                        openWindowPositionActivity = RegistryController.PositionDirection.left;
                                    if (UIController.Instance.PopupPositionStyle == RegistryController.PositionStyle.fromUpToDown)
                                        openWindowPositionActivity = RegistryController.PositionDirection.top;
                                }

                                // IC_gen_act chooses between CreateActivityAndOpen and
                                // OpenNewActivity. Both arms mark the number first, so the marking
                                // does not depend on which call is made.
                                if (UIController.Instance.IC_gen_act)
                                {
                                    if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && Debugger != null)
                                        Debugger.Information("IC_gen_act==true: OpenNewActivity 113");
                                    MarkNumberResolved(fromTelNo);
                                    CreateActivityAndOpen(openWindowPositionActivity);
                                }
                                else
                                {
                                    if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && Debugger != null)
                                        Debugger.Information("IC_gen_act==true: OpenNewActivity 113");
                                    MarkNumberResolved(fromTelNo);
                                    OpenNewActivity(openWindowPositionActivity);
                                }
                            }
                        }
                        else
                        {
                            if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && Debugger != null)
                                Debugger.Information("IF /if (UIController.Instance.ShowEntityFirst) != 0");
                            // Activity first in this order. It takes right or bottom when a new
                            // record will follow, which is the reverse of the branch above.
                            if (UIController.Instance.OpenActivityUnrecognized)
                            {
                                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && Debugger != null)
                                    Debugger.Information("Csak aktivitást kell generalni 2.else 102");
                                OpenInCrm = true;
                                RegistryController.PositionDirection openWindowPositionActivity = RegistryController.PositionDirection.none;
                                if (UIController.Instance.IC_open_new_acc)
                                {
                                    if (UIController.Instance.PopupPositionStyle == RegistryController.PositionStyle.fromLeftToRight)
                                        openWindowPositionActivity = RegistryController.PositionDirection.right;
                                    else if (UIController.Instance.PopupPositionStyle == RegistryController.PositionStyle.fromUpToDown)
                                        openWindowPositionActivity = RegistryController.PositionDirection.bottom;
                                }

                                if (UIController.Instance.IC_gen_act)
                                {
                                    if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && Debugger != null)
                                        Debugger.Information("IC_gen_act==true: OpenNewActivity 109");
                                    MarkNumberResolved(fromTelNo);
                                    CreateActivityAndOpen(openWindowPositionActivity);
                                }
                                else
                                {
                                    if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && Debugger != null)
                                        Debugger.Information("IC_gen_act==true: OpenNewActivity 109");
                                    MarkNumberResolved(fromTelNo);
                                    OpenNewActivity(openWindowPositionActivity);
                                }
                            }
                            // The record is opened second here and takes left or top when an
                            // activity already took the other side.
                            if (UIController.Instance.IC_open_new_acc)
                            {
                                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && Debugger != null)
                                    Debugger.Information("Outlook");
                                RegistryController.PositionDirection openNewWindowPostion = RegistryController.PositionDirection.none;
                                if (UIController.Instance.OpenActivityUnrecognized)
                                {
                                    if (UIController.Instance.PopupPositionStyle == RegistryController.PositionStyle.fromLeftToRight)
                                        openNewWindowPostion = RegistryController.PositionDirection.left;
                                    else if (UIController.Instance.PopupPositionStyle == RegistryController.PositionStyle.fromUpToDown)
                                        openNewWindowPostion = RegistryController.PositionDirection.top;
                                }
                                MarkNumberResolved(fromTelNo);
                                OpenNewEntity(openNewWindowPostion);
                            }
                        }
                    }
                    else if (assignedObject != null && ParentRecord == null)
                    {
                        // Reached when CRM data exists, an object was assigned and there is no
                        // parent record. If crmData has entries but assignedObject is null, this
                        // chain opens nothing and only the ParentRecord block further down can
                        // still act.
                        if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && Debugger != null)
                            Debugger.Information("IF accountRecord != null && contactRecord == null  " + assignedObject.PrimaryValue + "  " + assignedObject.GetType().ToString());
                        // Set before any window opens, so it stays true even when the settings
                        // below lead to no window.
                        OpenInCrm = true;
                        // Only a CrmMetaDataObject is opened as a record with OpenCrmDataInIE. Any
                        // other assigned object goes to the branch further down, which can only
                        // offer an activity.
                        if (assignedObject is CrmMetaDataObject)
                        {
                            if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && Debugger != null)
                                Debugger.Information("IF ééé (accountRecord is CrmMetaDataObject)");
                            if (!UIController.Instance.ShowEntityFirst)
                            {
                                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && Debugger != null)
                                    Debugger.Information("If 1 - 75");
                                // IC_open controls the record window here. The record takes right
                                // or bottom only when IncomingCallOpenActivity means an activity
                                // will follow it.
                                if (UIController.Instance.IC_open)
                                {
                                    if (UIController.Instance.IncomingCallOpenActivity)
                                    {
                                        if (UIController.Instance.PopupPositionStyle == RegistryController.PositionStyle.fromLeftToRight)
                                            OpenCrmDataInIE(RegistryController.PositionDirection.right);
                                        else if (UIController.Instance.PopupPositionStyle == RegistryController.PositionStyle.fromUpToDown)
                                            OpenCrmDataInIE(RegistryController.PositionDirection.bottom);
                                        else
                                            OpenCrmDataInIE(RegistryController.PositionDirection.none);
                                    }
                                    else
                                    {
                                        if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && Debugger != null)
                                            Debugger.Information("IC_gen_act==true: OpenNewActivity 78");
                                        // With no activity to follow, the record window keeps the
                                        // default position.
                                        OpenCrmDataInIE(RegistryController.PositionDirection.none);
                                    }
                                    // Marked here for the record window and again in the activity
                                    // step below, so with both settings on, MarkNumberResolved
                                    // runs twice for one call.
                                    MarkNumberResolved(fromTelNo);
                                }
                                if (UIController.Instance.IncomingCallOpenActivity)
                                {
                                    // The activity moves to left or top when IC_open or
                                    // IC_open_new_acc is set. IC_open_new_acc on its own also
                                    // moves it aside, although this branch opens no record window
                                    // for that setting.
                                    if (UIController.Instance.IC_open_new_acc || UIController.Instance.IC_open)
                                    {
                                        RegistryController.PositionDirection openWhere = RegistryController.PositionDirection.none;
                                        if (UIController.Instance.PopupPositionStyle == RegistryController.PositionStyle.fromLeftToRight)
                                            openWhere = RegistryController.PositionDirection.left;
                                        else if (UIController.Instance.PopupPositionStyle == RegistryController.PositionStyle.fromUpToDown)
                                            openWhere = RegistryController.PositionDirection.top;

                                        if (UIController.Instance.IC_gen_act)
                                            CreateActivityAndOpen(openWhere);
                                        else
                                            OpenNewActivity(openWhere);
                                    }
                                    else
                                    {
                                        if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && Debugger != null)
                                            Debugger.Information("IC_gen_act==true: OpenNewActivity 72");
                                        // With neither IC_open nor IC_open_new_acc set, no window
                                        // shares the screen, so the activity stays at none.
                                        if (UIController.Instance.IC_gen_act)
                                            CreateActivityAndOpen(RegistryController.PositionDirection.none);
                                        else
                                            OpenNewActivity(RegistryController.PositionDirection.none);
                                    }
                                    MarkNumberResolved(fromTelNo);
                                }
                            }
                            else
                            {
                                // With ShowEntityFirst the activity opens before the record
                                // window, and the positions swap compared with the branch above.
                                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && Debugger != null)
                                    Debugger.Information("if(!UIController.Instance.ShowEntityFirst) kivul");
                                if (UIController.Instance.IncomingCallOpenActivity)
                                {
                                    // Without IC_open there is no record window to sit beside, so
                                    // the activity stays at none whatever the position style.
                                    if (!UIController.Instance.IC_open)
                                    {
                                        if (UIController.Instance.IC_gen_act)
                                            CreateActivityAndOpen(RegistryController.PositionDirection.none);
                                        else
                                            OpenNewActivity(RegistryController.PositionDirection.none);
                                    }
                                    else if (UIController.Instance.PopupPositionStyle == RegistryController.PositionStyle.fromLeftToRight)
                                    {
                                        // Example: IC_open on, fromLeftToRight and IC_gen_act on
                                        // give CreateActivityAndOpen(right) here, then
                                        // OpenCrmDataInIE(left) in the step below.
                                        if (UIController.Instance.IC_gen_act)
                                            CreateActivityAndOpen(RegistryController.PositionDirection.right);
                                        else
                                            OpenNewActivity(RegistryController.PositionDirection.right);
                                    }
                                    else if (UIController.Instance.PopupPositionStyle == RegistryController.PositionStyle.fromUpToDown)
                                    {
                                        if (UIController.Instance.IC_gen_act)
                                            CreateActivityAndOpen(RegistryController.PositionDirection.bottom);
                                        else
                                            OpenNewActivity(RegistryController.PositionDirection.bottom);
                                    }
                                    else
                                    {
                                        if (UIController.Instance.IC_gen_act)
                                            CreateActivityAndOpen(RegistryController.PositionDirection.none);
                                        else
                                            OpenNewActivity(RegistryController.PositionDirection.none);
                                    }
                                    MarkNumberResolved(fromTelNo);
                                }
                                // The record window opens second and takes left or top when an
                                // activity was opened before it.
                                if (UIController.Instance.IC_open)
                                {
                                    if (UIController.Instance.IncomingCallOpenActivity)
                                    {
                                        if (UIController.Instance.PopupPositionStyle == RegistryController.PositionStyle.fromLeftToRight)
                                            OpenCrmDataInIE(RegistryController.PositionDirection.left);
                                        else if (UIController.Instance.PopupPositionStyle == RegistryController.PositionStyle.fromUpToDown)
                                            OpenCrmDataInIE(RegistryController.PositionDirection.top);
                                        else
                                            OpenCrmDataInIE(RegistryController.PositionDirection.none);
                                    }
                                    else
                                    {
                                        if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && Debugger != null)
                                            Debugger.Information("if(UIController.Instance.IncomingCallOpenActivity)");
                                        OpenCrmDataInIE(RegistryController.PositionDirection.none);
                                    }
                                    MarkNumberResolved(fromTelNo);
                                }
                            }
                        }
                        else if (assignedObject != null)
                        {
                            // Handles any assigned object that is not a CrmMetaDataObject. No
                            // record window opens; an activity opens only when
                            // OpenPhoneActivityOnPersonalNumbersOnIncommingCalls is set.
                            if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && Debugger != null)
                                Debugger.Information("IF ééé accountRecord != null");
                            if (UIController.Instance.OpenPhoneActivityOnPersonalNumbersOnIncommingCalls)
                            {
                                // Opened at none because nothing else is placed beside it.
                                // IC_gen_act again picks between creating and only opening the
                                // activity.
                                if (UIController.Instance.IC_gen_act)
                                    CreateActivityAndOpen(RegistryController.PositionDirection.none);
                                else
                                    OpenNewActivity(RegistryController.PositionDirection.none);
                            }
                            else
                            {
                                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && Debugger != null)
                                    Debugger.Information("IC_gen_act==true: OpenNewActivity 26");
                            }
                            // The number is marked resolved even when the setting is off and
                            // nothing was opened.
                            MarkNumberResolved(fromTelNo);
                        }
                    }
                    // A separate if, not part of the chain above, so it is tested after that chain
                    // for every incoming call. It cannot follow the assignedObject branch, which
                    // needs ParentRecord to be null, but it can follow the unrecognized branch. It
                    // repeats the CrmMetaDataObject logic above with the same positions and does
                    // not set OpenInCrm.
                    if ((ParentRecord != null) && (ParentRecord is CrmMetaDataObject))
                    {
                        if (!UIController.Instance.ShowEntityFirst)
                        {
                            // Record first: the record window takes right or bottom when an
                            // activity will follow it.
                            if (UIController.Instance.IC_open)
                            {
                                if (UIController.Instance.IncomingCallOpenActivity)
                                {
                                    if (UIController.Instance.PopupPositionStyle == RegistryController.PositionStyle.fromLeftToRight)
                                        OpenCrmDataInIE(RegistryController.PositionDirection.right);
                                    else if (UIController.Instance.PopupPositionStyle == RegistryController.PositionStyle.fromUpToDown)
                                        OpenCrmDataInIE(RegistryController.PositionDirection.bottom);
                                    else
                                        OpenCrmDataInIE(RegistryController.PositionDirection.none);
                                }
                                else
                                {
                                    OpenCrmDataInIE(RegistryController.PositionDirection.none);
                                }
                                MarkNumberResolved(fromTelNo);
                            }
                            if (UIController.Instance.IncomingCallOpenActivity)
                            {
                                // The activity goes left or top when IC_open or IC_open_new_acc is
                                // set; otherwise it stays at none.
                                if (UIController.Instance.IC_open_new_acc || UIController.Instance.IC_open)
                                {
                                    RegistryController.PositionDirection openWhere = RegistryController.PositionDirection.none;
                                    if (UIController.Instance.PopupPositionStyle == RegistryController.PositionStyle.fromLeftToRight)
                                        openWhere = RegistryController.PositionDirection.left;
                                    else if (UIController.Instance.PopupPositionStyle == RegistryController.PositionStyle.fromUpToDown)
                                        openWhere = RegistryController.PositionDirection.top;
                                    if (UIController.Instance.IC_gen_act)
                                        CreateActivityAndOpen(openWhere);
                                    else
                                        OpenNewActivity(openWhere);
                                }
                                else
                                {
                                    if (UIController.Instance.IC_gen_act)
                                        CreateActivityAndOpen(RegistryController.PositionDirection.none);
                                    else
                                        OpenNewActivity(RegistryController.PositionDirection.none);
                                }
                                // Marked again for the activity, after any marking for the record
                                // window above.
                                MarkNumberResolved(fromTelNo);
                            }
                        }
                        else
                        {
                            // Activity first, as in the ShowEntityFirst branch of the
                            // assigned-object case.
                            if (UIController.Instance.IncomingCallOpenActivity)
                            {
                                // Without IC_open no record window follows, so the activity keeps
                                // none.
                                if (!UIController.Instance.IC_open)
                                {
                                    if (UIController.Instance.IC_gen_act)
                                        CreateActivityAndOpen(RegistryController.PositionDirection.none);
                                    else
                                        OpenNewActivity(RegistryController.PositionDirection.none);
                                }
                                else if (UIController.Instance.PopupPositionStyle == RegistryController.PositionStyle.fromLeftToRight)
                                {
                                    if (UIController.Instance.IC_gen_act)
                                        CreateActivityAndOpen(RegistryController.PositionDirection.right);
                                    else
                                        OpenNewActivity(RegistryController.PositionDirection.right);
                                }
                                else if (UIController.Instance.PopupPositionStyle == RegistryController.PositionStyle.fromUpToDown)
                                {
                                    if (UIController.Instance.IC_gen_act)
                                        CreateActivityAndOpen(RegistryController.PositionDirection.bottom);
                                    else
                                        OpenNewActivity(RegistryController.PositionDirection.bottom);
                                }
                                else
                                {
                                    if (UIController.Instance.IC_gen_act)
                                        CreateActivityAndOpen(RegistryController.PositionDirection.none);
                                    else
                                        OpenNewActivity(RegistryController.PositionDirection.none);
                                }
                                MarkNumberResolved(fromTelNo);
                            }
                            // The record window opens second and takes left or top when an
                            // activity came before it.
                            if (UIController.Instance.IC_open)
                            {
                                if (UIController.Instance.IncomingCallOpenActivity)
                                {
                                    if (UIController.Instance.PopupPositionStyle == RegistryController.PositionStyle.fromLeftToRight)
                                        OpenCrmDataInIE(RegistryController.PositionDirection.left);
                                    else if (UIController.Instance.PopupPositionStyle == RegistryController.PositionStyle.fromUpToDown)
                                        OpenCrmDataInIE(RegistryController.PositionDirection.top);
                                    else
                                        OpenCrmDataInIE(RegistryController.PositionDirection.none);
                                }
                                else
                                {
                                    OpenCrmDataInIE(RegistryController.PositionDirection.none);
                                }
                                MarkNumberResolved(fromTelNo);
                            }
                        }
                    }
                }
                else if (CallDirection == PluginDataManager.CallDirection.Outgoing)
                {
                    if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && Debugger != null)
                        Debugger.Information("ELSE IF CallDirection == PluginDataManager.CallDirection.Outgoing");
                    // Outgoing calls act only when a target object was assigned. Otherwise the
                    // method returns below without opening anything or marking the number.
                    if (assignedObject != null)
                    {
                        if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && Debugger != null)
                            Debugger.Information("IF  contactRecord != null");
                        // Set for any assigned outgoing target, before the settings decide what
                        // opens.
                        OpenInCrm = true;
                        Guid calledIdEntityDisplay = UIController.Instance.CalledEntityIdFromCrmCallBtn;
                        // The record step and the activity step below are tested independently.
                        // Each needs its own setting, and either can run without the other.
                        if (UIController.Instance.OutgoingCallOpenEntity)
                        {
                            if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && Debugger != null)
                                Debugger.Information("if (UIController.Instance.OutgoingCallOpenEntity)");
                            // When CalledEntityIdFromCrmCallBtn equals the assigned object's
                            // EntityGuid, the record window is skipped. Any other stored value
                            // opens it.
                            if (UIController.Instance.CalledEntityIdFromCrmCallBtn != assignedObject.EntityGuid)
                            {
                                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && Debugger != null)
                                    Debugger.Information("if (uint uCalledIdEntityDisplay != verHivasFeldolgozas.metaContact.EntityGuid)");
                                RegistryController.PositionDirection openWhere = RegistryController.PositionDirection.none;

                                // Without ShowEntityFirst the record takes right or bottom when an
                                // activity will also open; with it, the record takes left or top.
                                // With no outgoing activity it stays at none.
                                if (!UIController.Instance.ShowEntityFirst)
                                {
                                    if (UIController.Instance.OutgoingCallOpenActivity)
                                    {
                                        if (UIController.Instance.PopupPositionStyle == RegistryController.PositionStyle.fromLeftToRight)
                                            openWhere = RegistryController.PositionDirection.right;
                                        else if (UIController.Instance.PopupPositionStyle == RegistryController.PositionStyle.fromUpToDown)
                                            openWhere = RegistryController.PositionDirection.bottom;
                                    }

                                    // Example: fromLeftToRight, ShowEntityFirst off and
                                    // OutgoingCallOpenActivity on open the record on the right;
                                    // the activity step below then takes the left.
                                    OpenCrmDataInIE(openWhere);
                                }
                                else if (UIController.Instance.ShowEntityFirst)
                                {
                                    if (UIController.Instance.OutgoingCallOpenActivity)
                                    {
                                        if (UIController.Instance.PopupPositionStyle == RegistryController.PositionStyle.fromLeftToRight)
                                            openWhere = RegistryController.PositionDirection.left;
                                        else if (UIController.Instance.PopupPositionStyle == RegistryController.PositionStyle.fromUpToDown)
                                            openWhere = RegistryController.PositionDirection.top;
                                    }
                                    OpenCrmDataInIE(openWhere);
                                }
                            }
                            else
                            {
                                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && Debugger != null)
                                    Debugger.Information("else if (UIController.Instance.ShowEntityFirst)");
                                // Clearing the stored id means the match is used once and does not
                                // carry over to later calls.
                                UIController.Instance.CalledEntityIdFromCrmCallBtn = Guid.Empty;
                            }
                            // Marked in both arms, including when the record window was skipped.
                            MarkNumberResolved(fromTelNo);
                        }

                        // The activity step always runs after the record step, whatever
                        // ShowEntityFirst says; that flag only swaps the positions.
                        if (UIController.Instance.OutgoingCallOpenActivity)
                        {
                            if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && Debugger != null)
                                Debugger.Information("if (UIController.Instance.OutgoingCallOpenActivity)");
                            // When the regarded object is already a phonecall and
                            // FromCallActivityToCallActivity is off, no further activity is opened
                            // and the method returns. The finally block still closes the debugging
                            // session, and the record step may already have marked the number.
                            if (RegardedDataObject != null && RegardedDataObject.EntityObjectTypeName == "phonecall" && !RegistryController.Instance.FromCallActivityToCallActivity)
                                return;
                            // An activity opens for a CrmMetaDataObject target, or for any other
                            // target when RegistryController's
                            // OpenPhoneActivityOnPersonalNumbersOnOutgoingCalls is set.
                            if (assignedObject is CrmMetaDataObject || RegistryController.Instance.OpenPhoneActivityOnPersonalNumbersOnOutgoingCalls)
                            {
                                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && Debugger != null)
                                    Debugger.Information("IF CrmMetaDataObject OR RegistryController.Instance.OpenPhoneActivityOnPersonalNumbersOnOutgoingCalls");
                                RegistryController.PositionDirection openWhere = RegistryController.PositionDirection.none;
                                // Positions are the reverse of the record's. With ShowEntityFirst
                                // the record took left or top, so the activity takes right or
                                // bottom. Both stay at none when OutgoingCallOpenEntity is off.
                                if (UIController.Instance.ShowEntityFirst)
                                {
                                    if (UIController.Instance.OutgoingCallOpenEntity)
                                    {
                                        if (UIController.Instance.PopupPositionStyle == RegistryController.PositionStyle.fromLeftToRight)
                                            openWhere = RegistryController.PositionDirection.right;
                                        else if (UIController.Instance.PopupPositionStyle == RegistryController.PositionStyle.fromUpToDown)
                                            openWhere = RegistryController.PositionDirection.bottom;
                                    }
                                    // Outgoing calls use OutgoingCallGenerateActivity, not
                                    // IC_gen_act, to choose between CreateActivityAndOpen and
                                    // OpenNewActivity.
                                    if (UIController.Instance.OutgoingCallGenerateActivity)
                                    {
                                        if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && Debugger != null)
                                        {
                                            Debugger.Information("if (UIController.Instance.OutgoingCallGenerateActivity)");
                                        }
                                        CreateActivityAndOpen(openWhere);
                                    }
                                    else
                                    {
                                        if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && Debugger != null)
                                            Debugger.Information("if (UIController.Instance.OutgoingCallGenerateActivity) ELSE");
                                        OpenNewActivity(openWhere);
                                    }
                                }
                                else if (!UIController.Instance.ShowEntityFirst)
                                {
                                    // Example: fromUpToDown, ShowEntityFirst off and
                                    // OutgoingCallOpenEntity on put the record at the bottom and
                                    // this activity at the top.
                                    if (UIController.Instance.OutgoingCallOpenEntity)
                                    {
                                        if (UIController.Instance.PopupPositionStyle == RegistryController.PositionStyle.fromLeftToRight)
                                            openWhere = RegistryController.PositionDirection.left;
                                        else if (UIController.Instance.PopupPositionStyle == RegistryController.PositionStyle.fromUpToDown)
                                            openWhere = RegistryController.PositionDirection.top;
                                    }

                                    if (UIController.Instance.OutgoingCallGenerateActivity)
                                    {
                                        if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && Debugger != null)
                                            Debugger.Information("if (UIController.Instance.OutgoingCallGenerateActivity)");
                                        CreateActivityAndOpen(openWhere);
                                    }
                                    else
                                    {
                                        if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && Debugger != null)
                                            Debugger.Information("if (UIController.Instance.OutgoingCallGenerateActivity) ELSE");
                                        OpenNewActivity(openWhere);
                                    }
                                }
                                // Reached only when an activity was opened. The else branch below
                                // opens nothing and only logs the values that led to the skip.
                                MarkNumberResolved(fromTelNo);
                            }
                            else if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && Debugger != null)
                            {
                                Debugger.Information("Nem volt activity: -------- ");
                                Debugger.Information("uirendszer.ertekek.PBX_bejovoHivasbanTevekkenysegLetrehozasa-->: " + UIController.Instance.OpenPhoneActivityOnPersonalNumbersOnOutgoingCalls);
                                Debugger.Information("(verHivasFeldolgozas.metaContact is CrmMetaDataObject)-->: " + (assignedObject is CrmMetaDataObject));
                            }
                        }
                    }
                    else
                    {
                        if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && Debugger != null)
                            Debugger.Information("VerHivasFeldolgozas.metaContact == null_OutgoingCall_Metodus_Vege------->");
                        // Returning here still runs the finally block, so the debugging session is
                        // closed.
                        return;
                    }
                }
                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && Debugger != null)
                    Debugger.Information("Method end:--->");
                // The normal exit. The finally block runs after it, as it does on every other
                // path.
                return;
            }
            catch (Exception e)
            {
                #region debug
                // Errors are logged only when debugging was active at the start. Otherwise the
                // exception leaves no trace here unless ThrowOnException rethrows it.
                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && Debugger != null)
                {
                    Debugger.Error(e);
                    Exception ie;
                    // Walks the whole InnerException chain and logs each level, from the outermost
                    // to the innermost.
                    for (ie = e.InnerException; ie != null; ie = ie.InnerException)
                    {
                        Debugger.InnerError(ie);
                    }
                    // Keeps the outer exception on the debugger so it can be read after the method
                    // ends.
                    Debugger.LastException = e;
                }
                #endregion
                // With ThrowOnException set, the caught exception goes on to the caller. Otherwise
                // the method returns normally, and the caller cannot tell that an opening step
                // failed.
                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.ThrowOnException)
                    throw e;
                #region debug
                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && Debugger != null)
                {
                    Debugger.Information("Method end:--->e");
                }
                return;
                #endregion
            }
            #region debug
            finally
            {
                // Runs on every exit, including the early returns and a rethrow, so each session
                // started at the top is stopped once.
                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && Debugger != null)
                {
                    Debugger.StopMemberDebugging();
                }
            }
            #endregion
        }

        #endregion

        /// <summary>
        /// Adds a BaseMetaDataObject to returns for each personal number list item whose stored
        /// number matches phoneFilter. Existing entries are kept and none are removed, so calling
        /// twice with the same filter adds the same matches twice. phoneFilter must not be null,
        /// because its Length is read first.
        /// </summary>
        private void FindPersonalNumberMatches(ref List<BaseMetaDataObject> returns, string phoneFilter)
        {
            // With no personal number list loaded, returns is left unchanged.
            if (UIController.Instance.PersonalNumberList != null)
            {

                IEnumerable<NorreVio.Models.PersonalNumberListItem> enumer = null;
                // A filter of at least MinimumNumberLength digits matches by containment:
                // 0036301234567 matches a stored 301234567, so extra leading digits do not block a
                // match. A short stored number can match many long filters, and one filter can
                // match several items. Shorter filters must match a stored number exactly.
                if (phoneFilter.Length >= RegistryController.Instance.MinimumNumberLength)
                {
                    // string.Contains throws on a null argument, so the stored number must be
                    // non-null whenever this branch runs, or the whole lookup fails.
                    enumer =
                       from item in UIController.Instance.PersonalNumberList
                       where phoneFilter.Contains(item.PhoneNumber)
                       select item;
                }
                else
                {
                    // Exact comparison with ==, so a null number compares as false and is harmless
                    // here, unlike the branch above.
                    enumer =
                       from item in UIController.Instance.PersonalNumberList
                       where item.PhoneNumber == phoneFilter
                       select item;
                }
                if (enumer != null)
                {
                    // The query is deferred and only runs here.
                    foreach (var item in enumer)
                    {
                        // PrimaryValue joins first and last name with one space, and a null part
                        // concatenates as empty, so FirstName "Anna" with a null LastName gives
                        // "Anna ". EntityGuid takes the list item's ID, and every result gets the
                        // same type code.
                        returns.Add(new BaseMetaDataObject()
                        {
                            PrimaryValue = item.FirstName + " " + item.LastName,
                            EntityGuid = item.ID,
                            EntityObjectTypeCode = UIController.PersonalNumberListItemObjectTypeCode
                        });
                    }
                }
            }
        }
    }
}

/*
 * Reports exceptions to the user on the UI thread. ShowException makes sure a dispatcher is set
 * and hands ShowExceptionWorker to it, and the worker logs the exception and up to two inner
 * levels through DebugMsgForce. GetExpectedExceptionInfo then looks for a known case by exception
 * type and error code, walking down the inner exceptions until one matches. A match opens the
 * expected-exception window with localized texts, a link and button labels; anything else opens
 * the generic exception window. If a window cannot be shown, a MessageBox takes its place.
 */
using System;
using GalaSoft.MvvmLight.Threading;
using Microsoft.Xrm.Sdk;
using ALVORIA.PluginInterfaces.Interfaces;
using WPFDynamicLocalization.Engine;
using NorreVio.Models;
using System.Runtime.InteropServices;
using System.ServiceModel;
using static NorreVio.Constants.Constants;
using System.Windows;
using NorreVio.Constants;
using NorreVio.Controller;

namespace NorreVio.Classes
{
    public class ExceptionHandling
    {
        /// <summary>
        /// Can be called from any thread. When called off the UI thread it returns before the
        /// dialog appears, and the empty catch keeps failures of dispatcher setup or queuing from
        /// reaching the caller.
        /// </summary>
        public void ShowException(Exception ex)
        {
            try
            {
                // Initialize binds DispatcherHelper to the calling thread's dispatcher when none
                // is set or the bound thread has ended.
                if (DispatcherHelper.UIDispatcher == null || (DispatcherHelper.UIDispatcher != null && !DispatcherHelper.UIDispatcher.Thread.IsAlive)) { DispatcherHelper.Initialize(); }
                // Runs the worker at once when already on the UI thread; otherwise queues it there
                // without waiting.
                DispatcherHelper.CheckBeginInvokeOnUI(delegate { this.ShowExceptionWorker(ex); });
            }
            catch
            {
                // Absturz des Anzeigens
            }
        }

        private void ShowExceptionWorker(Exception x)
        {
            // Logging has its own try, so a failure here still lets the dialog appear. Each level
            // logs its message with its stack trace, then its type.
            try
            {
                UIController.Instance.DebugMsgForce(Languages.Exception + " " + x.Message, x.StackTrace);
                UIController.Instance.DebugMsgForce(Languages.DetailExceptionType + " " + x.GetType().ToString());

                if (x.InnerException != null)
                {
                    UIController.Instance.DebugMsgForce(Languages.InnerException + " " + x.InnerException.Message, x.InnerException.StackTrace);
                    UIController.Instance.DebugMsgForce(Languages.DetailInnerExceptionType + " " + x.InnerException.GetType().ToString());

                    // Deeper levels are not logged, but GetExpectedExceptionInfo below still
                    // searches them.
                    if (x.InnerException.InnerException != null)
                    {
                        UIController.Instance.DebugMsgForce(Languages.DetailInnerExceptionType + " " + x.InnerException.InnerException.Message, x.InnerException.InnerException.StackTrace);
                        UIController.Instance.DebugMsgForce(Languages.DetailInnerExceptionType + " " + x.InnerException.InnerException.GetType().ToString());
                    }
                }
            }
            catch { }

            // Null means no exception anywhere in the chain matched a known case.
            ExpectedExceptionInfo info = GetExpectedExceptionInfo(x);

            if (info != null)
            {
                try
                {
                    // Passes the info's code, texts, link and up to three button labels; labels
                    // that GetExpectedExceptionInfo left unset are passed as they are.
                    ViewModel.ViewModelLocator.MainStatic.UserInterfaceCommunication.ShowExpectedExceptionWindow(info.ErrorCode, info.UserMessage, info.Details, info.LinkText, info.LinkUri, info.Button1Label, info.Button2Label, info.Button3Label);
                }
                catch (Exception ex)
                {
                    // When the window cannot be shown, the message box combines the window's own
                    // failure message with the original exception's stack trace.
                    MessageBox.Show(Languages.Exception + ": " + ex.Message + Environment.NewLine + Languages.StackTrace + ": " + x.StackTrace);
                }
            }
            else
            {
                try
                {
                    // An unrecognized exception gets the generic window with the whole exception
                    // object.
                    ViewModel.ViewModelLocator.MainStatic.UserInterfaceCommunication.ShowExceptionWindow(x);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(Languages.Exception + ": " + ex.Message + Environment.NewLine + Languages.StackTrace + ": " + x.StackTrace);
                }
            }
        }

        /// <summary>
        /// Tests the exception against known cases in a fixed order (COM error code,
        /// FormatException, organization service fault code, CustomException code, PluginException
        /// code) and returns the first match. The COM, format, fault and plugin matches set only
        /// UserMessage and Details. An exception of another type, or one with an unlisted code,
        /// falls through to its inner exception.
        /// </summary>
        private ExpectedExceptionInfo GetExpectedExceptionInfo(Exception x)
        {
            COMException comEx = x as COMException;

            if (comEx != null)
            {
                // The code is logged before matching, so unlisted COM codes still appear in the
                // log.
                UIController.Instance.DebugMsgForce(Languages.ComErrorCode + " " + comEx.ErrorCode);

                // Only these two COM codes are recognized; any other COMException continues to the
                // later checks and then to its inner exception.
                if (comEx.ErrorCode == -2147220988)
                {
                    String message = WPFDynamicLocalization.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>(Translations.Phone_NotFoundWarning, Translations.ResourcesKey);
                    string details = WPFDynamicLocalization.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>(Translations.Phone_NotFoundWarningDesc, Translations.ResourcesKey);

                    // Example: a COMException with ErrorCode -2147220988 yields the
                    // Phone_NotFoundWarning message and the Phone_NotFoundWarningDesc details, and
                    // sets no ErrorCode, link or buttons.
                    ExpectedExceptionInfo info = new ExpectedExceptionInfo()
                    {
                        UserMessage = message,
                        Details = details
                    };


                    return info;
                }
                else if (comEx.ErrorCode == 1020)
                {
                    // The Translations values serve as message and details directly, without the
                    // LocalizeDictionary lookup that the other cases use.
                    string message = Translations.Phone_WrongVersion;
                    string details = Translations.Phone_WrongVersionDesc;

                    ExpectedExceptionInfo info = new ExpectedExceptionInfo()
                    {
                        UserMessage = message,
                        Details = details
                    };


                    return info;
                }
            }

            // Every FormatException matches, whatever its message, after its message and stack
            // trace are logged. The message is looked up in the ResourcesKey dictionary and the
            // details in CommonKey.
            if (x is System.FormatException)
            {
                UIController.Instance.DebugMsgForce(Languages.Exception + ": " + x.Message + " " + Languages.StackTrace + ": " + x.StackTrace);

                String message = WPFDynamicLocalization.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>(Translations.Phone_NotValidDesc, Translations.ResourcesKey);
                string details = WPFDynamicLocalization.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>(Translations.Phone_NotValidResultDesc, Translations.CommonKey);

                ExpectedExceptionInfo info = new ExpectedExceptionInfo()
                {
                    UserMessage = message,
                    Details = details
                };


                return info;
            }

            // Only a fault that carries a Detail is examined; one without Detail, or with a
            // different code, continues to the later checks.
            FaultException<OrganizationServiceFault> fex = x as FaultException<OrganizationServiceFault>;

            if (fex != null)
            {
                if (fex.Detail != null)
                {
                    UIController.Instance.DebugMsgForce(Languages.OrganisationErrorCode + " " + fex.Detail.ErrorCode);

                    // This is the only organization fault code that is recognized; its details
                    // share the Phone_NotValidResultDesc text with the FormatException case.
                    if (fex.Detail.ErrorCode == -2147220969)
                    {
                        String message = WPFDynamicLocalization.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>(Translations.Phone_NotValidShort, Translations.ResourcesKey);
                        string details = WPFDynamicLocalization.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>(Translations.Phone_NotValidResultDesc, Translations.CommonKey);

                        ExpectedExceptionInfo info = new ExpectedExceptionInfo()
                        {
                            UserMessage = message,
                            Details = details
                        };


                        return info;

                    }

                }

            }


            CustomException customEx = x as CustomException;

            if (customEx != null)
            {
                // The code is logged before matching. The four button labels below are looked up
                // once and serve every CustomException case.
                UIController.Instance.DebugMsgForce(Languages.CustomErrorCode + " " + customEx.ErrorCode);

                string details;
                string message;
                string buttonLabel;
                string buttonDetailLabel;
                string buttonYesLabel;
                string buttonOkLabel;

                // These labels come from the CommonKey dictionary. Every case below sets
                // Button2Label to the Dialog_Yes label, except 4546789, which sets both labels to
                // null; 1307986 also adds a third.
                buttonDetailLabel = WPFDynamicLocalization.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>(Translations.Dialog_Details, Translations.CommonKey);
                buttonYesLabel = WPFDynamicLocalization.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>(Translations.Dialog_Yes, Translations.CommonKey);
                buttonLabel = WPFDynamicLocalization.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>(Translations.Dialog_Cancel, Translations.CommonKey);
                buttonOkLabel = WPFDynamicLocalization.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>(Translations.Dialog_OK, Translations.CommonKey);


                // Each CustomException case copies its code into ErrorCode, so the window receives
                // it, unlike with the COM, format, fault and plugin matches. Example:
                // CustomException(404, ...) gives code 404, the PhoneParserErrorWrongRecordsEx
                // texts, and the Dialog_Cancel and Dialog_Yes labels.
                if (customEx.ErrorCode == 404)
                {
                    message = WPFDynamicLocalization.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>(Translations.PhoneParserErrorWrongRecordsExWarning, Translations.ResourcesKey);
                    details = WPFDynamicLocalization.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>(Translations.PhoneParserErrorWrongRecordsExDesc, Translations.ResourcesKey);

                    return new ExpectedExceptionInfo()
                    {
                        ErrorCode = 404,
                        UserMessage = message,
                        Details = details,
                        Button1Label = buttonLabel,
                        Button2Label = buttonYesLabel
                    };

                }

                // The codes are tested by separate ifs that each return, so at most one case
                // applies. An unlisted code leaves this block and continues to the plugin test and
                // the inner exception.
                if (customEx.ErrorCode == 9841125)
                {
                    message = WPFDynamicLocalization.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>(Translations.PhoneParserOutdatedData62, Translations.ResourcesKey);
                    details = WPFDynamicLocalization.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>(Translations.PhoneParserOutdatedData63, Translations.ResourcesKey);

                    return new ExpectedExceptionInfo()
                    {
                        ErrorCode = 9841125,
                        UserMessage = message,
                        Details = details,
                        Button1Label = buttonOkLabel,
                        Button2Label = buttonYesLabel
                    };

                }

                if (customEx.ErrorCode == 9874642)
                {
                    message = WPFDynamicLocalization.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>(Translations.PhoneParserNoDiff, Translations.ResourcesKey);
                    details = WPFDynamicLocalization.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>(Translations.PhoneParserNoDiffDesc, Translations.ResourcesKey);

                    return new ExpectedExceptionInfo()
                    {
                        ErrorCode = 9874642,
                        UserMessage = message,
                        Details = details,
                        Button1Label = buttonLabel,
                        Button2Label = buttonYesLabel
                    };
                }

                if (customEx.ErrorCode == 1307981)
                {
                    message = WPFDynamicLocalization.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>(Translations.PhoneParserFullParseWarning, Translations.ResourcesKey);
                    details = WPFDynamicLocalization.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>(Translations.PhoneParserFullParseDesc, Translations.ResourcesKey);

                    return new ExpectedExceptionInfo()
                    {
                        ErrorCode = 1307981,
                        UserMessage = message,
                        Details = details,
                        Button1Label = buttonDetailLabel,
                        Button2Label = buttonYesLabel
                    };

                }

                if (customEx.ErrorCode == 1307982)
                {
                    message = WPFDynamicLocalization.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>(Translations.PhoneParserFullParse, Translations.ResourcesKey);
                    details = WPFDynamicLocalization.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>(Translations.PhoneParserFailedRecords, Translations.ResourcesKey);

                    return new ExpectedExceptionInfo()
                    {
                        ErrorCode = 1307982,
                        UserMessage = message,
                        Details = details,
                        Button1Label = buttonDetailLabel,
                        Button2Label = buttonYesLabel
                    };
                }

                // This case shows no labelled buttons: both labels are null.
                if (customEx.ErrorCode == 4546789)
                {
                    message = WPFDynamicLocalization.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>(Translations.Error4546789, Translations.ResourcesKey);
                    details = WPFDynamicLocalization.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>(Translations.Error4546789Desc, Translations.ResourcesKey);

                    return new ExpectedExceptionInfo()
                    {
                        ErrorCode = 4546789,
                        UserMessage = message,
                        Details = details,
                        Button1Label = null,
                        Button2Label = null
                    };
                }

                // The localized description is followed by two line breaks and the
                // ConfigureColumnsBlacklist text.
                if (customEx.ErrorCode == 42) {
                    message = WPFDynamicLocalization.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>(Translations.PhoneParserRecordFieldsError, Translations.ResourcesKey);
                    details = WPFDynamicLocalization.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>(Translations.PhoneParserRecordFieldsErrorDesc, Translations.ResourcesKey);

                    return new ExpectedExceptionInfo()
                    {
                        ErrorCode = 42,
                        UserMessage = message,
                        Details = (details + Environment.NewLine + Environment.NewLine + Languages.ConfigureColumnsBlacklist),
                        Button1Label = buttonLabel,
                        Button2Label = buttonYesLabel
                    };
                }

                if (customEx.ErrorCode == 1307984)
                {
                    message = WPFDynamicLocalization.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>(Translations.PhoneParserIPFormatWarning, Translations.ResourcesKey);
                    details = WPFDynamicLocalization.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>(Translations.PhoneParserIPFormatWarningDesc, Translations.ResourcesKey);

                    // LinkText and LinkUri are set to empty strings here; cases without a link do
                    // not set them at all.
                    return new ExpectedExceptionInfo()
                    {
                        ErrorCode = 1307984,
                        UserMessage = message,
                        Details = details,
                        LinkText = string.Empty,
                        LinkUri = string.Empty,
                        Button1Label = buttonOkLabel,
                        Button2Label = buttonYesLabel
                    };

                }

                if (customEx.ErrorCode == 1307985)
                {
                    message = WPFDynamicLocalization.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>(Translations.PhoneParserDateFormatWarning, Translations.ResourcesKey);
                    details = WPFDynamicLocalization.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>(Translations.PhoneParserDateFormatWarning, Translations.ResourcesKey);

                    return new ExpectedExceptionInfo()
                    {
                        ErrorCode = 1307985,
                        UserMessage = message,
                        Details = details,
                        LinkText = Languages.DateTimeFormat,
                        LinkUri = Constants.Constants.Url_DateTimeFormat,
                        Button1Label = buttonLabel,
                        Button2Label = buttonYesLabel
                    };

                }

                // Details is the empty string, so the message and the NamingPatternHint link carry
                // all the content.
                if (customEx.ErrorCode == 1307983)
                {
                    message = WPFDynamicLocalization.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>(Translations.PhoneParserMatURLWarning, Translations.ResourcesKey);

                    return new ExpectedExceptionInfo()
                    {
                        ErrorCode = 1307983,
                        UserMessage = message,
                        Details = string.Empty,
                        LinkText = Languages.NamingPatternHint,
                        LinkUri = Constants.Constants.Url_NamingPatternHint,
                        Button1Label = buttonOkLabel,
                        Button2Label = buttonYesLabel
                    };
                }

                if (customEx.ErrorCode == 1307986)
                {
                    message = WPFDynamicLocalization.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>(Translations.PhoneParserWarning1307986, Translations.ResourcesKey);
                    details = WPFDynamicLocalization.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>(Translations.PhoneParserWarning1307986Desc, Translations.ResourcesKey);
                    // This is the only case with a third button, labelled from Dialog_ThirdOption
                    // in the CommonKey dictionary.
                    string buttonThirdLabel = WPFDynamicLocalization.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>(Translations.Dialog_ThirdOption, Translations.CommonKey);

                    return new ExpectedExceptionInfo()
                    {
                        ErrorCode = 1307986,
                        UserMessage = message,
                        Details = details,
                        LinkText = Languages.PhoneParserHelp,
                        LinkUri = Constants.Constants.Url_PhoneParserHelp,
                        Button1Label = buttonOkLabel,
                        Button2Label = buttonYesLabel,
                        Button3Label = buttonThirdLabel
                    };
                }

                if (customEx.ErrorCode == 1307987)
                {
                    message = WPFDynamicLocalization.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>(Translations.PhoneParserWarning1307987, Translations.ResourcesKey);
                    details = WPFDynamicLocalization.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>(Translations.PhoneParserWarning1307987Desc, Translations.ResourcesKey);

                    return new ExpectedExceptionInfo()
                    {
                        ErrorCode = 1307987,
                        UserMessage = message,
                        Details = details,
                        Button1Label = buttonOkLabel,
                        Button2Label = buttonYesLabel
                    };
                }
            }

            PluginException pluginEx = x as PluginException;

            if (pluginEx != null)
            {
                // Plugin codes are logged and matched like the COM codes: the message comes from
                // ResourcesKey, the details from CommonKey, and no ErrorCode or buttons are set.
                UIController.Instance.DebugMsgForce(Languages.PluginErrorCode + " " + pluginEx.ErrorCode);

                if (pluginEx.ErrorCode == 1307980)
                {
                    string message = WPFDynamicLocalization.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>(Translations.NoZipQuotaWarning, Translations.ResourcesKey);
                    string details = WPFDynamicLocalization.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>(Translations.NoZipQuotaWarningDesc, Translations.CommonKey);

                    return new ExpectedExceptionInfo()
                    {
                        UserMessage = message,
                        Details = details
                    };
                }
                else if (pluginEx.ErrorCode == 10021)
                {
                    string message = WPFDynamicLocalization.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>(Translations.Error10021, Translations.ResourcesKey);
                    // Message and details use the same Error10021 key, looked up in ResourcesKey
                    // and CommonKey respectively.
                    string details = WPFDynamicLocalization.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>(Translations.Error10021, Translations.CommonKey);

                    return new ExpectedExceptionInfo()
                    {
                        UserMessage = message,
                        Details = details
                    };
                }
                else if (pluginEx.ErrorCode == 10101)
                {
                    string message = WPFDynamicLocalization.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>(Translations.NoProductWarning, Translations.ResourcesKey);
                    string details = WPFDynamicLocalization.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>(Translations.NoProductWarningDesc, Translations.CommonKey);

                    return new ExpectedExceptionInfo()
                    {
                        UserMessage = message,
                        Details = details
                    };
                }
            }

            // Recurses down the inner chain, so the first exception at any depth that matches
            // wins, and the codes met on the way are logged. Example: DialOut's Exception("Fehler
            // beim Outdial") wrapping CustomException(404, ...) matches nothing itself, so this
            // call returns the 404 info. The walk ends at the innermost exception, whose
            // InnerException is null.
            if (x.InnerException != null)
            {
                return GetExpectedExceptionInfo(x.InnerException);
            }

            // Nothing in the chain matched, so ShowExceptionWorker shows the generic window.
            return null;
        }


    }
}

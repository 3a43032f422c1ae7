using System;
using System.Collections.Generic;
using NorreVio.Classes;
using NorreVio.Classes.ModelPDL;
using NorreVio.Models;

namespace NorreVio.Interfaces
{
    /// <summary>
    /// What the loaded user interface DLL offers the main program; its Initialize sets it on
    /// ViewModelLocator.MainStatic.UserInterfaceCommunication.
    /// </summary>
    public interface IUserInterfaceCommunication
    {
        IBalloonInterface BalloonInterface { get; }
        void ShowHistory();
        void ShowChat();
        void ShowPredictiveDialer();
        void ShowPredictiveDialer(List<PDList> param);
        void ShowPersonalNumberList(string number);
        void SetUserState(bool IsVisible);
        void ShowExceptionWindow(Exception exception);
        void ShowExpectedExceptionWindow(int errorCode, string message, string details, string linkText, string linkUri, string button1, string button2, string button3);
    }

    /// <summary>
    /// The call balloon of the user interface DLL.
    /// </summary>
    public interface IBalloonInterface
    {
        bool Visible { get; }
        void Show(string type);
        void Close();
        void SetSize();
        void SetFocusToInput();
        void ResetControlFields();
        void AddPhoneCall(CTICallItem c);
        void AddChatitem(CTIChatItem c);
        void DeleteCall(CTICallItem c);
        void StartCrmEntityCall(CallModelCrmData c);
    }
}

/*
 * Groups the telephony host services an implementation must supply: current call status and
 * number, reading and writing settings, popup and event-drop switches, primary and secondary TAPI
 * line names, extension separator and sequence, minimum number length, password-based encryption
 * and decryption, debug output, and raising custom errors with a numeric code.
 */
namespace ALVORIA.PluginInterfaces.Interfaces
{
    public interface IKDTeleHandler
    {
        string CurrentCallNumber { get; }
        bool IsCallActive();
        bool IsCallConnected();

        bool DoForceEventDrops();
        bool UseIDF(); 
        string GetSettingsValue(string inName);
        string GetLocalSettingValue(string inName);
        void SetCUSettingValue(string KeyPath, string val, string path);
        void DebugMessage(string msg);
        bool PreventEventDrops();
        void SetPopupPrevent();
        string GetPreventPopupTelephoneNumber();
        bool IsHibernate { get; set; }
        string ApplicationRegistryRoot();
        string ExtensionSeperator();
        string ExtensionSequence { get; set; }

        string RetrieveTapiLine();
        string RetrieveTapiLine2();
        void SetTapiLine(string inName);
        void SetTapiLine2(string inName);
        int GetMinimumNumberLength();
        string Decrypt(string cypherText, string password);
        string Encrypt(string clearText, string password);

        bool IsDebugActive();
        void FireCustomException(int errorCode, string msq);
    }
}

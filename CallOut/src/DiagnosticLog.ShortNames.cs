using System.Windows.Forms;
using ALVORIA.DorroNoWrapper;

/// <summary>
/// The short names the call plug-in uses for the log's members.
/// </summary>
public sealed partial class DiagnosticLog
{
    public static DiagnosticLog ox() => Instance();
    public bool kh() => IsLoggingEnabled();
    public void kh(bool enabled) => SetLoggingEnabled(enabled);
    public bool ow() => IsTraceEnabled();
    public void kg(TextBox textBox) => SetLogTextBox(textBox);
    public DorroNoCtrl kg() => GetTeleControl();
    public void kg(DorroNoCtrl teleCtrl) => SetTeleControl(teleCtrl);
    public void kg(string msg, bool bcreateOverwrite) => WriteLog(msg, bcreateOverwrite);
    public void pa(string msg) => Log(msg);
}

using System.Windows.Forms;

namespace NorreVio.SettingsWindow
{
    /// <summary>
    /// Base of the pages of the settings form.
    /// </summary>
    public class ucBase : UserControl
    {
    }
}

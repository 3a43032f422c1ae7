using System.Windows;
using NorreVio.Classes.ModelPDL;

namespace CTIWPFControls.ViewModel
{
    public partial class PDPreviewItem
    {
        /// <summary>
        /// The CRM entity whose list the activity view of the preview opens.
        /// </summary>
        public string OpenActivityView => MyPDList.Origin == SourceDomain.CRM ? "ccc_corralpowerdialerlist" : "ccc_corralpowerdialercontainer";

        public string OpenCampaingView => "campaign";

        private void ShowMessageBox(string text)
        {
            MessageBox.Show(text);
        }
    }
}

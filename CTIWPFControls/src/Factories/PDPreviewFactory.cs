using System.Collections.Generic;
using CTIWPFControls.ViewModel;
using NorreVio.Classes.ModelPDL;

namespace CTIWPFControls.Factories
{
    /// <summary>
    /// Builds the preview dialer's view model for the lists it shows.
    /// </summary>
    internal static class PDPreviewFactory
    {
        public static PDPreview Create(List<PDList> model)
        {
            PDPreview preview = new PDPreview();
            if (model != null && model.Count > 0)
            {
                preview.GetPDPreviewItemFromModel(model);
            }
            return preview;
        }
    }
}

using System.Drawing;
using System.Reflection;

namespace ALVORIA.OCSWrapper
{
    /// <summary>
    /// The plug-in's image, from the icon embedded in the assembly.
    /// </summary>
    internal static class ImageResources
    {
        internal static Image GetImage()
        {
            return Image.FromStream(Assembly.GetExecutingAssembly().GetManifestResourceStream("ALVORIA.OCSWrapper.Skype.ico"));
        }
    }
}

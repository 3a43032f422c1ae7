using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Resources;

[DebuggerNonUserCode]
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
internal sealed class Resources2
{
    private static ResourceManager resourceMan;
    private static CultureInfo resourceCulture;

    internal static ResourceManager GetResourceManager()
    {
        if (resourceMan == null)
        {
            resourceMan = new ResourceManager("NorreVio.Resources2", typeof(Resources2).Assembly);
        }
        return resourceMan;
    }

    internal static CultureInfo GetResourceCulture()
    {
        return resourceCulture;
    }

    internal static void SetResourceCulture(CultureInfo culture)
    {
        resourceCulture = culture;
    }

    internal static Bitmap GetBitmapPrimary()
    {
        return (Bitmap)GetResourceManager().GetObject("BitmapPrimary", resourceCulture);
    }

    internal static Bitmap GetBitmapSecondary()
    {
        return (Bitmap)GetResourceManager().GetObject("BitmapSecondary", resourceCulture);
    }
}

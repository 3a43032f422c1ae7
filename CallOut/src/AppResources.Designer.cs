[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
internal sealed class AppResources {

    private static global::System.Resources.ResourceManager resourceMan;

    private static global::System.Globalization.CultureInfo resourceCulture;

    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal AppResources() {
    }

    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Resources.ResourceManager GetResourceManager() {
        if (object.ReferenceEquals(resourceMan, null)) {
            global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ALVORIA.TI.TAPI2CallOut.Properties.Resources", typeof(AppResources).Assembly);
            resourceMan = temp;
        }
        return resourceMan;
    }

    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Globalization.CultureInfo GetResourceCulture() {
        return resourceCulture;
    }

    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static void SetResourceCulture(global::System.Globalization.CultureInfo culture) {
        resourceCulture = culture;
    }

    internal static string LoadStringA() {
        return GetResourceManager().GetString("PhoneDispatcherShouldBeUsed", resourceCulture);
    }

    internal static global::System.Drawing.Bitmap LoadBitmapA() {
        object obj = GetResourceManager().GetObject("Phone_red_48x48", resourceCulture);
        return ((global::System.Drawing.Bitmap)(obj));
    }

    internal static string LoadStringB() {
        return GetResourceManager().GetString("replace", resourceCulture);
    }

    internal static string LoadStringC() {
        return GetResourceManager().GetString("strCallTypeString", resourceCulture);
    }

    internal static global::System.Drawing.Bitmap LoadBitmapB() {
        object obj = GetResourceManager().GetObject("Transparent_Phone_Red_20x20", resourceCulture);
        return ((global::System.Drawing.Bitmap)(obj));
    }

    internal static string LoadStringD() {
        return GetResourceManager().GetString("xpRefOrObj2", resourceCulture);
    }
}

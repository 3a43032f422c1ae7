[System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
[System.Diagnostics.DebuggerNonUserCode]
internal sealed class LocalizedResources
{
	private static System.Resources.ResourceManager resourceMan;

	private static System.Globalization.CultureInfo resourceCulture;

	internal LocalizedResources()
	{
	}

	internal static System.Resources.ResourceManager GetResourceManager()
	{
		if (resourceMan == null)
		{
			resourceMan = new System.Resources.ResourceManager(ResourceTextLookup.LookupText(-444494803), typeof(LocalizedResources).Assembly);
		}
		return resourceMan;
	}

	internal static System.Globalization.CultureInfo GetResourceCulture()
	{
		return resourceCulture;
	}

	internal static void SetResourceCulture(System.Globalization.CultureInfo value)
	{
		resourceCulture = value;
	}
}

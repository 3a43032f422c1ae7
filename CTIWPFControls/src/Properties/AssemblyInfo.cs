using System.Windows;

// The default styles of the custom controls (ALVORIASplitButton, ResizeControl) are in Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

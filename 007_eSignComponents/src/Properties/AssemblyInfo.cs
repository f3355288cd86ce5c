using System.Windows;

// Themes/Generic.xaml in this assembly holds the default styles of its custom controls
// (SettingItem).
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

// Stands in for MaterialDesignThemes (not served here); written for this project.
using System.Windows;
using System.Windows.Markup;

// XAML files use xmlns:materialDesign="http://materialdesigninxaml.net/winfx/xaml/themes".
[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

// The control templates are in Themes/Generic.xaml of this assembly.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

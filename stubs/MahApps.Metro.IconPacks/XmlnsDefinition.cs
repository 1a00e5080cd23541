// Stand-in for MahApps.Metro.IconPacks: the XAML namespace the screens map with
// xmlns:icon="http://metro.mahapps.com/winfx/xaml/iconpacks" (PackIconMaterial, PackIconMaterialKind).
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/iconpacks", "MahApps.Metro.IconPacks")]

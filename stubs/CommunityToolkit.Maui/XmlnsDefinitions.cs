// Stand-in for the toolkit's XAML namespace: the URI the app's XAML files name
// (xmlns:toolkit="http://schemas.microsoft.com/dotnet/2022/maui/toolkit") maps to the toolkit's
// namespaces, as in CommunityToolkit.Maui.
using Microsoft.Maui.Controls;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Behaviors")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]

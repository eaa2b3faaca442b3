// Stand-in for CommunityToolkit.Maui's XAML namespace (xmlns:toolkit="http://schemas.microsoft.com/dotnet/2022/maui/toolkit").
[assembly: Microsoft.Maui.Controls.XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]

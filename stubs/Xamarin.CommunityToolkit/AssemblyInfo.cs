// Stand-in for the Xamarin.CommunityToolkit package (not served here): the XAML namespace the app's
// pages import as xmlns:xct; they only name converters through it.
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Converters")]

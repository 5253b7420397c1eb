using Xamarin.Forms;

// The app's XAML names these namespaces as clr-namespace without an assembly; these lines let
// XAML find them in NortaRen.
[assembly: XmlnsDefinition("clr-namespace:NortaRen.Extension", "NortaRen.Extension")]
[assembly: XmlnsDefinition("clr-namespace:NortaRen.ElementEx", "NortaRen.ElementEx")]

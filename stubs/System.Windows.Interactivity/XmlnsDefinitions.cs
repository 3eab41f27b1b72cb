// Stand-in for System.Windows.Interactivity (XAML namespace): written from this project's callers.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/interactivity", "System.Windows.Interactivity")]

// Stand-in for Prism 6 (XAML namespace): written from this project's callers; does the real work.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]

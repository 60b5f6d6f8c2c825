// Stand-in for Silverlight's System.Windows.Controls, not the real runtime; it reads no more XAML than MainPage.xaml uses.
using System.Linq;
using System.Xml.Linq;

namespace System.Windows.Controls
{
    public class Grid : FrameworkElement { }

    public class UserControl : FrameworkElement
    {
        public UIElement Content { get; set; }

        // What Silverlight's build gives a XAML page: loads the .xaml in its assembly whose x:Class names this class
        // and makes its element the content.
        protected void InitializeComponent()
        {
            XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
            var assembly = GetType().Assembly;
            foreach (string name in assembly.GetManifestResourceNames().Where(n => n.EndsWith(".xaml")))
            {
                XElement page = XElement.Load(assembly.GetManifestResourceStream(name));
                if ((string)page.Attribute(x + "Class") != GetType().FullName) continue;
                XElement element = page.Elements().Single();
                var content = (FrameworkElement)Activator.CreateInstance(typeof(Grid).Assembly.GetType(typeof(Grid).Namespace + "." + element.Name.LocalName));
                content.Name = (string)element.Attribute(x + "Name");
                Content = content;
            }
        }
    }
}

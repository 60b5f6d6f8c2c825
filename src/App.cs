/*
 * Starts the application: once Startup fires it shows MainPage and lets page script create
 * SLXMLHttpRequest objects by that alias.
 */
using System.Windows;
using System.Windows.Browser;

namespace SLXMLHttpRequest
{
    public class App : Application
    {
        public App()
        {
            this.Startup += this.Application_Startup;
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            this.RootVisual = new MainPage();
            HtmlPage.RegisterCreateableType("SLXMLHttpRequest", typeof(SLXMLHttpRequest));
        }
    }
}

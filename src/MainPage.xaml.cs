/*
 * Hosts the page's Silverlight user control and can pass a string to a JavaScript function looked
 * up by name on the browser window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Browser;
using SLXMLHttpRequest;
using System.Net.Browser;

namespace SLXMLHttpRequest
{
    public partial class MainPage : UserControl
    {
    	/// <summary>
    	/// This name must match a function defined globally on the hosting page.
    	/// </summary>
    	string globalJSMethodName = "globalJSMethod";

    	public MainPage()
        {
    		InitializeComponent();
        }

    	private void InvokeJSMethod (string data) {
    		ScriptObject window = HtmlPage.Window;
    		window.Invoke(globalJSMethodName, data);
    	}
    	
    }
}

// Stand-in for Silverlight's System.Windows.Browser (the bridge between the plug-in and page script), not the real runtime.
// Page functions are .NET delegates; CreateObject is the page's side of a type registered for script.
using System;
using System.Collections.Generic;

namespace System.Windows.Browser
{
    public class ScriptableMemberAttribute : Attribute { }

    public class ScriptObject
    {
        readonly Action<object[]> function;
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public ScriptObject(Action<object[]> function = null) { this.function = function; }

        public void InvokeSelf(params object[] args) { function(args); }

        // Calls the function the page holds under that name; fails when it has none.
        public void Invoke(string name, params object[] args)
        {
            if (!properties.TryGetValue(name, out object value)) throw new InvalidOperationException("The page has no function " + name);
            ((ScriptObject)value).InvokeSelf(args);
        }

        public void SetProperty(string name, object value) { properties[name] = value; }
    }

    public class HtmlDocument
    {
        public Uri DocumentUri { get; set; }
    }

    public static class HtmlPage
    {
        static readonly Dictionary<string, Type> createableTypes = new Dictionary<string, Type>();

        public static ScriptObject Window { get; } = new ScriptObject();
        public static HtmlDocument Document { get; } = new HtmlDocument();

        public static void RegisterCreateableType(string scriptAlias, Type type) { createableTypes[scriptAlias] = type; }

        public static object CreateObject(string scriptAlias) { return Activator.CreateInstance(createableTypes[scriptAlias]); }
    }
}

// Stand-in for Silverlight's System.Net.Browser, not the real runtime: the plug-in's HTTP stack hands on to .NET's own.
namespace System.Net.Browser
{
    public static class WebRequestCreator
    {
        public static IWebRequestCreate ClientHttp { get; } = new ClientHttpCreator();

        class ClientHttpCreator : IWebRequestCreate
        {
            public WebRequest Create(Uri uri) { return WebRequest.Create(uri); }
        }
    }
}

// Plays the web page: PAGE METHOD URL [NAME:VALUE ...]. Starts App as the plug-in does, then does what page script does.
using System;
using System.Threading;
using System.Windows;
using System.Windows.Browser;

HtmlPage.Document.DocumentUri = new Uri(args[0]);
Application.Start(new SLXMLHttpRequest.App());
dynamic request = HtmlPage.CreateObject("SLXMLHttpRequest");
var done = new ManualResetEventSlim();
request.onreadystatechange = new ScriptObject(_ => done.Set());
request.open(args[1], args[2]);
foreach (string header in args[3..])
{
    string[] nameValue = header.Split(':', 2);
    request.setRequestHeader(nameValue[0], nameValue[1]);
}
request.send();
if (!done.Wait(TimeSpan.FromSeconds(30)))
{
    Console.Error.WriteLine("No onreadystatechange callback within 30 s.");
    return 1;
}
Console.WriteLine($"status: {request.status}\nreadyState: {request.readyState}\nurl: {request.urlstring}\nresponseText: {request.responseText}");
return 0;

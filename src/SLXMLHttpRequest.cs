/*
 * Exposes an XMLHttpRequest-like object to page script through its ScriptableMember members.
 * Script sets headers, then calls open, which builds an absolute URI and creates the
 * HttpWebRequest. It then calls send, which copies the headers onto that request and starts
 * fetching the response asynchronously. The response callback records the status code and begins
 * chained 1024-byte reads into responseData. When a read returns zero bytes, the body is stored
 * Base64-encoded in responseText, readyState becomes 4, and onreadystatechange is invoked on the
 * UI dispatcher. Each instance carries its own request, buffer and stream, and passes itself as
 * the async state.
 */
using System;
using System.Text;
using System.Windows;
using System.Net;
using System.IO;
using System.Threading;
using System.Windows.Browser; 
using System.Net.Browser;

namespace SLXMLHttpRequest
{
    public class SLXMLHttpRequest
    {
        private const int BUFFER_SIZE = 1024;
        public MemoryStream responseData;
        public byte[] BufferRead;
        public HttpWebRequest request;
        public HttpWebResponse webResponse;
        public Stream streamResponse;
        protected Uri uri;
        /// <summary>
        /// Headers are gathered here and only copied onto the request in send, so setRequestHeader
        /// can be called before open.
        /// </summary>
        protected WebHeaderCollection headers;

        public SLXMLHttpRequest() {
            this.headers = new WebHeaderCollection();
            this.BufferRead = new byte[BUFFER_SIZE];
            this.responseData = new MemoryStream();
            this.request = null;
            this.streamResponse = null;
        }

        [ScriptableMember] 
        public string MyToUpper(string str) {
            return str.ToUpper();
        }

        [ScriptableMember]
        public void setRequestHeader(string header, string value) {
            // The indexer replaces any earlier value set for the same header name.
            this.headers[header] = value;
        }

        [ScriptableMember]
        public void open(string method, string url) {
            uri = new Uri(url, UriKind.RelativeOrAbsolute);
            if (!uri.IsAbsoluteUri){
                string currentUri = HtmlPage.Document.DocumentUri.AbsoluteUri;
                string relativeUri = HtmlPage.Document.DocumentUri.AbsolutePath;
                int positionOfRelativePath = currentUri.LastIndexOf(relativeUri);
                currentUri = currentUri.Substring(0, positionOfRelativePath);
                uri = new Uri(currentUri + "/" + url, UriKind.RelativeOrAbsolute);
            }
            // ClientHttp places the request on Silverlight's client HTTP stack rather than the
            // browser's.
            request = WebRequestCreator.ClientHttp.Create(uri) as HttpWebRequest;
            request.Method = method;
        }

        [ScriptableMember]
        public void send()
        {
            // open must already have run, since request is used here.
            foreach (string header in headers.AllKeys){
                request.Headers[header] = headers[header];
            }
            // Passing this as the state lets the static callbacks reach this instance's fields.
            request.BeginGetResponse(new AsyncCallback(RespCallback), this);
        }

        [ScriptableMember]
        public void abort(string header, string value)
        {
            request.Abort();
        }

        public static ManualResetEvent allDone = new ManualResetEvent(false);
        /// <summary>
        /// These values follow the readyState numbering that page script expects, 0 through 4.
        /// </summary>
        private static int UNSENT = 0;
        private static int OPENED = 1;
        private static int HEADERS_RECEIVED = 2;
        private static int LOADING = 3;
        private static int DONE = 4;

        [ScriptableMember]
        public string responseText { get; private set; }

        [ScriptableMember]
        public string response { get; set; }

        [ScriptableMember]
        public int readyState { get; set; }

        [ScriptableMember]
        public string responseType { get; set; }

        [ScriptableMember]
        public int status { get; set; }

        [ScriptableMember]
        public string urlstring{
            // This reflects the absolute URI built by open.
            get { return this.uri.ToString() ; }
        }

        [ScriptableMember] 
        public ScriptObject onreadystatechange { get; set; }

        private static void RespCallback(IAsyncResult asynchronousResult){
            // End the operation
            try{
                SLXMLHttpRequest myRequestState = (SLXMLHttpRequest)asynchronousResult.AsyncState;
                try{
                    myRequestState.webResponse = (HttpWebResponse)myRequestState.request.EndGetResponse(asynchronousResult);
                }
                catch (WebException webEx) when (webEx.Response != null){
                    // An error status such as 404 comes as a WebException that carries the response
                    myRequestState.webResponse = (HttpWebResponse)webEx.Response;
                }
                myRequestState.status = (int)myRequestState.webResponse.StatusCode;
                Stream responseStream = myRequestState.webResponse.GetResponseStream();
                myRequestState.streamResponse = responseStream;
                // Each callback starts the next read only after handling the previous one, so
                // BufferRead is never shared by two reads in flight.
                responseStream.BeginRead(myRequestState.BufferRead, 0, BUFFER_SIZE, new AsyncCallback(ReadCallBack), myRequestState);
            }
            catch (WebException webEx){
                throw (webEx);
            }
        }
        private static void ReadCallBack(IAsyncResult asyncResult)
        {
            // Get the async state
            try{
                SLXMLHttpRequest myRequestState = (SLXMLHttpRequest)asyncResult.AsyncState;
                // Now the StreamResponse is an ASYNCHRONOUS stream - always be sure that you're NEVER using the synchronous stream instead!
                Stream responseStream = myRequestState.streamResponse;
                // then EndRead
                int read = responseStream.EndRead(asyncResult);
                // Gather the body's bytes; they are encoded as Base64 once, when the body has ended
                if (read > 0){
                    // The bytes are copied out before the next read reuses the buffer; a 2500-byte
                    // body arrives as 1024, 1024 and 452 bytes, then 0.
                    myRequestState.responseData.Write(myRequestState.BufferRead, 0, read);
                    responseStream.BeginRead(myRequestState.BufferRead, 0, BUFFER_SIZE, new AsyncCallback(ReadCallBack), myRequestState);
                }else{
                    // responseText holds Base64 rather than decoded text, so script must decode
                    // it.
                    myRequestState.responseText = Convert.ToBase64String(myRequestState.responseData.ToArray());
                    // Clearing the accumulator means a later send on the same object starts with
                    // an empty body.
                    myRequestState.responseData.SetLength(0);
                    responseStream.Close();
                    // allDone is static and is shared by every instance.
                    allDone.Set();
                    myRequestState.readyState = DONE;

                    // Calls into page script must run on the UI thread, but this callback runs on
                    // a background thread.
                    Deployment.Current.Dispatcher.BeginInvoke(() => {
                        if (myRequestState.onreadystatechange != null) {
                            myRequestState.onreadystatechange.InvokeSelf();
                        }
                    });
                }
            }
            catch (WebException webEx){
                throw (webEx);
            }
        }

    }
}

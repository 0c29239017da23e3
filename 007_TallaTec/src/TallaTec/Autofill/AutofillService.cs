/*
 * The browser extension's door into the program: an HttpListener on http://localhost:19756/ that reads
 * each JSON request, hands it to the AutofillHandler (which holds the request types, the key and the
 * tokens) and writes back its JSON response. The program starts it when it starts and stops it when it
 * exits.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using TallaTec.Support;

namespace TallaTec.Autofill
{
    public class AutofillService
    {
        const string LOCALHOST_URL = "http://localhost:19756/";

        private static AutofillService _instance = null;

        private HttpListener _listener;
        private Thread _thread;
        private volatile bool _isTerminating;

        public AutofillHandler Handler { get; }

        public static AutofillService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AutofillService();
                }

                return _instance;
            }
        }

        private AutofillService()
        {
            D.Func();
            Handler = new AutofillHandler();
        }

        public void Start()
        {
            D.Func();
            try
            {
                _listener = new HttpListener();
                _listener.Prefixes.Add(LOCALHOST_URL);
                _listener.Start();
                _thread = new Thread(ThreadFunc);
                _thread.Start();
            }
            catch (Exception e)
            {
                D.Error(e);
            }
        }

        public void Stop()
        {
            D.Func();
            _isTerminating = true;
            _listener.Close();
        }

        public void EraseData()
        {
            D.Func();
            Handler.EraseData();
        }

        private void OnHttpRequest(IAsyncResult result)
        {
            D.Func();

            HttpListenerContext context;
            try
            {
                context = _listener.EndGetContext(result);
            }
            catch (Exception e)
            {
                D.Error(e);
                return;
            }

            HttpListenerRequest httpRequest = context.Request;
            HttpListenerResponse httpResponse = context.Response;

            try
            {
                using (JsonTextReader reader = new JsonTextReader(new StreamReader(httpRequest.InputStream)))
                {
                    JsonSerializer serializer = NewJsonSerializer();

                    AutofillRequest request = serializer.Deserialize<AutofillRequest>(reader);

                    if (request != null)
                    {
                        AutofillResponse response = Handler.HandleRequest(request);

                        httpResponse.StatusCode = (int)HttpStatusCode.OK;
                        httpResponse.ContentType = "application/json";

                        StringWriter writer = new StringWriter();
                        serializer.Serialize(writer, response);

                        WriteHttpResponseContent(httpResponse, writer.ToString());
                    }
                    else
                    {
                        WriteHttpResponseContent(httpResponse, "TallaTec app is listening on localhost:19756");
                    }
                }
            }
            catch (Exception e)
            {
                D.Error(e);
                httpResponse.StatusCode = (int)HttpStatusCode.BadRequest;
                WriteHttpResponseContent(httpResponse, e.ToString());
            }
            finally
            {
                httpResponse.OutputStream.Close();
                httpResponse.Close();
            }
        }

        private static void WriteHttpResponseContent(HttpListenerResponse httpResponse, string content)
        {
            byte[] buffer = Encoding.UTF8.GetBytes(content);
            httpResponse.ContentLength64 = buffer.Length;
            httpResponse.OutputStream.Write(buffer, 0, buffer.Length);
        }

        private static JsonSerializer NewJsonSerializer()
        {
            return JsonSerializer.Create(new JsonSerializerSettings()
            {
                DefaultValueHandling = DefaultValueHandling.Ignore,
                NullValueHandling = NullValueHandling.Ignore
            });
        }

        private void ThreadFunc()
        {
            D.Func();
            while (!_isTerminating)
            {
                try
                {
                    var result = _listener.BeginGetContext(OnHttpRequest, _listener);
                    result.AsyncWaitHandle.WaitOne();
                    result.AsyncWaitHandle.Close();
                }
                catch (ThreadInterruptedException)
                {
                }
                catch (Exception e)
                {
                    D.Error(e);
                }
            }
        }
    }
}
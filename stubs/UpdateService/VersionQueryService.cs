// Stand-in for the update web service: answers the SOAP 1.1 operation QueryForProductUpdate
// (namespace http://sylezo.net/) by comparing the installed version with its latest version.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace UpdateService
{
    public class VersionQueryService
    {
        const string ServiceNamespace = "http://sylezo.net/";
        const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
        const string ServicePath = "/Updates/VersionQuery.asmx";

        readonly HttpListener listener = new HttpListener();
        readonly Version latestVersion;
        readonly string downloadUrl;

        public VersionQueryService(int port, Version latestVersion, string downloadUrl)
        {
            this.latestVersion = latestVersion;
            this.downloadUrl = downloadUrl;
            Url = "http://localhost:" + port + ServicePath;
            listener.Prefixes.Add("http://localhost:" + port + "/");
        }

        public string Url { get; private set; }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // the listener was closed
                }
                try
                {
                    Answer(context);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                }
            }
        }

        void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            if (!string.Equals(request.Url.AbsolutePath, ServicePath, StringComparison.OrdinalIgnoreCase))
            {
                response.StatusCode = 404;
                response.Close();
                return;
            }

            string body;
            int status = 200;
            try
            {
                if (request.HttpMethod != "POST" || (request.Headers["SOAPAction"] ?? "").Trim('"') != ServiceNamespace + "QueryForProductUpdate")
                    throw new InvalidOperationException("Only the SOAP action " + ServiceNamespace + "QueryForProductUpdate is served.");

                var doc = new XmlDocument();
                doc.Load(request.InputStream);
                var ns = new XmlNamespaceManager(doc.NameTable);
                ns.AddNamespace("soap", SoapNamespace);
                ns.AddNamespace("s", ServiceNamespace);
                var query = doc.SelectSingleNode("/soap:Envelope/soap:Body/s:QueryForProductUpdate", ns);
                var installedNode = query == null ? null : query.SelectSingleNode("s:installedVersion", ns);
                if (installedNode == null)
                    throw new InvalidOperationException("The request holds no QueryForProductUpdate/installedVersion.");
                var appIdNode = query.SelectSingleNode("s:appId", ns);

                var installed = new Version(installedNode.InnerText.Trim());
                bool updateAvailable = installed < latestVersion;
                Console.WriteLine("Query from {0} for {1} {2}: update {3}", request.RemoteEndPoint,
                    appIdNode == null ? "" : appIdNode.InnerText, installed, updateAvailable ? "available" : "not available");
                body = Envelope(w =>
                {
                    w.WriteStartElement("QueryForProductUpdateResponse", ServiceNamespace);
                    w.WriteStartElement("QueryForProductUpdateResult", ServiceNamespace);
                    w.WriteElementString("UpdateAvailable", ServiceNamespace, updateAvailable ? "true" : "false");
                    w.WriteElementString("Version", ServiceNamespace, latestVersion.ToString());
                    if (updateAvailable)
                        w.WriteElementString("DownloadUrl", ServiceNamespace, downloadUrl);
                    w.WriteEndElement();
                    w.WriteEndElement();
                });
            }
            catch (Exception e)
            {
                status = 500;
                body = Envelope(w =>
                {
                    w.WriteStartElement("soap", "Fault", SoapNamespace);
                    w.WriteElementString("faultcode", "soap:Client");
                    w.WriteElementString("faultstring", e.Message);
                    w.WriteEndElement();
                });
            }

            byte[] bytes = new UTF8Encoding(false).GetBytes(body);
            response.StatusCode = status;
            response.ContentType = "text/xml; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        static string Envelope(Action<XmlWriter> writeBody)
        {
            var text = new StringWriter();
            using (var w = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                w.WriteStartElement("soap", "Envelope", SoapNamespace);
                w.WriteStartElement("soap", "Body", SoapNamespace);
                writeBody(w);
                w.WriteEndElement();
                w.WriteEndElement();
            }
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + text;
        }
    }
}

// Stand-in for the vendor's update web service (SOAP QueryForProductUpdate). It listens on
// 127.0.0.1 and answers from the product id and installed version it is sent, against the latest
// version and download address it was given for that product.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace UpdateService
{
    public class LocalUpdateService : IDisposable
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Request = "http://lorsarix.net/";
        private static readonly XNamespace Info = "http://lorsarix.com/";

        private readonly HttpListener listener = new HttpListener();
        private readonly IDictionary<string, Tuple<Version, string>> latest;

        /// <summary>
        /// latest maps a product id to its newest version and where to download it.
        /// </summary>
        public LocalUpdateService(int port, IDictionary<string, Tuple<Version, string>> latest)
        {
            this.latest = latest;
            Url = "http://127.0.0.1:" + port + "/VersionQuery.asmx";
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Url { get; private set; }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    // The listener was closed.
                    return;
                }
                using (context.Response)
                {
                    var query = XDocument.Load(context.Request.InputStream).Descendants(Request + "QueryForProductUpdate").Single();
                    var body = Encoding.UTF8.GetBytes(Answer((string)query.Element(Request + "appId"), (string)query.Element(Request + "installedVersion")).ToString());
                    context.Response.ContentType = "text/xml; charset=utf-8";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
            }
        }

        private XDocument Answer(string appId, string installedVersion)
        {
            Tuple<Version, string> newest;
            bool available = latest.TryGetValue(appId ?? "", out newest) && newest.Item1 > Version.Parse(installedVersion);
            var result = new XElement(Request + "QueryForProductUpdateResult",
                new XElement(Info + "UpdateAvailable", available ? "true" : "false"));
            if (available)
            {
                result.Add(new XElement(Info + "Version", newest.Item1.ToString()), new XElement(Info + "DownloadUrl", newest.Item2));
            }
            return new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap),
                new XElement(Soap + "Body", new XElement(Request + "QueryForProductUpdateResponse", result))));
        }

        public void Dispose()
        {
            listener.Close();
        }
    }

    public static class Program
    {
        /// <summary>
        /// UpdateService PORT PRODUCT=VERSION=URL ... serves until Enter is pressed.
        /// </summary>
        public static void Main(string[] args)
        {
            var latest = args.Skip(1).Select(arg => arg.Split(new[] { '=' }, 3))
                .ToDictionary(parts => parts[0], parts => Tuple.Create(Version.Parse(parts[1]), parts[2]));
            using (var service = new LocalUpdateService(int.Parse(args[0]), latest))
            {
                Console.WriteLine("Update service at " + service.Url);
                Console.ReadLine();
            }
        }
    }
}

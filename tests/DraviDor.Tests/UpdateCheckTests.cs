using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using LanvoNor.net.lorsarix.webservices;
using Xunit;

namespace DraviDor.Tests
{
    /// <summary>
    /// The update query against a local service on this machine, which answers the SOAP call as
    /// the update service does. UpdateChecker hands the answer on through WPF's dispatcher, which
    /// Mono lacks, so the query is made as UpdateChecker makes it.
    /// </summary>
    public class UpdateCheckTests
    {
        [Fact]
        public void AnAvailableUpdateCarriesItsDownloadAndAFailedCallIsAnError()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();

            var server = new HttpListener();
            server.Prefixes.Add(url);
            server.Start();
            string request = null;
            new Thread(() =>
            {
                var context = server.GetContext();
                request = new StreamReader(context.Request.InputStream).ReadToEnd();
                var body = Encoding.UTF8.GetBytes(
                    "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                    "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" +
                    "<QueryForProductUpdateResponse xmlns=\"http://lorsarix.net/\"><QueryForProductUpdateResult>" +
                    "<UpdateAvailable xmlns=\"http://lorsarix.com/\">true</UpdateAvailable>" +
                    "<DownloadUrl xmlns=\"http://lorsarix.com/\">http://127.0.0.1/setup.exe</DownloadUrl>" +
                    "</QueryForProductUpdateResult></QueryForProductUpdateResponse></soap:Body></soap:Envelope>");
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }).Start();

            LanvoNor.Properties.Settings.Default["LanvoNor_net_lorsarix_webservices_VersionQuery"] = url + "VersionQuery.asmx";
            try
            {
                var available = Query();
                Assert.Null(available.Error);
                Assert.True(available.Result.UpdateAvailable);
                Assert.Equal("http://127.0.0.1/setup.exe", available.Result.DownloadUrl);
                Assert.Contains("TEST_ID", request);
                Assert.Contains("1.2.3.4", request);

                server.Stop();
                Assert.NotNull(Query().Error);
            }
            finally
            {
                server.Close();
            }
        }

        private static QueryForProductUpdateCompletedEventArgs Query()
        {
            QueryForProductUpdateCompletedEventArgs result = null;
            var done = new ManualResetEvent(false);
            var query = new VersionQuery();
            query.QueryForProductUpdateCompleted += (sender, args) =>
            {
                result = args;
                done.Set();
            };
            query.QueryForProductUpdateAsync("TEST_ID", "1.2.3.4");
            Assert.True(done.WaitOne(TimeSpan.FromSeconds(30)));
            return result;
        }
    }
}

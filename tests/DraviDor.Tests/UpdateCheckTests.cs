using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LanvoNor.net.lorsarix.webservices;
using UpdateService;
using Xunit;

namespace DraviDor.Tests
{
    /// <summary>
    /// The update query against the stand-in update service on this machine. UpdateChecker hands
    /// the answer on through WPF's dispatcher, which Mono lacks, so the query is made as
    /// UpdateChecker makes it.
    /// </summary>
    public class UpdateCheckTests
    {
        [Fact]
        public void ANewerVersionIsOfferedTheSameIsNotAndASilentServiceIsAnError()
        {
            // Port 0 lets the system pick a free port. It is released at once so the local service
            // can bind to it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var latest = new Dictionary<string, Tuple<Version, string>> { { "TEST_ID", Tuple.Create(new Version(2, 0, 0, 0), "http://127.0.0.1/setup.exe") } };
            using (var service = new LocalUpdateService(port, latest))
            {
                // The service proxy reads its address from this settings key, so it is pointed at
                // the local service here.
                LanvoNor.Properties.Settings.Default["LanvoNor_net_lorsarix_webservices_VersionQuery"] = service.Url;

                var older = Query("1.2.3.4");
                Assert.Null(older.Error);
                Assert.True(older.Result.UpdateAvailable);
                Assert.Equal("http://127.0.0.1/setup.exe", older.Result.DownloadUrl);

                // An equal version offers no update.
                Assert.False(Query("2.0.0.0").Result.UpdateAvailable);
            }
            // Once the service is disposed nothing answers, and the completion carries an error.
            Assert.NotNull(Query("1.2.3.4").Error);
        }

        private static QueryForProductUpdateCompletedEventArgs Query(string installedVersion)
        {
            QueryForProductUpdateCompletedEventArgs result = null;
            // The completed event may come on another thread. The wait gives the result a point to
            // arrive by, and 30 seconds bounds a hang.
            var done = new ManualResetEvent(false);
            var query = new VersionQuery();
            query.QueryForProductUpdateCompleted += (sender, args) =>
            {
                result = args;
                done.Set();
            };
            query.QueryForProductUpdateAsync("TEST_ID", installedVersion);
            Assert.True(done.WaitOne(TimeSpan.FromSeconds(30)));
            return result;
        }
    }
}

/*
 * Asks a web service for a newer version on a background thread and reports the outcome on the
 * calling thread's dispatcher. The entry assembly's version and a configured update id are sent.
 * The completion handler turns the reply into an UpdateCheckResult and posts it with BeginInvoke,
 * so onCheckCompleted runs asynchronously on the thread that called Check.
 */
using LanvoNor.net.lorsarix.webservices;
using DraviDor.Model;
using System;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;

namespace DraviDor
{
    public static class UpdateChecker
    {
        public static void Check(Action<UpdateCheckResult> onCheckCompleted)
        {
            string versionString = Assembly.GetEntryAssembly().GetName().Version.ToString();

            // The dispatcher is captured before the thread starts so the callback returns to the
            // caller's thread. That thread must be running its dispatcher for the callback to
            // execute.
            var dispatcher = Dispatcher.CurrentDispatcher;
            new Thread(() =>
            {
                VersionQuery query = new VersionQuery();
                query.QueryForProductUpdateCompleted += (sender, args) =>
                {
                    UpdateCheckResult result = null;
                    if (args.Error != null)
                    {
                        // Any error maps to Error, and DownloadUrl is set only when an update is
                        // available.
                        result = new UpdateCheckResult(UpdateStatus.Error, null);
                    }
                    else if (!args.Result.UpdateAvailable)
                    {
                        result = new UpdateCheckResult(UpdateStatus.NoUpdate, null);
                    }
                    else
                    {
                        result = new UpdateCheckResult(UpdateStatus.UpdateAvailable, args.Result.DownloadUrl);
                    }
                    dispatcher.BeginInvoke(onCheckCompleted, result);
                };
                query.QueryForProductUpdateAsync(ApplicationConstants.SkuSettings.UpdateId, versionString);
            }).Start();
        }
    }

    public class UpdateCheckResult
    {
        public readonly UpdateStatus Status;
        public readonly string DownloadUrl;

        public UpdateCheckResult(UpdateStatus status, string downloadUrl)
        {
            Status = status;
            DownloadUrl = downloadUrl;
        }
    }
}

/*
 * Checks for a newer version on a separate thread and reports back on the caller's dispatcher. The
 * entry assembly's version and the configured update id go to VersionQuery's asynchronous query.
 * Its completion handler turns the outcome into an UpdateCheckResult and posts onCheckCompleted
 * through the dispatcher captured at the call.
 */
using System;
using System.Reflection;
using AnimationApp.net.sylezo.webservices;
using ICanAnimate2.Model;
using System.Threading;
using System.Windows.Threading;

namespace ICanAnimate2
{
    public static class UpdateChecker
    {
        public static void Check(Action<UpdateCheckResult> onCheckCompleted)
        {
            var versionString = Assembly.GetEntryAssembly().GetName().Version.ToString();
            // Captured on the calling thread so the callback runs there, not on the worker thread
            // or wherever the completion event fires.
            var dispatcher = Dispatcher.CurrentDispatcher;

            var updateCheckThread = new Thread(() =>
                {
                    var vq = new VersionQuery();
                    vq.QueryForProductUpdateCompleted += (sender, args) =>
                        {
                            UpdateCheckResult result = null;

                            // The error is checked before Result is read; only an available update
                            // carries a download URL.
                            if (args.Error != null)
                            {
                                result = new UpdateCheckResult(UpdateStatus.Error, null);
                            }
                            else if (args.Result.UpdateAvailable)
                            {
                                result = new UpdateCheckResult(
                                    UpdateStatus.UpdateAvailable,
                                    args.Result.DownloadUrl);
                            }
                            else
                            {
                                result = new UpdateCheckResult(UpdateStatus.NoUpdate, null);
                            }

                            dispatcher.BeginInvoke(onCheckCompleted, result);
                        };
                    vq.QueryForProductUpdateAsync(ApplicationConstants.SkuSettings.UpdateId, versionString);

                });
            updateCheckThread.Start();
        }
    }
}

namespace ICanAnimate2
{
    /// <summary>
    /// What UpdateChecker.Check reports: the status, and the download URL when an update is available.
    /// </summary>
    public class UpdateCheckResult
    {
        public UpdateCheckResult(UpdateStatus status, string downloadUrl)
        {
            Status = status;
            DownloadUrl = downloadUrl;
        }

        public UpdateStatus Status { get; private set; }
        public string DownloadUrl { get; private set; }
    }
}

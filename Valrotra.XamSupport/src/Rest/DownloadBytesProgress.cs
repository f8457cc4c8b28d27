namespace Valrotra.XamSupport.Rest
{
    /// <summary>
    /// How many bytes of a transfer are done, out of the total.
    /// </summary>
    public class DownloadBytesProgress
    {
        public DownloadBytesProgress(long bytesReceived, long totalBytes)
        {
            BytesReceived = bytesReceived;
            TotalBytes = totalBytes;
        }

        public long BytesReceived { get; private set; }

        public long TotalBytes { get; private set; }
    }
}

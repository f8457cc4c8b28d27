namespace Valrotra.XamSupport.Rest
{
    /// <summary>
    /// Outcome of an operation that reports a message instead of contents.
    /// </summary>
    public class RestResponse
    {
        public bool ResponseSuccess { get; set; }

        public string ResponseMessage { get; set; }

        public int HttpResponseCode { get; set; }
    }
}

namespace Valrotra.XamSupport.Rest
{
    /// <summary>
    /// Outcome of a call whose answer is read as T. ResponseSuccess follows the HTTP status;
    /// ErrorMessage holds the server's "Message" on an error status, or the exception's message
    /// when the call could not be made.
    /// </summary>
    public class RestResponse<T>
    {
        public bool ResponseSuccess { get; set; }

        public T ResponseContents { get; set; }

        public string ErrorMessage { get; set; }

        public int HttpResponseCode { get; set; }
    }
}

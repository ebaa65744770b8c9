namespace Quavonix.DeviceCentral.Common
{
    /// <summary>
    /// The service's reply to a REST call.
    /// </summary>
    public class Response
    {
        public bool IsSuccessful { get; set; }

        public string ErrorMessage { get; set; }
    }
}

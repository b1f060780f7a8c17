// Stand-in for libcurl.NET (SeasideResearch.LibCurlNet), which is not served here: the HTTP status
// and body of a request made by CurlHttpService.
namespace SeasideResearch.LibCurlNet
{
    public class CurlHttpResponse<T>
    {
        public int ResponseCode { get; set; }

        public T Result { get; set; }
    }

    /// <summary>
    /// A response whose body is read as UTF-8 text.
    /// </summary>
    public class CurlHttpResponse : CurlHttpResponse<string>
    {
    }
}

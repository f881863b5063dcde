using System.Net;

namespace SYNCNELClientCore {
    /// <summary>
    /// comprehensive class which contains API call metadata and result
    /// </summary>
    public class ApiResult {
        /// <summary>
        /// Holds the HTTP status of the response; GetAllResponse also sets it to OK when no
        /// response came back, so WebStatusCode must be checked as well.
        /// </summary>
        public HttpStatusCode ApiStatusCode { get; set; }
        public WebExceptionStatus WebStatusCode { get; set; }
        public string ResultBody { get; set; }
        public object TypedBody { get; set; }
    }

    public class Class1 {
    }
}

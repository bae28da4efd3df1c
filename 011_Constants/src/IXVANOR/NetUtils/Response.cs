/*
 * Carries the result of a network call: a validity flag, output text and an HTTP status, plus a
 * callback delegate type for passing it on.
 */
using System.Net;

namespace IXVANOR.NetUtils
{
    public class Response
    {
        public delegate void ResponseCallback(Response parameters);

        /// <summary>
        /// The defaults describe a failed call: not valid, empty output, status NotFound.
        /// </summary>
        public Response()
        {
            IsValid = false;
            Output = string.Empty;
            HttpCode = HttpStatusCode.NotFound;
        }

        public Response(bool isValid, HttpStatusCode code, string message)
        {
            IsValid = isValid;
            Output = message;
            HttpCode = code;
        }

        public bool IsValid;

        public string Output;
        public HttpStatusCode HttpCode;
    }
}

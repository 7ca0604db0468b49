/*
 * Holds an HTTP status code and a response string as two public fields.
 */
using System.Net;

namespace Rabbit2.Services.Models
{
    public class SendDataFilesResponse
    {
        public HttpStatusCode StatusCode;
        public string Response;
        public SendDataFilesResponse()
        {
        }
    }
}

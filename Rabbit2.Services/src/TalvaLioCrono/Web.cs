using System;
using System.Net.Http;

namespace Rabbit2.Services.TalvaLioCrono
{
    /// <summary>
    /// Calls to the TalvaLio Crono web service at AppSettings.ApiBackUrl.
    /// </summary>
    public static class Web
    {
        internal static readonly HttpClient Client = new HttpClient();

        /// <summary>
        /// GET {ApiBackUrl}/ping. True when the server answers 200; status holds the answer text,
        /// or the error when the server can't be reached.
        /// </summary>
        public static bool GetPing(out string status)
        {
            try
            {
                var answer = Client.GetAsync(AppSettings.ApiBackUrl.TrimEnd('/') + "/ping").Result;
                status = answer.Content.ReadAsStringAsync().Result;
                return answer.StatusCode == System.Net.HttpStatusCode.OK;
            }
            catch (Exception ex)
            {
                status = ex.GetBaseException().Message;
                return false;
            }
        }
    }
}

// Stands in for the engine's WWW: a POST of a form that runs on a background thread with
// HttpClient while frames go on; isDone, text, error.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW
    {
        /// <summary>
        /// Requests here fail after 30 s; Unity's WWW sets no timeout.
        /// </summary>
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        private volatile bool done;
        private string answer = "";
        private string failure;

        public WWW(string url, WWWForm form)
        {
            List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>(form.fields);
            Task.Run(async delegate {
                try
                {
                    HttpResponseMessage response = await client.PostAsync(url, new FormUrlEncodedContent(fields));
                    byte[] body = await response.Content.ReadAsByteArrayAsync();
                    if (response.IsSuccessStatusCode)
                    {
                        answer = System.Text.Encoding.UTF8.GetString(body);
                    }
                    else
                    {
                        failure = string.Format("{0} {1}", (int)response.StatusCode, response.ReasonPhrase);
                    }
                }
                catch (Exception e)
                {
                    failure = e.InnerException != null ? e.InnerException.Message : e.Message;
                }
                finally
                {
                    done = true;
                }
            });
        }

        public bool isDone { get { return done; } }

        public string text { get { return done ? answer : ""; } }

        public string error { get { return done ? failure : null; } }
    }
}

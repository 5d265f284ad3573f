// Stand-in for the Unity engine's WWW and WWWForm (not Unity itself): a real HTTP POST of the
// form's fields through the framework's HttpClient.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
    }

    public class WWW : IDisposable
    {
        private static readonly HttpClient client = new HttpClient();
        private readonly Task<Tuple<string, string>> request;

        /// <summary>Starts a POST of the form to url; isDone once it is answered or has failed.</summary>
        public WWW(string url, WWWForm form)
        {
            request = Post(url, form);
        }

        private static async Task<Tuple<string, string>> Post(string url, WWWForm form)
        {
            try
            {
                using (HttpResponseMessage reply = await client.PostAsync(url, new FormUrlEncodedContent(form.fields)))
                {
                    string body = await reply.Content.ReadAsStringAsync();
                    string error = reply.IsSuccessStatusCode ? null : (int)reply.StatusCode + " " + reply.ReasonPhrase;
                    return Tuple.Create(body, error);
                }
            }
            catch (Exception e)
            {
                return Tuple.Create(string.Empty, e.Message);
            }
        }

        public bool isDone { get { return request.IsCompleted; } }
        public string text { get { return isDone ? request.Result.Item1 : string.Empty; } }
        public string error { get { return isDone ? request.Result.Item2 : null; } }

        public void Dispose() { }
    }
}

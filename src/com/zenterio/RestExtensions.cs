using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace com.zenterio {
    /// <summary>
    /// Requests run on the thread pool, so the caller is not blocked; a failure is printed, never
    /// thrown. The returned Task lets a caller wait.
    /// </summary>
    public static class RestExtensions {
        static readonly HttpClient client = new HttpClient();

        public static Task GET<T>(Uri uri, Action<T> onResult) {
            return send(() => client.GetAsync(uri), onResult);
        }

        /// <summary>
        /// The fields are sent form-encoded.
        /// </summary>
        public static Task POST<T>(Uri uri, Dictionary<string, string> fields, Action<T> onResult = null) {
            return send(() => client.PostAsync(uri, new FormUrlEncodedContent(fields)), onResult);
        }

        static Task send<T>(Func<Task<HttpResponseMessage>> request, Action<T> onResult) {
            return Task.Run(async () => {
                try {
                    var response = await request();
                    response.EnsureSuccessStatusCode();
                    var body = await response.Content.ReadAsStringAsync();
                    onResult.InvokeIfNotNull((T) (object) body);
                } catch (Exception e) {
                    Log.printStacktrace(e);
                }
            });
        }
    }
}

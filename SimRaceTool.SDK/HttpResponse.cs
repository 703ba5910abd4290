/*
 * Generic JSON envelope that maps the code, msg and data keys onto Code, Message and Content.
 */
using System.Text.Json.Serialization;

namespace SimRaceTool.SDK
{
    internal class HttpResponse<T>
    {
        [JsonPropertyName("code")]
        public int Code { get; set; }

        [JsonPropertyName("msg")]
        public string Message { get; set; }

        [JsonPropertyName("data")]
        public T Content { get; set; }
    }
}

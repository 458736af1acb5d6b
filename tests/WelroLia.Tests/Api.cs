using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace WelroLia.Tests
{
    /// <summary>Calls the web API in a test server, as the registered agent.</summary>
    static class Api
    {
        static readonly HttpClient client = WebHostTests.Client(WebHostTests.Server());

        public static async Task<(HttpStatusCode Status, string Body)> Send(string method, string path, string json = null)
        {
            var request = new HttpRequestMessage(new HttpMethod(method), path)
            {
                Content = new StringContent(json ?? string.Empty, Encoding.UTF8, "application/json")
            };
            var response = await client.SendAsync(request);
            return (response.StatusCode, await response.Content.ReadAsStringAsync());
        }

        public static JToken Json(this (HttpStatusCode Status, string Body) answer) => JToken.Parse(answer.Body);
    }
}

using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace API_PRILAZA.Tests
{
    public class ServiceTests
    {
        static readonly HttpClient Client = CreateClient();

        static HttpClient CreateClient()
        {
            var config = new HttpConfiguration();
            WebApiConfig.Register(config);
            return new HttpClient(new HttpServer(config)) { BaseAddress = new Uri("http://localhost/") };
        }

        static Task<HttpResponseMessage> Post(string route, object body) =>
            Client.PostAsync(route, new StringContent(body == null ? "null" : JObject.FromObject(body).ToString(), Encoding.UTF8, "application/json"));

        static async Task<JToken> Read(Task<HttpResponseMessage> request)
        {
            var response = await request;
            Assert.True(response.StatusCode == HttpStatusCode.OK, response.ReasonPhrase);
            return JToken.Parse(await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task GenderCatalogIsShipped()
        {
            var genders = await Read(Client.GetAsync("API/PRILAZA/Catalog/GetGenere"));
            Assert.Equal(3, ((JArray)genders).Count);
        }
    }
}

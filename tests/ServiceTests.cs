/*
 * Runs the Web API routes in memory, posting JSON bodies and checking the JSON that comes back.
 * Every request goes through one shared HttpClient whose handler is an HttpServer built from
 * WebApiConfig, so no network listener is involved. Tests create their own rows with fresh numbers
 * from NewId or fresh e-mail addresses, then read them back by id or business. Refused requests
 * are expected to come back as 404 Not Found.
 */
using System;
using System.Linq;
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
        /// <summary>
        /// Static, so one client and one in-process server serve every test.
        /// </summary>
        static readonly HttpClient Client = CreateClient();

        static HttpClient CreateClient()
        {
            var config = new HttpConfiguration();
            WebApiConfig.Register(config);
            return new HttpClient(new HttpServer(config)) { BaseAddress = new Uri("http://localhost/") };
        }

        /// <summary>
        /// A null body goes out as the JSON literal null rather than as an empty body; any other
        /// object is serialized with its property names as written.
        /// </summary>
        static Task<HttpResponseMessage> Post(string route, object body) =>
            Client.PostAsync(route, new StringContent(body == null ? "null" : JObject.FromObject(body).ToString(), Encoding.UTF8, "application/json"));

        static async Task<JToken> Read(Task<HttpResponseMessage> request)
        {
            var response = await request;
            // Any status but 200 fails the test, with the reason phrase as the message. The body
            // may be an array or an object, so callers index it either with [0] or with a key such
            // as Table.
            Assert.True(response.StatusCode == HttpStatusCode.OK, response.ReasonPhrase);
            return JToken.Parse(await response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// Starts at a random number from 1,000,000 to 99,999,999, so a run rarely reuses the ids
        /// of an earlier one. Interlocked gives each call a distinct value, even when tests run in
        /// parallel.
        /// </summary>
        static int lastId = new Random().Next(1000000, 100000000);
        static int NewId() => System.Threading.Interlocked.Increment(ref lastId);

        /// <summary>
        /// The password defaults to Secreto123, the value the sign-in test sends; passing another
        /// pwd exercises the password rule.
        /// </summary>
        static Task<HttpResponseMessage> NewClient(string email, string pwd = "Secreto123") =>
            Post("API/PRILAZA/Client/SetClientNew", new { nombre = "Ana", apellido1 = "Ruiz", apellido2 = "Paz", idGenero = 1, telefono = "5550001", Pwd = pwd, email });

        /// <summary>
        /// Creates a location with CveLocation 7 and returns the idUbicacion of the first row.
        /// </summary>
        static async Task<int> NewLocation(int business) =>
            (int)(await Read(Post("API/PRILAZA/Location/SetLocationOnBusiness", new { CveLocation = 7, DesLocation = "Mesa junto a la ventana", IDLocation = 1, IDBussiness = business, attending = 1 })))[0]["idUbicacion"];

        static Task<HttpResponseMessage> NewProduct(int business, string name) =>
            Post("API/PRILAZA/Product/SetAddProductOnInventory", new { Name = name, IdTypeProd = 1, IdOriginProd = 2, IdInUnid = 3, IdBusiness = business, IdFam = 4, Cant = "5", Cost = "10.25", Price = "19.50", IdProveedor = "P1", UrlImg = "taco.png", TypeImg = "1", idUsuario = "9" });

        /// <summary>
        /// Sends the same body to whichever Order action is named, with quantity 2 and the business
        /// as a string.
        /// </summary>
        static Task<HttpResponseMessage> OrderRequest(string action, int location, int product, int business) =>
            Post("API/PRILAZA/Order/" + action, new { IdUser = 3, IDClient = 4, UserAttending = "mesero", IDLocatacion = location, IDProduct = product, CantProduct = 2, UserAttend = "cocina", IdBusiness = business.ToString() });

        [Fact]
        public async Task CatalogsAndFamilies()
        {
            // Exactly three genders are expected.
            Assert.Equal(3, ((JArray)await Read(Client.GetAsync("API/PRILAZA/Catalog/GetGenere"))).Count);
            int business = NewId();
            var added = await Read(Post("API/PRILAZA/Catalog/SetFamily", new { Negocio = business.ToString(), Familia = "Bebidas" }));
            Assert.Equal("Bebidas", (string)added["Table"][0]["Familia"]);
            var families = await Read(Client.GetAsync("API/PRILAZA/Catalog/GetFamily"));
            Assert.Contains(families, family => (int)family["idNegocio"] == business && (string)family["Familia"] == "Bebidas");
            // A business that is not a number is refused with 404.
            Assert.Equal(HttpStatusCode.NotFound, (await Post("API/PRILAZA/Catalog/SetFamily", new { Negocio = "Centro", Familia = "Bebidas" })).StatusCode);
        }

        [Fact]
        public async Task CategoryIsAddedOncePerBusiness()
        {
            int business = NewId();
            var category = new { Name = "Postres", IdTypeProd = 1, IdOriginProd = 0, IdNegocio = business };
            var added = await Read(Post("API/PRILAZA/Category/SetAddCategory", category));
            // RESPONSESQL 1 marks a new category, and a fresh business then lists exactly that
            // one.
            Assert.Equal(1, (int)added[0]["RESPONSESQL"]);
            var listed = await Read(Client.GetAsync("API/PRILAZA/Category/GetCategoryByBusiness/" + business));
            Assert.Equal((int)added[0]["idCategoria"], (int)listed.Single()["idCategoria"]);
            // The same body posted to a product route on the category controller is expected to
            // give 404.
            Assert.Equal(HttpStatusCode.NotFound, (await Post("API/PRILAZA/Category/SetAddProductOnInventory", category)).StatusCode);
        }

        [Fact]
        public async Task ClientIsRegisteredReadAndListedWithoutPassword()
        {
            string email = Guid.NewGuid() + "@mail.com";
            var row = (await Read(NewClient(email)))["Table"].Single();
            // The registration row must not carry the password back.
            Assert.Null(row["Pwd"]);
            int id = (int)row["idCliente"];
            Assert.Equal(email, (string)(await Read(Client.GetAsync("API/PRILAZA/Client/GetClientByID/" + id)))["Table"][0]["email"]);
            Assert.Contains(await Read(Client.GetAsync("API/PRILAZA/Client/GetClientAllBusiness/" + id)), client => (int)client["idCliente"] == id);
        }

        [Fact]
        public async Task ClientRegistrationRules()
        {
            string email = Guid.NewGuid() + "@mail.com";
            // The weak password must be refused without storing the client; otherwise the
            // registration just after would fail as a duplicate, as the next request shows.
            Assert.Equal(HttpStatusCode.NotFound, (await NewClient(email, "debil")).StatusCode);
            await Read(NewClient(email));
            Assert.Equal(HttpStatusCode.NotFound, (await NewClient(email)).StatusCode);
            // Id 0 is expected to give 404.
            Assert.Equal(HttpStatusCode.NotFound, (await Client.GetAsync("API/PRILAZA/Client/GetClientByID/0")).StatusCode);
        }

        [Fact]
        public async Task ClientSignsInUntilDisabledAndKeepsSocialMedia()
        {
            string email = Guid.NewGuid() + "@mail.com";
            int id = (int)(await Read(NewClient(email)))["Table"][0]["idCliente"];
            // The e-mail serves as the user name, and the client comes back under Detalle; the
            // password one character off (Secreto124) gives 404.
            var signedIn = await Read(Post("API/Login/Access/GetUserAccess", new { User = email, Pwd = "Secreto123" }));
            Assert.Equal(id, (int)signedIn["Detalle"][0]["idCliente"]);
            Assert.Equal(HttpStatusCode.NotFound, (await Post("API/Login/Access/GetUserAccess", new { User = email, Pwd = "Secreto124" })).StatusCode);

            var media = await Read(Post("API/PRILAZA/Client/SetClientSaveDataMedia", new { id, userMedia = 77, redMedia = 2 }));
            Assert.Equal(77, (int)media[0]["usuarioMedia"]);
            Assert.Equal(2, (int)media[0]["redMedia"]);
            // Status 0 disables the client, after which even the right password is refused.
            Assert.Equal(0, (int)(await Read(Post("API/PRILAZA/Client/SetClientEnabled", new { id, status = 0 })))[0]["status"]);
            Assert.Equal(HttpStatusCode.NotFound, (await Post("API/Login/Access/GetUserAccess", new { User = email, Pwd = "Secreto123" })).StatusCode);
        }

        [Fact]
        public async Task EmployeeSignsInWithKey()
        {
            string key = "EMP" + NewId();
            var employee = await Read(Post("API/PRILAZA/Employee/SetEmployee", new { nombre = "Luis", apellido1 = "Mora", apellido2 = "Gil", telefono = "5550002", IdNegocio = 8, CveEmpleado = key }));
            // The employee's key serves as both user name and password.
            var signedIn = await Read(Post("API/Login/Access/GetEmpAccess", new { UserBusiness = key, Pwd = key }));
            Assert.Equal((int)employee["Table"][0]["idEmpleado"], (int)signedIn[0]["idEmpleado"]);
            Assert.Equal(HttpStatusCode.NotFound, (await Post("API/Login/Access/GetEmpAccess", new { UserBusiness = key, Pwd = "otra" })).StatusCode);
        }

        [Fact]
        public async Task LocationIsAddedFoundAndChangesStatus()
        {
            int business = NewId();
            int location = await NewLocation(business);
            // Reads back the CveLocation 7 that NewLocation sent.
            Assert.Equal(7, (int)(await Read(Client.GetAsync("API/PRILAZA/Location/GetLocationOnBussinessByID/" + location)))[0]["CveLocation"]);
            // This listing is a POST with an empty object body, and a fresh business holds exactly
            // the one location.
            Assert.Equal(location, (int)(await Read(Post("API/PRILAZA/Location/GetLocationBusiness/" + business, new { }))).Single()["idUbicacion"]);
            Assert.Equal(0, (int)(await Read(Post("API/PRILAZA/Location/SetLocationStatus", new { id = location, status = 0 })))[0]["Status"]);
        }

        [Fact]
        public async Task MenuEntryIsAdded()
        {
            var entry = await Read(Post("API/PRILAZA/Menu/SetAddMenuByBusines", new { cveCarta = 1, IdInventario = 2, IdCategoria = 3, IdExon = 4, IdElaboraUb = 5, IdHorario = 6, nombre = "Enchiladas", descripcion = "Verdes con pollo", idDependencia = 9, IdNegocio = 10 }));
            Assert.Equal("Verdes con pollo", (string)entry[0]["descripcion"]);
            Assert.Equal(10, (int)entry[0]["IdNegocio"]);
        }

        [Fact]
        public async Task OrderIsOpenedFilledAndRead()
        {
            int business = NewId(), location = await NewLocation(business);
            int product = (int)(await Read(NewProduct(business, "Taco")))[0]["idInventario"];
            // Adding a product before any order has locked the location gives 404.
            Assert.Equal(HttpStatusCode.NotFound, (await OrderRequest("SetOrderRequestAddProduct", location, product, business)).StatusCode);

            var opened = await Read(OrderRequest("SetLockOnLocationByOrder", location, product, business));
            int order = (int)opened[0]["idOrden"];
            // A second lock on the already locked location gives 404.
            Assert.Equal(HttpStatusCode.NotFound, (await OrderRequest("SetLockOnLocationByOrder", location, product, business)).StatusCode);
            // Once the location is locked, adding a product joins the same order; the same request
            // with business + 1 is refused.
            Assert.Equal(order, (int)(await Read(OrderRequest("SetOrderRequestAddProduct", location, product, business)))[0]["idOrden"]);
            Assert.Equal(HttpStatusCode.NotFound, (await OrderRequest("SetOrderRequestAddProduct", location, product, business + 1)).StatusCode);

            var read = await Read(Client.GetAsync("API/PRILAZA/Order/GetOrder/" + order));
            Assert.Equal(location, (int)read["Head"][0]["idUbicacion"]);
            // The single detail line carries the price 19.5 that NewProduct sent as "19.50", and
            // the location view shows the quantity 2 from OrderRequest.
            Assert.Equal(19.5m, (decimal)read["Detalle"].Single()["Precio"]);
            var lines = await Read(Client.GetAsync($"API/PRILAZA/Location/GetOrderLocationDetail/{location}/{order}"));
            Assert.Equal(2, (int)lines.Single()["Cantidad"]);
        }

        [Fact]
        public async Task PaymentsAreKeptByClientAndBusiness()
        {
            // Exactly three payment types are expected.
            Assert.Equal(3, ((JArray)await Read(Client.GetAsync("API/PRILAZA/Payment/GetPayment"))).Count);
            int client = NewId(), business = NewId();
            var kept = await Read(Post("API/PRILAZA/Payment/SetPaymentByClient", new { cliente = client, tipo = 2, negocio = business }));
            Assert.Equal(2, (int)kept[0]["idTipoPago"]);
            Assert.Equal(client, (int)(await Read(Client.GetAsync("API/PRILAZA/Payment/GetPaymentByClient/" + client))).Single()["idCliente"]);
            var inBusiness = await Read(Client.GetAsync($"API/PRILAZA/Payment/GetPaymentByClientByBusiness/{client}/{business}"));
            // Type 2 is expected to read back as Tarjeta de credito.
            Assert.Equal("Tarjeta de credito", (string)inBusiness.Single()["TipoPago"]);
            // The card number goes out as a JSON number and must come back as the same digits in a
            // string.
            var card = await Read(Post("API/PRILAZA/Payment/SetCardPayClient", new { tarjeta = 4111111111111111, chain = 1, usuarioOpen = 5, Idcliente = client, IdtipoTarjeta = 2, Idnegocio = business }));
            Assert.Equal("4111111111111111", (string)card[0]["tarjeta"]);
        }

        [Fact]
        public async Task ProductIsAddedOncePerBusinessAndListed()
        {
            int business = NewId();
            Assert.Equal(1, (int)(await Read(NewProduct(business, "Agua")))[0]["RESPONSESQL"]);
            // The same product name in the same business is refused with 404.
            Assert.Equal(HttpStatusCode.NotFound, (await NewProduct(business, "Agua")).StatusCode);
            var product = (await Read(Client.GetAsync("API/PRILAZA/Product/GetProductsByBusiness/" + business)))["Table"].Single();
            // Cant "5" and Cost "10.25", sent as strings, come back as the numbers 5 and 10.25.
            Assert.Equal(5, (int)product["cantidad"]);
            Assert.Equal(10.25m, (decimal)product["costo"]);
        }

        [Fact]
        public async Task EmptyBodyIsRefused()
        {
            // The JSON null body from Post's null case is refused with 404.
            Assert.Equal(HttpStatusCode.NotFound, (await Post("API/PRILAZA/Order/SetLockOnLocationByOrder", null)).StatusCode);
        }
    }
}

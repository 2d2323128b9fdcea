/*
 * Exposes client operations as Web API endpoints: creating a client, fetching one client or the
 * full client list, changing a client's status and saving its social media data. Each action
 * follows the same path: it reads the request body or route value, builds SQL parameters, runs a
 * query from ClsQry through a new ClsConection, answers 404 when no rows come back, and otherwise
 * returns the rows as JSON. Any exception thrown along the way also ends as a 404, carrying the
 * exception message as its reason phrase.
 */
using System;
using System.Data;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Http;
using System.Data.SqlClient;
using Newtonsoft.Json;
using API_PRILAZA.Conection;

namespace API_PRILAZA.Controllers.Client
{
    [RoutePrefix("API/PRILAZA/Client")]
    public class ClienteController : ApiController
    {
        [HttpPost, Route("SetClientNew")]
        public IHttpActionResult SetClientNew(dynamic data)
        {
            try
            {

                // A missing or unparseable body arrives as null and is answered with 404 before
                // any field is read.
                if (data == null) { return NotFound(); }

                string nombre = data["nombre"];
                string apellido1 = data["apellido1"];
                string apellido2 = data["apellido2"];
                // The field is read as a dynamic value, so one that cannot convert to int throws
                // here, and the catch below turns that into a 404.
                int idGenero = data["idGenero"];
                string telefono = data["telefono"];
                string Pwd = data["Pwd"];
                string email = data["email"];

                // The lookaheads require at least one lowercase letter, one uppercase letter and
                // one digit, and the length must be 8 to 15 characters. For example, "Abcdefg1"
                // passes, "abcdefg1" fails for lack of an uppercase letter, and "Ab1" fails on
                // length.
                Regex rg = new Regex(@"^(?=.*[a-z])(?=.*[A-Z])(?=.*\d).{8,15}$");

                if (!rg.IsMatch(Pwd))
                {
                    return ResponseMessage(new HttpResponseMessage(HttpStatusCode.NotFound) { ReasonPhrase = "Tu password no cumple con las politicas" });
                }

                ClsConection conection = new ClsConection();
                SqlParameter[] par = new SqlParameter[7];
                par[0] = new SqlParameter("@nombre", nombre);
                par[1] = new SqlParameter("@apellido1", apellido1);
                par[2] = new SqlParameter("@apellido2", apellido2);
                par[3] = new SqlParameter("@idGenero", idGenero);
                par[4] = new SqlParameter("@telefono", telefono);
                par[5] = new SqlParameter("@Pwd", Pwd);
                par[6] = new SqlParameter("@email", email);

                DataSet ds = conection.ExecuteCommand(conection.getConectionSQL(), ClsQry.SetClient, par);

                // Indexing the first table assumes the command returned at least one result set.
                // If it did not, the exception is mapped to a 404 by the catch.
                if (ds.Tables[0].Rows.Count == 0)
                {
                    return NotFound();
                }

                // The JSON round trip turns the DataSet into a plain object keyed by table name,
                // with each table as an array of rows, so Json emits row data rather than DataSet
                // members.
                dynamic result = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(ds));

                return Json(result);
            }
            catch (Exception ex)
            {
                // Every failure, from a bad field to a database error, is reported as 404 with the
                // exception message as the reason phrase.
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.NotFound) { ReasonPhrase = ex.Message });
            }

        }

        [HttpGet, Route("GetClientByID/{id}")]
        public IHttpActionResult GetClientByID(int id)
        {
            try
            {

                // Only zero is rejected here, so a negative id still reaches the query.
                if (id == 0)
                {
                    return NotFound();
                }

                ClsConection conection = new ClsConection();
                SqlParameter[] par = new SqlParameter[1];
                par[0] = new SqlParameter("@IDser", id);
                DataSet ds = conection.ExecuteCommand(conection.getConectionSQL(), ClsQry.GetCteBusinessDataByID, par);

                if (ds.Tables[0].Rows.Count == 0)
                {
                    return NotFound();
                }

                dynamic result = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(ds));

                return Json(result);
            }
            catch (Exception ex)
            {
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.NotFound) { ReasonPhrase = ex.Message });
            }

        }

        [HttpGet, Route("GetClientAllBusiness/{id}")]
        public IHttpActionResult GetClientAllBusiness(int id)
        {
            try
            {

                // Here negatives are rejected and zero passes, the opposite of the check in
                // GetClientByID.
                if (id < 0)
                {
                    return NotFound();
                }

                ClsConection conection = new ClsConection();
                
                // This query takes no parameters and returns a single table, so the JSON below is
                // an array of rows rather than an object keyed by table name.
                DataTable dt = conection.ExecuteDataTable(conection.getConectionSQL(), ClsQry.GetAllCtesBusiness);

                if (dt.Rows.Count == 0)
                {
                    return NotFound();
                }

                dynamic result = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(dt));

                return Json(result);
            }
            catch (Exception ex)
            {
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.NotFound) { ReasonPhrase = ex.Message });
            }

        }

        [HttpPost, Route("SetClientEnabled")]
        public IHttpActionResult SetClientEnabled(dynamic data)
        {
            try
            {

                if (data == null) { return NotFound(); }

                int id = data["id"];
                int status = data["status"];
                
                ClsConection conection = new ClsConection();
                SqlParameter[] par = new SqlParameter[2];
                par[0] = new SqlParameter("@ID", id);
                par[1] = new SqlParameter("@status", status);

                DataSet ds = conection.ExecuteCommand(conection.getConectionSQL(), ClsQry.SetClientChangeStatus, par);

                if (ds.Tables[0].Rows.Count == 0)
                {
                    return NotFound();
                }

                // Serializing only the first table returns a bare array of rows, unlike the
                // table-keyed object that SetClientNew and GetClientByID return.
                dynamic result = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(ds.Tables[0]));

                return Json(result);
            }
            catch (Exception ex)
            {
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.NotFound) { ReasonPhrase = ex.Message });
            }

        }

        [HttpPost, Route("SetClientSaveDataMedia")]
        public IHttpActionResult SetClientSaveDataMedia(dynamic data)
        {
            try
            {

                if (data == null) { return NotFound(); }

                int id = data["id"];
                int userMedia = data["userMedia"];
                int redMedia = data["redMedia"];

                ClsConection conection = new ClsConection();
                SqlParameter[] par = new SqlParameter[3];
                par[0] = new SqlParameter("@ID", id);
                // The request field names differ from the SQL parameter names: userMedia binds to
                // @usuario and redMedia binds to @socialLogin.
                par[1] = new SqlParameter("@usuario", userMedia);
                par[2] = new SqlParameter("@socialLogin", redMedia);

                DataSet ds = conection.ExecuteCommand(conection.getConectionSQL(), ClsQry.SetClientMediaMedia, par);

                if (ds.Tables[0].Rows.Count == 0)
                {
                    return NotFound();
                }

                dynamic result = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(ds.Tables[0]));

                return Json(result);
            }
            catch (Exception ex)
            {
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.NotFound) { ReasonPhrase = ex.Message });
            }

        }
    }
}

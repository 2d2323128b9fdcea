/*
 * Two POST login endpoints read a user and password from the posted JSON, pass them as SQL
 * parameters to a query named in ClsQry through ClsConection, and return the result as JSON. Each
 * answers 404 for a null body or an empty first table, and turns any exception into a 404. The
 * employee route converts only the first table with clsJson; the business route returns the whole
 * DataSet.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using API_PRILAZA.Common;
using API_PRILAZA.Conection;

namespace API_PRILAZA.Controllers.Login
{
    [RoutePrefix("API/Login/Access")]
    public class AccessController : ApiController
    {
        [HttpPost]
        [Route("GetEmpAccess")]
        public IHttpActionResult GetEmpAccess(dynamic data)
        {
            try
            {
                if (data == null)
                    return NotFound();

                // A missing key yields null; a parameter whose value is null is not sent, so the procedure answers an error.
                string _User = data["UserBusiness"];
                string _Password = data["Pwd"];

                ClsConection _conn = new ClsConection();

                SqlParameter[] parameters = new SqlParameter[]
                { new SqlParameter("@user", _User),
                  new SqlParameter("@password", _Password) };

                DataSet _ds = _conn.ExecuteCommand(_conn.getConectionSQL(), ClsQry.GetEmployedData, parameters);

                // No matching rows give 404 rather than an empty JSON array.
                if (_ds.Tables[0].Rows.Count == 0)
                    return NotFound();

                object _response = clsJson.Deserializable(_ds.Tables[0]);

                return Json(_response);
            }
            catch (Exception _ex)
            {
                // Failures from reading the body, connecting or querying all end here, with the
                // exception message sent as the reason phrase.
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.NotFound)
                {
                    ReasonPhrase = _ex.Message
                });
            }
        }

        [HttpPost]
        [Route("GetUserAccess")]
        public IHttpActionResult GetUserAccess(dynamic data)
        {
            try
            {
                if (data == null)
                    return NotFound();

                // This route reads the key "User", unlike "UserBusiness" in GetEmpAccess; both
                // read "Pwd".
                string _User = data["User"];
                string _Password = data["Pwd"];
                ClsConection _conn = new ClsConection();

                SqlParameter[] parameters =
                {
                    new SqlParameter("@user", _User),
                    new SqlParameter("@password", _Password)
                };

                DataSet _ds = _conn.ExecuteCommand(_conn.getConectionSQL(), ClsQry.GetCteBusinessData, parameters);

                if (_ds.Tables[0].Rows.Count == 0)
                    return NotFound();

                // Json.NET writes a DataSet as an object keyed by table name, so the rows appear
                // under "Detalle", e.g. {"Detalle":[{...}]}.
                _ds.Tables[0].TableName = "Detalle";
                object _response = Newtonsoft.Json.JsonConvert.DeserializeObject(Newtonsoft.Json.JsonConvert.SerializeObject(_ds));

                return Json(_response);
            }
            catch (Exception _ex)
            {
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.NotFound)
                {
                    ReasonPhrase = _ex.Message
                });
            }
        }
    }
}

/*
 * Exposes a POST endpoint that copies employee fields from the request body into SQL parameters,
 * runs ClsQry.SetEmployee through ClsConection and returns the resulting DataSet as JSON. Every
 * failure path answers 404.
 */
using Newtonsoft.Json;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Net.Http;
using System.Web.Http;
namespace API_PRILAZA.Controllers.Employee
{
    [RoutePrefix("API/PRILAZA/Employee")]
    public class EmployeeController : ApiController
    {
        [HttpPost, Route("SetEmployee")]
        public IHttpActionResult SetEmployee(dynamic data)
        {
            try
            {
                if (data == null)
                    return NotFound();
                string nombre = data["nombre"];
                string apellido1 = data["apellido1"];
                string apellido2 = data["apellido2"];
                string telefono = data["telefono"];
                // A missing or non-numeric IdNegocio fails the dynamic conversion here and ends in
                // the catch block's 404.
                int IdNegocio = data["IdNegocio"];
                string CveEmpleado = data["CveEmpleado"];
                Conection.ClsConection objConection = new Conection.ClsConection();
                SqlParameter[] parameters = new SqlParameter[] { new SqlParameter("@nombre", nombre), new SqlParameter("@apellido1", apellido1),
                    new SqlParameter("@apellido2",apellido2), new SqlParameter("@telefono",telefono), new SqlParameter("@IdNegocio",IdNegocio),
                new SqlParameter("@CveEmployee",CveEmpleado)};
                DataSet ds = objConection.ExecuteCommand(objConection.getConectionSQL(), Conection.ClsQry.SetEmployee, parameters);
                // A result with no tables at all throws here instead, also reaching the catch.
                if (ds.Tables[0].Rows.Count == 0)
                    return NotFound();
                // The round trip turns the DataSet into an object keyed by table name, each
                // holding an array of row objects.
                dynamic jsonDynamic = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(ds));
                return Json(jsonDynamic);
            }
            catch (Exception ex)
            {
                // The exception message reaches the client only as the reason phrase.
                throw new HttpResponseException(new HttpResponseMessage(System.Net.HttpStatusCode.NotFound) { ReasonPhrase = ex.Message });
            }
        }
    }
}

/*
 * Exposes one POST endpoint. It reads ten menu fields from the request body, passes them as SQL
 * parameters to the ClsQry.SetCreateMenu command through ClsConection, and returns the first
 * result table as JSON after clsJson.Deserializable converts it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using API_PRILAZA.Common;
using API_PRILAZA.Conection;
using Newtonsoft.Json;

namespace API_PRILAZA.Controllers.Menu
{
    [RoutePrefix("API/PRILAZA/Menu")]   
    public  class MenuController: ApiController
    {
        #region ctrlMenu
        [HttpPost]
        [Route("SetAddMenuByBusines")]
        public IHttpActionResult SetAddMenuByBusines([FromBody] dynamic data)
        {
            try
            {
                // A missing body gets a 404 response, not a 400.
                if (data == null)
                    return NotFound();

                // Each value is taken from the dynamic body and converted implicitly to the
                // local's type. A missing or non-numeric integer field throws and ends in the
                // catch below.
                int cveCarta= data["cveCarta"];
                int IdInventario=data["IdInventario"];
                int IdCategoria= data["IdCategoria"];
                int IdExon= data["IdExon"];
                int IdElaboraUb= data["IdElaboraUb"];
                int IdHorario = data["IdHorario"];
                string nombre = data["nombre"];
                string descripcion = data["descripcion"];
                int idDependencia = data["idDependencia"];
                int IdNegocio = data["IdNegocio"];

                ClsConection clsConnection = new ClsConection();
                SqlParameter[] lstrParameter = new SqlParameter[] {
                    new SqlParameter("@cveCarta",cveCarta ),
                    new SqlParameter("@IdInventario",IdInventario),
                    new SqlParameter("@IdCategoria",IdCategoria),
                    new SqlParameter("@IdExon",IdExon),
                    new SqlParameter("@IdElaboraUb",IdElaboraUb),
                    new SqlParameter("@IdHorario",IdHorario),
                    new SqlParameter("@nombre",nombre),
                    new SqlParameter("@descripcion",descripcion),
                    new SqlParameter("@idDependencia",idDependencia),
                    new SqlParameter("@IdNegocio",IdNegocio),
                };
                DataSet ds = clsConnection.ExecuteCommand(clsConnection.getConectionSQL(), ClsQry.SetCreateMenu, lstrParameter);
                // An empty first table is answered with 404. A result with no tables at all throws
                // here and also reaches the catch.
                if (ds.Tables[0].Rows.Count == 0)
                    return NotFound();

                return Json(clsJson.Deserializable(ds.Tables[0]));
            }
            catch (Exception ex)
            {
                // Every exception, including conversion and database errors, becomes a 404 whose
                // reason phrase carries the exception message.
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.NotFound) { ReasonPhrase = ex.Message });
            }
        }
        #endregion
    }
}

/*
 * Serves category reads and inserts under API/PRILAZA/Category, each action running one stored
 * procedure through ClsConection.ExecuteCommand and returning the first result table as a JSON
 * array. An error becomes a 404 carrying the exception message, and so does an empty or
 * zero-valued result.
 */
using API_PRILAZA.Conection;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using static API_PRILAZA.Common.clsJson;

namespace API_PRILAZA.Controllers.Category
{
    [RoutePrefix("API/PRILAZA/Category")]
    public class CategoryController : ApiController
    {
        [HttpGet]
        [Route("GetCategoryByBusiness/{id}")]
        public IHttpActionResult GetCategoryByBusiness(int id)
        {
            try
            {
                ClsConection oClsconection = new ClsConection();
                SqlParameter[] oSqlParameters = {
                    new SqlParameter("@Negocio", id),
                   };
                // If the procedure returns no result set, the DataSet has no tables and Tables[0]
                // throws, which ends in the catch's 404.
                DataSet dsCategory = oClsconection.ExecuteCommand(oClsconection.getConectionSQL(), ClsQry.GetCategoryByBusiness, oSqlParameters);

                if (dsCategory.Tables[0].Rows.Count == 0)
                {
                    return NotFound();
                }

                // Any result tables after the first are dropped from the response.
                var list = Deserializable(dsCategory.Tables[0]);
                return Json(list);
            }
            catch (Exception ex)
            {
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.NotFound)
                {
                    ReasonPhrase = ex.Message
                });
            }
        }
        /// <summary>
        /// Both routes, SetAddProductOnInventory and SetAddCategory, reach this same action and run
        /// the SetAddCategory procedure.
        /// </summary>
        [HttpPost]
        [Route("SetAddProductOnInventory")]
        [Route("SetAddCategory")]
        public IHttpActionResult SetAddCategory(dynamic data)
        {
            try
            {
                if (data == null)
                {
                    return NotFound();
                }

                string StrName = data["Name"];
                // Each Id must be present and convertible to int, so a missing or non-numeric
                // value throws here and becomes a 404.
                int IdTypeProd = data["IdTypeProd"];
                int IdOriginProd = data["IdOriginProd"];
                int IdNegocio = data["IdNegocio"];

                ClsConection oClsconection = new ClsConection();
                // IdTypeProd is passed as @Descripcion and IdOriginProd as @Dependencia.
                SqlParameter[] oSqlParameters = { new SqlParameter("@nombre", StrName), new SqlParameter("@Descripcion", IdTypeProd), new SqlParameter("@Dependencia", IdOriginProd), new SqlParameter("@IdNegocio", IdNegocio)};

                DataSet dsCategory = oClsconection.ExecuteCommand(oClsconection.getConectionSQL(), ClsQry.SetAddCategory, oSqlParameters);

                // The procedure reports its outcome in the RESPONSESQL column of the first row;
                // the text "0" maps to 404, and any other value returns the table.
                if (dsCategory.Tables[0].Rows[0]["RESPONSESQL"].ToString() == "0")
                {
                    return NotFound();
                }

                var list = Deserializable(dsCategory.Tables[0]);
                return Json(list);

            }
            catch (Exception ex)
            {
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.NotFound)
                {
                    ReasonPhrase = ex.Message
                });
            }
        }
    }
}

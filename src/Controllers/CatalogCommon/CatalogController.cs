/*
 * Serves catalog reads and an insert under API/PRILAZA/Catalog, with each action running one query
 * through ClsConection and returning the rows as JSON. Every request creates its own ClsConection
 * and connection and runs one procedure. It answers 404 when the first result table has no rows,
 * and otherwise converts the data with clsJson.Deserializable. Any exception, including a database
 * error, is turned into a 404 response whose reason phrase is the exception message.
 */
using API_PRILAZA.Conection;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using static API_PRILAZA.Common.clsJson;

namespace API_PRILAZA.Controllers.CatalogCommon
{
    [RoutePrefix("API/PRILAZA/Catalog")]
    public class CatalogController : ApiController
    {
        #region METHODS GET
        [HttpGet]
        [Route("GetGenere")]
        public IHttpActionResult GetGenere()
        {
            try
            {
                ClsConection oClsconection = new ClsConection();
                // Sent as command text with no parameters, so the result is every row the
                // procedure returns.
                DataTable dtGenere = oClsconection.ExecuteDataTable(oClsconection.getConectionSQL(), ClsQry.GetGenereSex);

               
                if (dtGenere.Rows.Count == 0)
                {
                    return NotFound();
                }

                // Json.NET writes a DataTable as an array of row objects keyed by column name.
                var listGenere = Deserializable(dtGenere);
                return Json(listGenere);
            }
            catch (Exception ex)
            {
                // Throwing HttpResponseException rather than returning lets the 404 carry the
                // error text in ReasonPhrase.
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.NotFound)
                {
                    ReasonPhrase = ex.Message
                });
            }
        }

        [HttpGet]
        [Route("GetFamily")]
        public IHttpActionResult GetFamily()
        {
            try
            {
                ClsConection oClsconection = new ClsConection();
                DataTable dtFamily = oClsconection.ExecuteDataTable(oClsconection.getConectionSQL(), ClsQry.GetFamily);

                
                if (dtFamily.Rows.Count == 0)
                {
                    return NotFound();
                }

                var listFamily = Deserializable(dtFamily);
                return Json(listFamily);
            }
            catch (Exception ex)
            {
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.NotFound)
                {
                    ReasonPhrase = ex.Message
                });
            }
        }
        #endregion
        #region METOHODS POST
        /// <summary>
        /// Set item with Family
        /// </summary>
        [HttpPost]
        [Route("SetFamily")]
        public IHttpActionResult SetFamily(dynamic data)
        {
            try
            {
                // A missing body leaves data null, which is answered with 404.
                if (data == null)
                {
                    return NotFound();
                }

                // With a JSON body, data is a JObject, so Negocio and Familia are read by key, and
                // a missing key gives null.
                string strNegocio = data["Negocio"];
                string strFamily = data["Familia"];

                ClsConection oClsconection = new ClsConection();
                SqlParameter[] oSqlParameters = { new SqlParameter("@IDBusiness", strNegocio), new SqlParameter("@family", strFamily) };

                DataSet dsFamily = oClsconection.ExecuteCommand(oClsconection.getConectionSQL(), ClsQry.SetFamily, oSqlParameters);

                // Only the first table's row count decides the 404, but otherwise the whole
                // DataSet is returned as a JSON object keyed by table name, such as Table.
                if (dsFamily.Tables[0].Rows.Count == 0)
                {
                    return NotFound();
                }

                var listFamily = Deserializable(dsFamily);
                return Json(listFamily);
            }
            catch (Exception ex)
            {
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.NotFound)
                {
                    ReasonPhrase = ex.Message
                });
            }
        }
        #endregion
    }

}

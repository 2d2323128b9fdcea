/*
 * Exposes HTTP endpoints that read and update location records through stored SQL text. Each
 * action creates its own ClsConection, binds route or body values to named SqlParameters, and runs
 * a query taken from ClsQry. It then returns the first result table as JSON through clsJson. No
 * state is shared between actions. An empty first table gives 404 through NotFound(), and any
 * exception also becomes a 404 whose reason phrase is the exception message.
 */
using API_PRILAZA.Common;
using API_PRILAZA.Conection;
using System;
using System.Data.SqlClient;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace API_PRILAZA.Controllers.Location
{
    /// <summary>
    /// The prefix joins each action's Route template, so GET
    /// API/PRILAZA/Location/GetOrderLocationDetail/5/12 binds id=5 and idOrder=12.
    /// </summary>
    [RoutePrefix("API/PRILAZA/Location")]

    public class LocationController : ApiController
    {
        [HttpGet]
        [Route("GetOrderLocationDetail/{id}/{idOrder}")]
        public IHttpActionResult GetOrderLocationDetail(int id, int idOrder)
        {
            try
            {
                ClsConection clsCon = new ClsConection();
                // The parameter names must match those used inside ClsQry.GetOrderLocationDetail,
                // because values are bound by name, not by position.
                SqlParameter[] parameters =
                {
                    new SqlParameter("@idUbicacion", id),
                    new SqlParameter("@IdOrden", idOrder),
                };
                var data = clsCon.ExecuteCommand(clsCon.getConectionSQL(), ClsQry.GetOrderLocationDetail, parameters);
                // The indexer assumes the query produced at least one table. If none comes back,
                // indexing throws and the catch below reports it as 404.
                if (data.Tables[0].Rows.Count == 0)
                {
                    return NotFound();
                }
                return Json(clsJson.Deserializable(data.Tables[0]));
            }
            catch (Exception ex)
            {
                // Connection, SQL and conversion failures all become 404 with ex.Message as the
                // reason phrase. An empty result returns NotFound() with its default phrase
                // instead, so only the phrase tells the two cases apart.
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.NotFound)
                {
                    ReasonPhrase = ex.Message
                });
            }
        }

        /// <summary>
        /// Reads by location id only, using the same connect, query, empty-check and JSON flow as
        /// GetOrderLocationDetail.
        /// </summary>
        [HttpGet]
        [Route("GetLocationOnBussinessByID/{id}")]
        public IHttpActionResult GetLocationOnBussinessByID(int id)
        {
            try
            {
                ClsConection clsCon = new ClsConection();
                SqlParameter[] parameters =
                {
                    new SqlParameter("@idUbicacion", id),
                };
                var data = clsCon.ExecuteCommand(clsCon.getConectionSQL(), ClsQry.GetLocationOnBussinessByID, parameters);
                if (data.Tables[0].Rows.Count == 0)
                {
                    return NotFound();
                }
                return Json(clsJson.Deserializable(data.Tables[0]));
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
        /// Although this is a POST, the id comes only from the route segment and no request body is
        /// read.
        /// </summary>
        [HttpPost]
        [Route("GetLocationBusiness/{id}")]
        public IHttpActionResult GetLocationBusiness(int id)
        {
            try
            {
                ClsConection clsCon = new ClsConection();
                SqlParameter[] parameters =
                {
                    new SqlParameter("@idBussiness", id),
                };
                var data = clsCon.ExecuteCommand(clsCon.getConectionSQL(), ClsQry.GetLocationOnBussiness, parameters);
                if (data.Tables[0].Rows.Count == 0)
                {
                    return NotFound();
                }
                return Json(clsJson.Deserializable(data.Tables[0]));
            }
            catch (Exception ex)
            {
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.NotFound)
                {
                    ReasonPhrase = ex.Message
                });
            }
        }

        [HttpPost]
        [Route("SetLocationStatus")]
        public IHttpActionResult SetLocationStatus(dynamic data)
        {
            try
            {
                // The body arrives as a dynamic JSON object. Reading a missing key or a
                // non-numeric value into int throws, and the catch turns that into 404. For
                // example, {"id":3,"status":1} binds 3 and 1.
                int paramIdUbicacion = data["id"];
                int paramStatus = data["status"];
                ClsConection clsCon = new ClsConection();
                SqlParameter[] parameters =
                {
                    new SqlParameter("@idubicacion", paramIdUbicacion),
                    new SqlParameter("@Status", paramStatus),
                };
                var dataS = clsCon.ExecuteCommand(clsCon.getConectionSQL(), ClsQry.SetLocatioStatus, parameters);
                // Success is judged by the rows the query returns, so the SQL must select at least
                // one row for a 200 response.
                if (dataS.Tables[0].Rows.Count == 0)
                {
                    return NotFound();
                }
                return Json(clsJson.Deserializable(dataS.Tables[0]));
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
        /// The URL uses the Route template SetLocationOnBusiness, not the method name. Body keys
        /// such as CveLocation and IDBussiness must match exactly.
        /// </summary>
        [HttpPost]
        [Route("SetLocationOnBusiness")]
        public IHttpActionResult SetLocationBusines(dynamic data)
        {
            try
            {
                int paramCveLocation = data["CveLocation"];
                string paramDescUbicacion = data["DesLocation"];
                int paramIdLocation = data["IDLocation"];
                int paramIdBussiness = data["IDBussiness"];
                int paramAttending = data["attending"];
                ClsConection clsCon = new ClsConection();
                SqlParameter[] parameters =
                {
                    new SqlParameter("@CveLocation", paramCveLocation),
                    new SqlParameter("@DesLocation", paramDescUbicacion),
                    new SqlParameter("@IDLocation", paramIdLocation),
                    new SqlParameter("@IDBussiness", paramIdBussiness),
                    new SqlParameter("@attending", paramAttending),
                };
                // The five values are passed in one call, so ClsQry.SetLocationOnBusiness decides
                // whether the call inserts or updates. Its returned rows are serialized back
                // unchanged.
                var dataReturn = clsCon.ExecuteCommand(clsCon.getConectionSQL(), ClsQry.SetLocationOnBusiness, parameters);
                if (dataReturn.Tables[0].Rows.Count == 0)
                {
                    return NotFound();
                }
                return Json(clsJson.Deserializable(dataReturn.Tables[0]));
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

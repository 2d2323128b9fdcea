/*
 * Exposes order endpoints over ASP.NET Web API: one reads an order's header and detail rows by id,
 * and two accept JSON bodies that post order data for a user, client and location. Each action
 * binds SqlParameters, runs query text from ClsQry through ClsConection.ExecuteCommand and turns
 * the returned DataSet into JSON with clsJson.Deserializable. Every action builds its own
 * ClsConection, so requests share no state. Each failure path, whether empty data, a bad status or
 * any exception, reaches the client as 404 Not Found.
 */
using API_PRILAZA;
using API_PRILAZA.Common;
using API_PRILAZA.Conection;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Web.Http;


namespace API_PRILAZA.Controllers.Order
{
    /// <summary>
    /// Routes combine with this prefix, so the read endpoint answers at
    /// API/PRILAZA/Order/GetOrder/{id}.
    /// </summary>
    [RoutePrefix("API/PRILAZA/Order")]
    public class OrderController : ApiController
    {
        #region Get Info
        /// <summary>
        /// Se obtienen la informacion de la tabla de orden de usuario y los detalles de esta por medio del id de la orden por producto o locacion/producto
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("GetOrder/{id}")]
        public IHttpActionResult GetOrder(int id)
        {


            try
            {
                ClsConection ClsConection = new ClsConection();
                SqlParameter[] sqlParams = {
                        new SqlParameter("@IdOrder", id)
                    };

                // The query must return at least two tables, with the header first and the details
                // second; a one-table result makes the detail rename below throw, and the catch
                // reports that as 404.
                DataSet DT = ClsConection.ExecuteCommand(ClsConection.getConectionSQL(),
                    ClsQry.GetOrder, sqlParams);

                // An empty header table means no order matches the id, so the action returns 404
                // rather than an empty payload.
                if (DT.Tables[0].Rows.Count == 0)
                {
                    return NotFound();
                }
                else
                {
                    DT.Tables[0].TableName = "Head";
                    DT.Tables[1].TableName = "Detalle";

                    // The whole DataSet is serialized here, both tables, while the POST actions
                    // serialize only their first table.
                    return Json(clsJson.Deserializable(DT));
                }
                
               

            }
            catch (Exception ex)
            {
                // Any exception from the connection, the SQL or the table indexing becomes a 404
                // with the exception message as its reason phrase, so the status code alone cannot
                // tell a server error from a missing order.
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.NotFound)
                {
                    ReasonPhrase = ex.Message
                });
            }

        }
        #endregion


        #region --SET ORDERS
        /// <summary>
        /// Establece una orden por locadon y producto
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("SetOrderRequestAddProduct")]
        public IHttpActionResult SetOrderRequestAddProduct(dynamic data)
        {
            try
            {
                // Validar que el objeto 'data' no sea nulo antes de acceder a sus miembros
                if (data == null)
                {
                    // A null or absent body returns 404, not 400.
                    return NotFound();
                }

                // Extraer los valores del objeto JSON usando indexación directa

                int idUser = data["IdUser"];
                // Values are read by exact key, including spellings such as IDLocatacion; a key
                // that is absent or cannot convert to the target type makes the assignment throw,
                // and the catch answers 404.
                int idClient = data["IDClient"];
                string userAtiende = data["UserAttending"];
                int idLocation = data["IDLocatacion"];
                int idInventario = data["IDProduct"];
                int cantidad = data["CantProduct"];
                string userSurte = data["UserAttend"];
                string negocio = data["IdBusiness"];

                ClsConection ClsConection = new ClsConection();
                // These names must match the placeholders in ClsQry.SetOrdenOnLocation, and the
                // values are bound as parameters, not concatenated into the SQL text.
                SqlParameter[] sqlParams = {
                        new SqlParameter("@idUsuario", idUser),
                        new SqlParameter("@idCliente", idClient),
                        new SqlParameter("@userAtiende", userAtiende),
                        new SqlParameter("@idUbicacion", idLocation),
                        new SqlParameter("@idInventario", idInventario),
                        new SqlParameter("@Cantidad", cantidad),
                        new SqlParameter("@UserSurte", userSurte),
                        new SqlParameter("@Negocio", negocio)

                    };
                DataSet DT = ClsConection.ExecuteCommand(ClsConection.getConectionSQL(),
                    ClsQry.SetOrdenOnLocation, sqlParams);
               // The first table must contain a row with a RESPONSESQL column; if the table is
               // empty, Rows[0] throws and the request ends in 404.
               string response = DT.Tables[0].Rows[0]["RESPONSESQL"].ToString();

                // Only the exact string "1" counts as success; a value such as "0" or an error
                // text returns 404 with no body.
                if (response != "1")
                {
                    return NotFound();
                }
                else
                {
                    // On success the client receives the first table, including its RESPONSESQL
                    // column.
                    return Json(clsJson.Deserializable(DT.Tables[0]));
                }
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
        /// Genera un header (orden) con el usuario actual y la locacion
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("SetLockOnLocationByOrder")]
        public IHttpActionResult SetLockOnLocationByOrder(dynamic data)
        {
            try
            {
                // Validar que el objeto 'data' no sea nulo antes de acceder a sus miembros
                if (data == null)
                {
                    return NotFound();
                }

                // Extraer los valores del objeto JSON usando indexación directa

                int idUser = data["IdUser"];
                // All eight keys are read and converted, so each one must be present and of the
                // right type for this request to succeed.
                int idClient = data["IDClient"];
                string userAtiende = data["UserAttending"];
                int idLocation = data["IDLocatacion"];
                int idInventario = data["IDProduct"];
                int cantidad = data["CantProduct"];
                string userSurte = data["UserAttend"];
                string negocio = data["IdBusiness"];

                ClsConection ClsConection = new ClsConection();
                // Only user, client, location and business are bound for ClsQry.SetCreateOrder.
                SqlParameter[] sqlParams = {
                        new SqlParameter("@idUsuario", idUser),
                        new SqlParameter("@idCliente", idClient),
                        new SqlParameter("@idUbicacion", idLocation),
                        new SqlParameter("@Negocio", negocio)
                      
                    };
                DataSet DT = ClsConection.ExecuteCommand(ClsConection.getConectionSQL(),
                    ClsQry.SetCreateOrder, sqlParams);
                // The success rule is the same as in SetOrderRequestAddProduct: RESPONSESQL in the
                // first row must equal "1", and any other value returns 404.
                string response = DT.Tables[0].Rows[0]["RESPONSESQL"].ToString();

                if (response != "1")
                {
                    return NotFound();
                }
                else
                {
                    return Json(clsJson.Deserializable(DT.Tables[0]));
                }
                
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

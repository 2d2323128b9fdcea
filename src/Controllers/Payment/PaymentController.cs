/*
 * Serves payment lookups and updates over HTTP under a shared route prefix. Each action creates a
 * ClsConection, runs a SQL text held in ClsQry with named SqlParameters, and sends the first
 * result table back as JSON. An empty result becomes a 404, and so does any exception, with the
 * exception message as the reason phrase.
 */
using API_PRILAZA.Common;
using API_PRILAZA.Conection;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace API_PRILAZA.Controllers.Payment
{
    /// <summary>
    /// The prefix is joined to each action's Route, e.g. GET
    /// API/PRILAZA/Payment/GetPaymentByClient/5.
    /// </summary>
    [RoutePrefix("API/PRILAZA/Payment")]
    public class PaymentController : ApiController
    {
        [HttpGet]
        [Route("GetPayment")]
        public IHttpActionResult GetPayment()
        {
            try
            {
                ClsConection objConn = new ClsConection();

                // This is the only action that takes no parameters, so it uses ExecuteDataTable
                // and reads a single table directly instead of a DataSet.
                DataTable dtMensaje = objConn.ExecuteDataTable(objConn.getConectionSQL(), ClsQry.GetPaymentsType);

                // An empty table gives a 404 rather than an empty JSON array, so callers must
                // treat 404 as "no rows" as well as "failure".
                if (dtMensaje.Rows.Count == 0)
                {
                    return NotFound();
                }

                // clsJson.Deserializable turns the table into an object, and Json then serializes
                // that object into the response body.
                return Json(clsJson.Deserializable(dtMensaje));
            }
            catch (Exception ex)
            {
                // Database and conversion errors both end here, so a client sees the same 404
                // status for a failed query as for an empty result and can only tell them apart by
                // the reason phrase.
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.NotFound) { ReasonPhrase = ex.Message });
            }
        }

        [HttpGet]
        [Route("GetPaymentByClient/{id}")]
        public IHttpActionResult GetPaymentByClient(int id)
        {
            try
            {
                // A zero or negative id returns before any connection is created.
                if (id <= 0)
                {
                    return NotFound();
                }

                ClsConection objConn = new ClsConection();

                // The parameter names must match the placeholders in the ClsQry text, or the
                // command fails and the catch turns the failure into a 404.
                SqlParameter[] parameters = {
                    new SqlParameter("@id",id)
                };

                // Only Tables[0] of the returned DataSet is read, so the query must produce at
                // least one result set.
                DataSet dtMensaje = objConn.ExecuteCommand(objConn.getConectionSQL(), ClsQry.GetPaymentByCliet, parameters);

                if (dtMensaje.Tables[0].Rows.Count == 0)
                {
                    return NotFound();
                }

                return Json(clsJson.Deserializable(dtMensaje.Tables[0]));
            }
            catch (Exception ex)
            {
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.NotFound) { ReasonPhrase = ex.Message });
            }
        }

        [HttpGet]
        [Route("GetPaymentByClientByBusiness/{id}/{idNegocio}")]
        public IHttpActionResult GetPaymentByClientByBusiness(int id,int idNegocio)
        {
            try
            {
                // Only id is checked here; an idNegocio of 0 or a negative value is still sent to
                // the query.
                if (id <= 0)
                {
                    return NotFound();
                }

                ClsConection objConn = new ClsConection();

                SqlParameter[] parameters = {
                    new SqlParameter("@id_cliente",id),
                    new SqlParameter("@id_negocio",idNegocio)
                };

                DataSet dtMensaje = objConn.ExecuteCommand(objConn.getConectionSQL(), ClsQry.GetPaymentByClietByBusiness, parameters);

                if (dtMensaje.Tables[0].Rows.Count == 0)
                {
                    return NotFound();
                }

                return Json(clsJson.Deserializable(dtMensaje.Tables[0]));
            }
            catch (Exception ex)
            {
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.NotFound) { ReasonPhrase = ex.Message });
            }
        }

        [HttpPost]
        [Route("SetPaymentByClient")]
        public IHttpActionResult SetPaymentByClient(dynamic data)
        {
            try
            {
                // A missing or unparseable body binds as null and is answered with 404.
                if (data == null)
                {
                    return NotFound();
                }

                // The fields are read by key from the dynamic body, so a missing key or a
                // non-numeric value makes the int cast throw, and the catch reports it as 404.
                var idCliente = (int)data["cliente"];
                var idtipo = (int)data["tipo"];
                var idNegocio = (int)data["negocio"];

                ClsConection objConn = new ClsConection();

                SqlParameter[] parameters = {
                    new SqlParameter("@id",idCliente),
                    new SqlParameter("@id_cliente",idtipo),
                    new SqlParameter("@id_negocio", idNegocio)
                };

                // The response echoes the first table the command returns, so the SQL text must
                // end with a SELECT for a successful write to avoid a 404.
                DataSet dtMensaje = objConn.ExecuteCommand(objConn.getConectionSQL(), ClsQry.SetPaymentByCliet, parameters);

                if (dtMensaje.Tables[0].Rows.Count == 0)
                {
                    return NotFound();
                }

                return Json(clsJson.Deserializable(dtMensaje.Tables[0]));
            }
            catch (Exception ex)
            {
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.NotFound) { ReasonPhrase = ex.Message });
            }
        }

        [HttpPost]
        [Route("SetCardPayClient")]
        public IHttpActionResult SetCardPayClient(dynamic data)
        {
            try
            {
                if (data == null)
                {
                    return NotFound();
                }

                // The card value is cast to string and the other five fields are cast to int, so
                // in a body like {"chain":"x"} the cast throws before any SQL runs.
                var Card = (string)data["tarjeta"];
                var Chain = (int)data["chain"];
                var Usuario = (int)data["usuarioOpen"];
                var IdClient = (int)data["Idcliente"];
                var IdTypeCard = (int)data["IdtipoTarjeta"];
                var idBusiness = (int)data["Idnegocio"];

                ClsConection objConn = new ClsConection();

                SqlParameter[] parameters = {
                    new SqlParameter("@tarjeta",Card),
                    new SqlParameter("@chain",Chain),
                    new SqlParameter("@usuarioOpen", Usuario),
                    new SqlParameter("@idCliente", IdClient),
                    new SqlParameter("@tipoCard", IdTypeCard)
                };

                // The card row is written with the five parameters above, and the first result
                // table is returned exactly as the reads are.
                DataSet dtMensaje = objConn.ExecuteCommand(objConn.getConectionSQL(), ClsQry.SetAddCardClient, parameters);

                if (dtMensaje.Tables[0].Rows.Count == 0)
                {
                    return NotFound();
                }

                return Json(clsJson.Deserializable(dtMensaje.Tables[0]));
            }
            catch (Exception ex)
            {
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.NotFound) { ReasonPhrase = ex.Message });
            }
        }
    }
}

/*
 * Exposes two HTTP endpoints that read and write product data, using ClsConection to run query
 * text taken from ClsQry. The GET action binds a business id as the only SQL parameter and returns
 * the result set as JSON, or 404 when the first table has no rows. The POST action reads fields
 * from a dynamic request body, parses several of them, binds thirteen parameters and returns the
 * first result table. It returns 404 instead when that table's RESPONSESQL column is "0". Both
 * actions turn any exception into a 404 whose reason phrase carries the exception message.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using API_PRILAZA.Common;
using API_PRILAZA.Conection;
using System.Security.Claims;
using System.Data.SqlClient;
using System.Dynamic;

namespace API_PRILAZA.Controllers.Product
{
    [RoutePrefix("API/PRILAZA/Product")]
    public class ProductController : ApiController
    {

        [HttpGet]
        [Route("GetProductsByBusiness/{id}")]
        public IHttpActionResult GetProductsByBusiness(int id)
        {
            try
            {
                ClsConection objDr = new ClsConection();
                SqlParameter[] cmdParamInsert = new SqlParameter[1];

                cmdParamInsert[0] = new SqlParameter("@IdBusiness", id);

                var dsProduct = objDr.ExecuteCommand(objDr.getConectionSQL(), ClsQry.GetProductListByBusinees, cmdParamInsert);
                // Only the first table's row count is checked, so an empty result becomes 404
                // rather than an empty JSON array.
                if (dsProduct.Tables[0].Rows.Count == 0)
                    return NotFound();
                else
                    return Json(clsJson.Deserializable(dsProduct));


            }
            catch (Exception ex)
            {
                // Any failure, including a database error, is reported as 404, so callers can't
                // tell missing data from a fault by status code alone.
                var resp = new HttpResponseMessage(HttpStatusCode.NotFound)
                {
                    ReasonPhrase = ex.Message,
                };
                throw new HttpResponseException(resp);

            }
        }


        [HttpPost]
        [Route("SetAddProductOnInventory")]
        public IHttpActionResult SetAddProductOnInventory(dynamic data)
        {
            try
            {
                if (data==null)
                    return NotFound();
                // A missing key or a value that can't convert to the declared type throws here and
                // ends up in the catch as a 404.
                string nombre = data["Name"];
                int idTipoProd = data["IdTypeProd"];
                int idOrigenProd = data["IdOriginProd"];
                int idInUnidades = data["IdInUnid"];
                int idNegocio = data["IdBusiness"];
                int idFamilia = data["IdFam"];
                // These fields are parsed from their string form with the server's current
                // culture, so a value like 12.50 for Cost is read by that culture's decimal
                // separator.
                int cantidad = int.Parse((string)data["Cant"]);
                decimal costo = Decimal.Parse((string)data["Cost"]);
                decimal precio = Decimal.Parse((string)data["Price"]);
                string idProveedor = data["IdProveedor"];
                string urlIm = data["UrlImg"];
                int tipoImg = int.Parse((string)data["TypeImg"]);
                int idUsuario = int.Parse((string)data["idUsuario"]);            

               
                ClsConection objDr = new ClsConection();
                // The array size must match the thirteen slots filled below.
                SqlParameter[] cmdParamInsert = new SqlParameter[13];

                cmdParamInsert[0] = new SqlParameter("@nombre", nombre);
                cmdParamInsert[1] = new SqlParameter("@idTipoProd", idTipoProd);
                cmdParamInsert[2] = new SqlParameter("@idOrigenProd", idOrigenProd);
                cmdParamInsert[3] = new SqlParameter("@idInidades", idInUnidades);
                cmdParamInsert[4] = new SqlParameter("@idNegocio", idNegocio);
                cmdParamInsert[5] = new SqlParameter("@idFamilia", idFamilia);
                cmdParamInsert[6] = new SqlParameter("@cantidad", cantidad);
                cmdParamInsert[7] = new SqlParameter("@costo", costo);
                cmdParamInsert[8] = new SqlParameter("@precio", precio);
                cmdParamInsert[9] = new SqlParameter("@idProveedor", idProveedor);
                cmdParamInsert[10] = new SqlParameter("@urlIm", urlIm);
                cmdParamInsert[11] = new SqlParameter("@tipoImg", tipoImg);
                cmdParamInsert[12] = new SqlParameter("@idUsuario", idUsuario);
                

                var dsProduct = objDr.ExecuteCommand(objDr.getConectionSQL(), ClsQry.SetProductoAddInventory, cmdParamInsert);
                // Row 0 is read without a count check, so an empty first table throws and becomes
                // a 404 through the catch.
                if (dsProduct.Tables[0].Rows[0]["RESPONSESQL"].ToString()=="0")
                    return NotFound();
                else
                    return Json(clsJson.Deserializable(dsProduct.Tables[0]));


            }
            catch (Exception ex)
            {
                var resp = new HttpResponseMessage(HttpStatusCode.NotFound)
                {
                    ReasonPhrase = ex.Message,
                };
                throw new HttpResponseException(resp);

            }
        }


    }
}

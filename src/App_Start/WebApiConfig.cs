/*
 * Turns on attribute routing, so routes come from controller attributes.
 */
using System.Web.Http;

namespace API_PRILAZA
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            config.MapHttpAttributeRoutes();
        }
    }
}

/*
 * At application start, registers the Web API configuration, so the attribute routes become
 * active.
 */
using System.Web.Http;

namespace API_PRILAZA
{
    public class WebApiApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            GlobalConfiguration.Configure(WebApiConfig.Register);
        }
    }
}

using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;

namespace APIDelivery
{
    public class WebApiApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            // Every Web API action carries its own [Route]; the MVC default route serves Home/Index.
            GlobalConfiguration.Configure(config => config.MapHttpAttributeRoutes());
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}",
                new { controller = "Home", action = "Index", id = UrlParameter.Optional });
        }
    }
}

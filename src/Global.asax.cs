using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace ParkingSystem
{
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            GlobalFilters.Filters.Add(new RouteNameFilter());
            RouteTable.Routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            RouteTable.Routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}/{id}",
                defaults: new { controller = "Home", action = "Index", id = UrlParameter.Optional });
        }

        protected void Application_BeginRequest()
        {
            // Mono sends text/html without a charset until Response.Charset is read once.
            var unused = Response.Charset;
        }
    }

    /// <summary>
    /// View lookup is case-sensitive on Mono: names the route values after the controller and
    /// action as written, so /userlogin/login finds Views/UserLogin/LogIn.cshtml.
    /// </summary>
    public class RouteNameFilter : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            var action = filterContext.ActionDescriptor;
            filterContext.RouteData.Values["controller"] = action.ControllerDescriptor.ControllerName;
            filterContext.RouteData.Values["action"] = ((ReflectedActionDescriptor)action).MethodInfo.Name;
        }
    }
}

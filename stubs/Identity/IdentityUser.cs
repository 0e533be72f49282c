// Stand-in for ASP.NET Identity 2 (Microsoft.AspNet.Identity.EntityFramework), which no package
// source here serves: only what ApplicationUser in Models/AdminClass.cs uses.
namespace Microsoft.AspNet.Identity.EntityFramework
{
    public class IdentityUser
    {
    }
}

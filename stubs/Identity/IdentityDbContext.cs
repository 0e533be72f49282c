// Stand-in for ASP.NET Identity 2's IdentityDbContext (Microsoft.AspNet.Identity.EntityFramework,
// on Entity Framework 6), which no package source here serves: only the constructor that
// ApplicationDbContext in Models/AdminClass.cs calls. It opens no database.
namespace Microsoft.AspNet.Identity.EntityFramework
{
    public class IdentityDbContext<TUser> where TUser : IdentityUser
    {
        public IdentityDbContext(string nameOrConnectionString, bool throwIfV1Schema)
        {
        }
    }
}

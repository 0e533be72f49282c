// Stand-in for ASP.NET Identity 2 (Microsoft.AspNet.Identity), which no package source here
// serves: only what ApplicationUser in Models/AdminClass.cs uses.
using System.Security.Claims;
using System.Threading.Tasks;

namespace Microsoft.AspNet.Identity
{
    public static class DefaultAuthenticationTypes
    {
        public const string ApplicationCookie = "ApplicationCookie";
    }

    public class UserManager<TUser> where TUser : class
    {
        /// <summary>
        /// Builds an identity of the given authentication type for the user.
        /// </summary>
        public virtual Task<ClaimsIdentity> CreateIdentityAsync(TUser user, string authenticationType)
        {
            return Task.FromResult(new ClaimsIdentity(authenticationType));
        }
    }
}

// Stand-in for the OWIN packages (Microsoft.AspNet.Identity.Owin, Microsoft.Owin.Security), which
// no package source here serves: Models/AdminClass.cs names these namespaces and uses no type of them.
namespace Microsoft.AspNet.Identity.Owin { }
namespace Microsoft.Owin.Security { }

using ParkingSystem.Models;
using System.Data.SqlClient;
using System.Web;
using System.Web.Mvc;

namespace ParkingSystem.Controllers
{
    public partial class EmployeeController : Controller
    {
    }
}

/*
 * Wraps the stored-procedure calls for allocating sites and devices to users, and holds the error
 * record, Identity user and Identity database context types. Each query method of
 * SiteAllocationDeAllocation opens its own connection from the DBConnection string and fills a
 * DataTable through a SqlDataAdapter. It then copies each row into a new AllocationSite, setting
 * only the properties that query returns. DeviceAllocation first rejects a device id of "0", then
 * calls CheckAlreadyAssignedDevice, and runs the assignment procedure only when that check returns
 * 1. Write results come back as message strings, not as exceptions or status codes.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Security;
using System.Threading.Tasks;
using System.Net.Mail;
using System.Security.Claims;
using System.Data;
using System.Configuration;
using ParkingSystem.Controllers;
using ParkingSystem.Models;

namespace ParkingSystem.Models
{
    /// <summary>
    /// The fields i and meassage are instance state. DeviceAllocation sets them on every call and
    /// nothing resets them between calls.
    /// </summary>
    public class SiteAllocationDeAllocation
    {
        /// <summary>
        /// This is read when the instance is constructed. If no DBConnection entry exists, the
        /// indexer yields null and ToString throws, so construction fails.
        /// </summary>
        private string strconnect = ConfigurationManager.ConnectionStrings["DBConnection"].ToString();
        SqlConnection DeviceCon = new SqlConnection();
        SqlConnection con = new SqlConnection();
        int i;
        string meassage;

        /// <summary>
        /// Returns each row of SP_GetSiteName as an AllocationSite with only SiteID and SiteName
        /// set, in the order the procedure returns them. An empty result gives an empty list, not
        /// null.
        /// </summary>
        public List<AllocationSite> SiteDetails()
        {
            using (SqlConnection connection = new SqlConnection(strconnect))
            {
                List<AllocationSite> rolelist1 = new List<AllocationSite>();
                SqlCommand cmd = new SqlCommand("SP_GetSiteName", connection);
                cmd.CommandType = CommandType.StoredProcedure;
                SqlDataAdapter dascheduleid1 = new SqlDataAdapter(cmd);
                DataTable dtscheduleid1 = new DataTable();
                connection.Open();
                dascheduleid1.Fill(dtscheduleid1);
                for (int i = 0; i < dtscheduleid1.Rows.Count; i++)
                {
                    AllocationSite OP = new AllocationSite();
                    OP.SiteID = Convert.ToInt32(dtscheduleid1.Rows[i]["Site_ID"]);
                    OP.SiteName = dtscheduleid1.Rows[i]["Site_Name"].ToString();
                    rolelist1.Add(OP);
                }
                connection.Close();
                return rolelist1;
            }
        }

        /// <summary>
        /// Returns one AllocationSite per row that SP_ViewEmpNameByID yields for the given ID, with
        /// only the user fields filled. Site and device properties keep their defaults.
        /// </summary>
        public List<AllocationSite> EmployeeByID(int ID)
        {
            using (SqlConnection connection = new SqlConnection(strconnect))
            {
                List<AllocationSite> StateModel = new List<AllocationSite>();
                SqlCommand cmd = new SqlCommand("SP_ViewEmpNameByID", connection);
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@ID", ID);
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                DataTable dt = new DataTable();
                connection.Open();
                da.Fill(dt);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    AllocationSite SM = new AllocationSite();
                    // User_ID goes through ToString and is then parsed, so a stored 12 becomes
                    // "12" and then 12.
                    SM.User_ID = Convert.ToInt32(dt.Rows[i]["User_ID"].ToString());
                    SM.User_Name = dt.Rows[i]["User_Name"].ToString();
                    SM.Email_Id = dt.Rows[i]["Email_ID"].ToString();
                    SM.Usertype = dt.Rows[i]["User_Type"].ToString();
                    // Convert.ToString turns a DBNull status into an empty string instead of
                    // throwing, and turns a bit value into "True" or "False".
                    SM.Status = Convert.ToString(dt.Rows[i]["Status"]);
                    StateModel.Add(SM);
                }
                connection.Close();
                return StateModel;
            }
        }

        /// <summary>
        /// Get the sites allocated to a user
        /// </summary>
        /// <returns></returns>
        public List<AllocationSite> AllocatedSiteDetails(int UserID)
        {
            using (SqlConnection connection = new SqlConnection(strconnect))
            {
                List<AllocationSite> rolelist1 = new List<AllocationSite>();
                SqlCommand cmd = new SqlCommand("SP_ViewEmpByIDAllocatedSite", connection);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@ID", UserID);
                SqlDataAdapter dascheduleid1 = new SqlDataAdapter(cmd);
                DataTable dtscheduleid1 = new DataTable();
                connection.Open();
                dascheduleid1.Fill(dtscheduleid1);
                for (int i = 0; i < dtscheduleid1.Rows.Count; i++)
                {
                    AllocationSite OP = new AllocationSite();
                    // This query fills ID and Name, not the SiteID and SiteName that SiteDetails
                    // sets, so any view bound to this list must read ID and Name.
                    OP.ID = Convert.ToInt32(dtscheduleid1.Rows[i]["Site_ID"]);
                    OP.Name = dtscheduleid1.Rows[i]["Site_Name"].ToString();
                    rolelist1.Add(OP);
                }
                connection.Close();
                return rolelist1;
            }
        }

        /// <summary>
        /// Bind Device by Site Name
        /// </summary>
        public List<AllocationSite> BindDeviceBySiteID(string SiteName)
        {
            // The filter sent under @SiteName is the site name string, not a numeric id. Each row
            // yields an AllocationSite with only DeviceID and DeviceNumber set.
            using (SqlConnection connection = new SqlConnection(strconnect))
            {
                List<AllocationSite> rolelist1 = new List<AllocationSite>();
                SqlCommand cmd = new SqlCommand("SP_GetDeviceDetailsBySiteID", connection);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@SiteName", SiteName);
                SqlDataAdapter dascheduleid1 = new SqlDataAdapter(cmd);
                DataTable dtscheduleid1 = new DataTable();
                connection.Open();
                dascheduleid1.Fill(dtscheduleid1);
                for (int i = 0; i < dtscheduleid1.Rows.Count; i++)
                {
                    AllocationSite OP = new AllocationSite();
                    OP.DeviceID = Convert.ToInt32(dtscheduleid1.Rows[i]["DeviceID"]);
                    OP.DeviceNumber = dtscheduleid1.Rows[i]["DeviceNumber"].ToString();
                    rolelist1.Add(OP);
                }
                connection.Close();
                return rolelist1;
            }
        }


        /// <summary>
        /// Assigns a device to a user at a site and returns a message for display. A Deviceid of
        /// "0" means no device was chosen; it returns "Select Device" without touching the
        /// database. Otherwise the existing-assignment check runs first, and SP_AssignDeviceToEmp
        /// executes only when that check returns 1. The procedure receives the creator's name, site
        /// name and designation. All ids arrive as strings and are passed as string parameters by
        /// AddWithValue.
        /// </summary>
        public string DeviceAllocation(string Siteid, string Deviceid, string Userid, string Username, string Ssitename, string designatiom)
        {
            if (Deviceid != "0")
            {

                // The check is keyed on user and site only, not on the device. A user whose
                // assignment at this site is still active is refused any further device there.
                if (CheckAlreadyAssignedDevice(Userid, Siteid) == 1)
                {

                    //Insert Device Allocation Details
                    using (SqlConnection connection = new SqlConnection(strconnect))
                    {
                        connection.Open();
                        SqlCommand cmd = new SqlCommand("SP_AssignDeviceToEmp", connection);
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@Device_ID", Deviceid);
                        cmd.Parameters.AddWithValue("@SiteID", Siteid);
                        cmd.Parameters.AddWithValue("@UserID", Userid);
                        cmd.Parameters.AddWithValue("@CreatedBy", Username);
                        cmd.Parameters.AddWithValue("@SSitename", Ssitename);
                        cmd.Parameters.AddWithValue("@Designation", designatiom);
                        // A negative return means success; ExecuteNonQuery gives -1 when the
                        // procedure reports no affected-row count. A count of zero or more, such
                        // as 1, selects the not-allocated message.
                        i = cmd.ExecuteNonQuery();

                        if (i < 0)
                        {
                            meassage = "Device Allocated Successfully";
                        }

                        else
                        {
                            meassage = "Device Not Allocated Successfully";
                        }
                    }
                }
                else
                {
                    meassage = "Device Assigned Already To User";

                }
            }
            else
            {
                meassage = "Select Device";
            }
            return meassage;

        }

        //Check Already assigned Device to EMployee
        protected int CheckAlreadyAssignedDevice(string empid, string siteid)
        {
            // Returns 1 when SP_CheckAlreadyAssignDevice finds no rows, or when the first row's
            // Status reads exactly "False". Any other Status returns 0, including "True" or the
            // empty string a DBNull gives. Rows after the first are ignored.
            using (SqlConnection connection = new SqlConnection(strconnect))
            {
                SqlCommand cmd = new SqlCommand("SP_CheckAlreadyAssignDevice", connection);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@User_ID", empid);
                cmd.Parameters.AddWithValue("@Site_ID", siteid);
                SqlDataAdapter dascheduleid1 = new SqlDataAdapter(cmd);
                DataTable dtscheduleid1 = new DataTable();
                // The connection is never opened explicitly here. SqlDataAdapter.Fill opens a
                // closed connection itself and closes it again when done.
                dascheduleid1.Fill(dtscheduleid1);
                if (dtscheduleid1.Rows.Count == 0)
                {
                    return 1;
                }
                else
                {
                    // A bit column boxes to a bool, whose ToString gives "True" or "False" with
                    // that capitalisation. The case-sensitive comparison therefore matches a false
                    // bit.
                    if (dtscheduleid1.Rows[0]["Status"].ToString() == "False")
                    {
                        return 1;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Plain carrier for one error record: the user name, line number, method or event, path,
    /// message and error type. Nothing in these files fills or stores it.
    /// </summary>
    public class ErrorModel
    {
        public int ErrorID { get; set; }
        public string ErrUserName { get; set; }
        public int ErrorLine { get; set; }
        public string ErrorMethodEvent { get; set; }
        public string ErrorMessage { get; set; }
        public string ErrorPath { get; set; }
        public string ErrorType { get; set; }
    }
    /// <summary>
    /// Identity user type. GenerateUserIdentityAsync asks the given UserManager to build a claims
    /// identity for this user under the application-cookie authentication type, for use in a cookie
    /// sign-in.
    /// </summary>
    public class ApplicationUser : IdentityUser
    {
        public async Task<ClaimsIdentity> GenerateUserIdentityAsync(UserManager<ApplicationUser> manager)
        {
            var userIdentity = await manager.CreateIdentityAsync(this, DefaultAuthenticationTypes.ApplicationCookie);
            return userIdentity;
        }
    }

    /// <summary>
    /// Identity data context bound to the DefaultConnection entry, which is separate from the
    /// DBConnection string the stored-procedure classes use. Setting throwIfV1Schema to false turns
    /// off the check that throws when the database holds the older Identity 1.0 schema.
    /// </summary>
    public class ApplicationDbContext : IdentityDbContext<ApplicationUser>
    {
        public ApplicationDbContext()
            : base("DefaultConnection", throwIfV1Schema: false)
        {
        }

        /// <summary>
        /// Returns a new context on every call. Each caller owns the instance it receives and is
        /// responsible for disposing it.
        /// </summary>
        public static ApplicationDbContext Create()
        {
            return new ApplicationDbContext();
        }
    }
}

/*
 * Runs the district stored procedures: a state list for picking the parent state, plus add,
 * fetch-by-id, update and delete. Each method opens its own connection from the DBConnection
 * string and releases it through a using block. Add and update skip the database while the state
 * is still "Please Select State" and return "Select State". The write methods send the acting
 * user's name, site name and designation, and report the outcome as a message string; a negative
 * ExecuteNonQuery value counts as success.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data.SqlClient;
using System.Configuration;
using ParkingSystem.Controllers;
using System.Data;

namespace ParkingSystem.Models
{
    /// <summary>
    /// The fields i and meassage carry each write's row count and message. Constructing this class
    /// also constructs a LocationController.
    /// </summary>
    public class LocationDistrict
    {
        private string strconnect = ConfigurationManager.ConnectionStrings["DBConnection"].ToString();
        SqlConnection DeviceCon = new SqlConnection();
        SqlConnection con = new SqlConnection();
        LocationController LC = new LocationController();
        int i;
        string meassage;
        /// <summary>
        /// Uses SP_BindState and fills only State_ID and State_Name. LocationState.StateListAll, by
        /// contrast, calls SP_ViewState and reads Status as well.
        /// </summary>
        public List<LocationModel> StateListAll()
        {
            using (SqlConnection connection = new SqlConnection(strconnect))
            {
                List<LocationModel> StateModel = new List<LocationModel>();
                SqlCommand cmd = new SqlCommand("SP_BindState", connection);
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                DataTable dt = new DataTable();
                connection.Open();
                da.Fill(dt);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    LocationModel SM = new LocationModel();
                    SM.State_ID = Convert.ToInt32(dt.Rows[i]["State_ID"].ToString());
                    SM.State_Name = dt.Rows[i]["State_Name"].ToString();
                    StateModel.Add(SM);
                }
                connection.Close();
                return StateModel;
            }

        }

        /// <summary>
        /// Insert District Details
        /// </summary>
        public string AddDistict(LocationModel Location, string Username, string sitename, string designation)
        {
            // The comparison is exact and case-sensitive, so only that placeholder text is
            // blocked. Any other state name is sent on to SP_SaveDistrict.
            if (Location.State_Name != "Please Select State")
            {
                using (SqlConnection connection = new SqlConnection(strconnect))
                {
                    connection.Open();
                    SqlCommand cmd = new SqlCommand("SP_SaveDistrict", connection);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@District_Name", Location.District_Name);
                    cmd.Parameters.AddWithValue("@State_Name ", Location.State_Name);
                    cmd.Parameters.AddWithValue("@CreatedBy", Username);
                    cmd.Parameters.AddWithValue("@SSitename", sitename);
                    cmd.Parameters.AddWithValue("@Designation", designation);                    
                    // A negative count, which ExecuteNonQuery returns when the procedure reports
                    // no affected rows, selects the saved message. A count of zero or more, such
                    // as 1, selects the not-saved message.
                    i = cmd.ExecuteNonQuery();

                    if (i < 0)
                    {
                        meassage = "District Details Save Successfully";
                    }

                    else
                    {
                        meassage = "District Details Not Save Successfully";
                    }
                }
            }
            else
            {
                meassage = "Select State";
            }
            return meassage;
        }

        public List<LocationModel> DistrictByID(int ID)
        {
            using (SqlConnection connection = new SqlConnection(strconnect))
            {
                List<LocationModel> StateModel = new List<LocationModel>();
                SqlCommand cmd = new SqlCommand("SP_ViewDistrictById", connection);
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@DistID", ID);
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                DataTable dt = new DataTable();
                connection.Open();
                da.Fill(dt);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    LocationModel SM = new LocationModel();
                    SM.District_ID = Convert.ToInt32(dt.Rows[i]["Dist_ID"].ToString());
                    SM.District_Name = dt.Rows[i]["Dist_Name"].ToString();
                    SM.State_Name = dt.Rows[i]["State_Name"].ToString();
                    // Status is read twice: once as a bool for District_Status1 and once as text
                    // such as "True" for District_Status. A DBNull Status makes Convert.ToBoolean
                    // throw, although Convert.ToString alone would give an empty string.
                    SM.District_Status1 = Convert.ToBoolean(dt.Rows[i]["Status"]);
                    SM.District_Status = Convert.ToString(dt.Rows[i]["Status"]);
                    StateModel.Add(SM);
                }
                connection.Close();
                return StateModel;
            }
        }

        public string UpdateDistrict(LocationModel Location, string UserName, string sitename, string designation)
        {
            if (Location.State_Name != "Please Select State")
            {
                using (SqlConnection connection = new SqlConnection(strconnect))
                {
                    connection.Open();
                    SqlCommand cmd = new SqlCommand("SP_UpdateDistrict", connection);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@District_ID", Location.District_ID);
                    cmd.Parameters.AddWithValue("@District", Location.District_Name);
                    cmd.Parameters.AddWithValue("@State", Location.State_Name);
                    cmd.Parameters.AddWithValue("@updateby", UserName);
                    cmd.Parameters.AddWithValue("@SSitename", sitename);
                    cmd.Parameters.AddWithValue("@Designation", designation);

                    i = cmd.ExecuteNonQuery();

                    if (i < 0)
                    {
                        meassage = "District Details Update Successfully";
                    }

                    else
                    {
                        meassage = "District Details Not Update Successfully";
                    }
                }
            }
            else
            {
                meassage = "Select State";
            }
            return meassage;

        }

        /// <summary>
        /// Has no guard. The id goes straight to SP_DeleteDistrict with the acting user's name,
        /// site name and designation, and the message follows the same negative-means-success rule
        /// as the other writes.
        /// </summary>
        public string DeleteDistrict(int ID, string UserName, string sitename, string designation)
        {
            using (SqlConnection connection = new SqlConnection(strconnect))
            {
                connection.Open();
                SqlCommand cmd = new SqlCommand("SP_DeleteDistrict", connection);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@District_ID", ID);
                cmd.Parameters.AddWithValue("@updateby", UserName);
                cmd.Parameters.AddWithValue("@SSitename", sitename);
                cmd.Parameters.AddWithValue("@Designation", designation);
                if (cmd.ExecuteNonQuery() < 0)
                {
                    meassage = "District Details Deleted Successfully";
                }

                else
                {
                    meassage = "District Details Not Deleted Successfully";
                }
            }
            return meassage;

        }
    }
}

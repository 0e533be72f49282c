/*
 * Runs the state stored procedures: listing every state with its status, plus add, update and
 * delete, each over its own connection from the DBConnection string. The write methods send the
 * acting user's name, site name and designation along with the state data. Each returns a message
 * string chosen from the ExecuteNonQuery result, where a negative value means success. Unlike
 * LocationDistrict, no placeholder check guards Add or Update.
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
    /// The fields i and meassage are set by each write, and meassage is what the method returns.
    /// Constructing this class also creates a LocationController.
    /// </summary>
    public class LocationState
    {
        private string strconnect = ConfigurationManager.ConnectionStrings["DBConnection"].ToString();
        SqlConnection DeviceCon = new SqlConnection();
        SqlConnection con = new SqlConnection();
        LocationController LC = new LocationController();
        int i;
        string meassage;
        /// <summary>
        /// Reads State_ID, State_Name and Status from SP_ViewState. Status fills State_Status1
        /// through Convert.ToBoolean, which throws on DBNull, and State_Status as text such as
        /// "True". An empty result gives an empty list.
        /// </summary>
        public List<LocationModel> StateListAll()
        {
            using (SqlConnection connection = new SqlConnection(strconnect))
            {
                List<LocationModel> StateModel = new List<LocationModel>();
                SqlCommand cmd = new SqlCommand("SP_ViewState", connection);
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
                    SM.State_Status1 = Convert.ToBoolean(dt.Rows[i]["Status"]);
                    SM.State_Status = Convert.ToString(dt.Rows[i]["Status"]);
                    StateModel.Add(SM);
                }
                connection.Close();
                return StateModel;
            }

        }

        /// <summary>
        /// Insert State Details
        /// </summary>
        public string Add(LocationModel Location, string Username, string sitename, string designation)
        {
            using (SqlConnection connection = new SqlConnection(strconnect))
            {
                connection.Open();
                SqlCommand cmd = new SqlCommand("SP_SaveStateDetails", connection);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@State_Name ", Location.State_Name);
                cmd.Parameters.AddWithValue("@CreatedBy", Username);
                cmd.Parameters.AddWithValue("@SSitename", sitename);
                cmd.Parameters.AddWithValue("@Designation", designation);                
                // The count is kept in the field i. Only a negative value, as returned when the
                // procedure reports no row count, produces the saved message.
                i = cmd.ExecuteNonQuery();

                if (i < 0)
                {
                    meassage = "State Details Save Successfully";
                }

                else
                {
                    meassage = "State Details Not Save Successfully";
                }
            }
            return meassage;

        }


        public string Update(LocationModel Location, string UserName,string sitename,string designation)
        {
            using (SqlConnection connection = new SqlConnection(strconnect))
            {
                connection.Open();
                SqlCommand cmd = new SqlCommand("SP_UpdateState", connection);
                cmd.CommandType = CommandType.StoredProcedure;                
                cmd.Parameters.AddWithValue("@State_ID", Location.State_ID);
                cmd.Parameters.AddWithValue("@State", Location.State_Name);
                cmd.Parameters.AddWithValue("@updateby", UserName);
                cmd.Parameters.AddWithValue("@SSitename", sitename);
                cmd.Parameters.AddWithValue("@Designation", designation);
                if (cmd.ExecuteNonQuery() < 0)
                {
                    meassage = "State Details Update Successfully";
                }

                else
                {
                    meassage = "State Details Not Update Successfully";
                }
            }
            return meassage;

        }

        /// <summary>
        /// Deletes by id alone. The result message uses the same rule as Add and Update: negative
        /// means success, and zero or more means failure.
        /// </summary>
        public string Delete(int ID, string UserName, string sitename, string designation)
        {
            using (SqlConnection connection = new SqlConnection(strconnect))
            {
                connection.Open();
                SqlCommand cmd = new SqlCommand("SP_DeleteState", connection);
                cmd.CommandType = CommandType.StoredProcedure;                
                cmd.Parameters.AddWithValue("@State_ID", ID);
                cmd.Parameters.AddWithValue("@updateby", UserName);
                cmd.Parameters.AddWithValue("@SSitename", sitename);
                cmd.Parameters.AddWithValue("@Designation", designation);
                if (cmd.ExecuteNonQuery() < 0)
                {
                    meassage = "State Details Deleted Successfully";
                }

                else
                {
                    meassage = "State Details Not Deleted Successfully";
                }
            }
            return meassage;

        }
         
       
    }

}

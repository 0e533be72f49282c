using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace ParkingSystem.Models
{
    /// <summary>
    /// Rate lookup for the customer entry page: the active rate of a vehicle type at a site.
    /// </summary>
    public class VehicleRateDetails
    {
        string strconnect = ConfigurationManager.ConnectionStrings["DBConnection"].ToString();

        /// <summary>
        /// One CustomerModel per rate row (RateID, ParkingAmount, InTime "now-now + 1 hour"); no
        /// rate gives an empty list.
        /// </summary>
        public List<CustomerModel> RateByVehicleType(string SiteName, string VehicleType1)
        {
            using (SqlConnection con = new SqlConnection(strconnect))
            {
                List<CustomerModel> rates = new List<CustomerModel>();
                SqlCommand cmd = new SqlCommand("SP_GetRateByVehicleType", con);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@SiteName", SiteName);
                cmd.Parameters.AddWithValue("@VehicleType", VehicleType1);
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                DataTable dt = new DataTable();
                con.Open();
                sda.Fill(dt);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    CustomerModel rate = new CustomerModel();
                    rate.RateID = dt.Rows[i]["Rate_ID"].ToString();
                    rate.ParkingAmount = dt.Rows[i]["R_Amount"].ToString();
                    rate.InTime = dt.Rows[i]["InTime"].ToString();
                    rates.Add(rate);
                }
                con.Close();
                return rates;
            }
        }
    }
}

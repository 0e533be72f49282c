/*
 * Writes one error record to the database by running the stored procedure SP_SaveErrorDetails with
 * values copied from an ErrorModel. It is a plain class, not an MVC controller. Each AddError call
 * builds, opens and disposes its own connection from the DBConnection connection string.
 */
using ParkingSystem.Models;
using System.Configuration;
using System.Data.SqlClient;
using System.Data;
using System.Web;

namespace ParkingSystem.Controllers
{
    public class ErrorController 
    {
        /// <summary>
        /// Read when each instance is created, so a missing DBConnection entry fails at
        /// construction rather than at the first AddError call.
        /// </summary>
        string strconnect = ConfigurationManager.ConnectionStrings["DBConnection"].ToString();
        SqlConnection DeviceCon = new SqlConnection();
        SqlConnection con = new SqlConnection();
        public void AddError(ErrorModel Error)
        {
            using (SqlConnection connection = new SqlConnection(strconnect))
            {
                SqlCommand DeviceCommand = new SqlCommand("SP_SaveErrorDetails", connection);
                DeviceCommand.CommandType = CommandType.StoredProcedure;
                DeviceCommand.Parameters.AddWithValue("@ErroMessage", Error.ErrorMessage);
                DeviceCommand.Parameters.AddWithValue("@ErrorLine", Error.ErrorLine);
                DeviceCommand.Parameters.AddWithValue("@ErrorPath", Error.ErrorPath);
                DeviceCommand.Parameters.AddWithValue("@Method", Error.ErrorMethodEvent);
                DeviceCommand.Parameters.AddWithValue("@ErrorType", Error.ErrorType);
                DeviceCommand.Parameters.AddWithValue("@CreatedBy", Error.ErrUserName);
                // The connection opens only after all six parameters are bound; if ExecuteNonQuery
                // throws, the exception reaches the caller and the using block still disposes the
                // connection.
                connection.Open();
                DeviceCommand.ExecuteNonQuery();
                connection.Close();
            }
        }
    }
}

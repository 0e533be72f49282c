/*
 * Holds the data access for city and area records, plus the form models for logs, passes and
 * penalties. LocationCity and LocationArea each read the "DBConnection" connection string when
 * they are constructed. Every data method opens its own SqlConnection in a using block and runs
 * one named stored procedure. Read methods copy the resulting DataTable rows into new
 * LocationModel objects; write methods return one of a few fixed status strings chosen from the
 * sign of ExecuteNonQuery's result. Before a write, the save and update methods compare a
 * dropdown's text against its placeholder. The remaining classes hold only properties, and their
 * DataAnnotations attributes drive display labels and model validation.
 */
using ApiDbProcessor;
using ParkingSystem.Controllers;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Web;

namespace ParkingSystem.Models
{
    /// <summary>
    /// Lists districts and looks up, inserts, updates and deletes a city through stored procedures.
    /// Methods share no state except the i and meassage fields, which the save, update and delete
    /// calls write.
    /// </summary>
    public class LocationCity
    {
        /// <summary>
        /// Read once per instance from the application configuration. If no "DBConnection" entry
        /// exists, the indexer returns null and ToString throws, so constructing the class fails
        /// before any method can run.
        /// </summary>
        private string strconnect = ConfigurationManager.ConnectionStrings["DBConnection"].ToString();
        SqlConnection DeviceCon = new SqlConnection();
        SqlConnection con = new SqlConnection();
        LocationController LC = new LocationController();
        /// <summary>
        /// i holds the last ExecuteNonQuery result and meassage the last status text. Every branch
        /// of every write method assigns meassage before returning it, so text from an earlier call
        /// on the same instance is never returned by a later one.
        /// </summary>
        int i;
        string meassage;

        /// <summary>
        /// Returns every row of SP_BindDistrict as a LocationModel with only District_ID and
        /// District_Name set. An empty result set yields an empty list, not null.
        /// </summary>
        public List<LocationModel> GetDistrictList()
        {
            // The using block disposes the connection even if Open, Fill or a row conversion
            // throws; the explicit Close below runs only on the normal path.
            using (SqlConnection conn = new SqlConnection(strconnect))
            {
                List<LocationModel> getdistrict = new List<LocationModel>();
                SqlDataAdapter sda = new SqlDataAdapter(new SqlCommand("SP_BindDistrict", conn) { CommandType = CommandType.StoredProcedure });
                DataTable dt = new DataTable();
                conn.Open();
                sda.Fill(dt);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    LocationModel aoj = new LocationModel();
                    // Dist_ID is converted through its string form. A DBNull value becomes an
                    // empty string, and Convert.ToInt32 then throws FormatException rather than
                    // yielding 0.
                    aoj.District_ID = Convert.ToInt32(dt.Rows[i]["Dist_ID"].ToString());
                    aoj.District_Name = dt.Rows[i]["Dist_Name"].ToString();
                    getdistrict.Add(aoj);
                }
                conn.Close();
                return getdistrict;
            }
        }

        public string AddCity(LocationModel Location, string Username, string sitename, string designation)
        {
            // District text equal to the dropdown placeholder means nothing was chosen, so no
            // connection is opened and "Select District" is returned. The comparison is exact and
            // case-sensitive, so any other text, null included, goes on to the procedure.
            if (Location.District_Name != "Please Select District")
            {
                using (SqlConnection conn = new SqlConnection(strconnect))
                {                    
                    conn.Open();                    
                    SqlCommand cmd = new SqlCommand("SP_SaveCity", conn);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@City_Name", Location.City_Name);
                    cmd.Parameters.AddWithValue("@District_Name", Location.District_Name);
                    cmd.Parameters.AddWithValue("@CreatedBy", Username);
                    cmd.Parameters.AddWithValue("@SSitename", sitename);
                    cmd.Parameters.AddWithValue("@Designation", designation);
                    // ExecuteNonQuery returns -1 when the procedure reports no row counts, for
                    // example under SET NOCOUNT ON, and a negative value is what selects the
                    // success text here. A count of 0 or more, such as 1 for one inserted row,
                    // selects the not-successful text.
                    i = cmd.ExecuteNonQuery();
                    if (i < 0)
                    {
                        meassage = "City Details Save Successfully";
                    }
                    else
                    {
                        meassage = "City Details Not Save Successfully";
                    }
                }
            }
            else
            {
                meassage = "Select District";
            }
            return meassage;
        }
        /// <summary>
        /// Looks up a city by id through SP_ViewCityById and returns it inside a list. An unknown
        /// id gives an empty list, so indexing [0] on the result without checking Count would
        /// throw.
        /// </summary>
        public List<LocationModel> CityByID(int ID)
        {
            using (SqlConnection conn = new SqlConnection(strconnect))
            {
                List<LocationModel> getgatelistbyid = new List<LocationModel>();
                SqlCommand cmd = new SqlCommand("SP_ViewCityById", conn) { CommandType = CommandType.StoredProcedure };
                cmd.Parameters.AddWithValue("@CityID", ID);
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                DataTable dt = new DataTable();
                conn.Open();
                sda.Fill(dt);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    LocationModel aoj = new LocationModel();
                    aoj.City_ID = Convert.ToInt32(dt.Rows[i]["City_ID"].ToString());
                    aoj.City_Name = dt.Rows[i]["City_Name"].ToString();
                    // Reads the DistrictName column, not Dist_Name as the district lists do. If a
                    // procedure stops returning the named column, the row indexer throws
                    // ArgumentException for that mapping.
                    aoj.District_Name = dt.Rows[i]["DistrictName"].ToString();
                    // Status is read twice: as a bool for City_Status1, which throws
                    // InvalidCastException on DBNull, and as text for City_Status. A bool value
                    // gives the text "True" or "False".
                    aoj.City_Status1 = Convert.ToBoolean(dt.Rows[i]["Status"]);
                    aoj.City_Status = Convert.ToString(dt.Rows[i]["Status"]);
                    getgatelistbyid.Add(aoj);
                }
                conn.Close();
                return getgatelistbyid;
            }
        }
        public string UpdateCity(LocationModel Location, string UserName, string sitename, string designation)
        {          
            if (Location.District_Name != "Please Select District")
            {
                using (SqlConnection conn = new SqlConnection(strconnect))
                {
                    conn.Open();
                    SqlCommand cmd = new SqlCommand("SP_UpdateCity", conn);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@City_ID", Location.City_ID);
                    cmd.Parameters.AddWithValue("@City", Location.City_Name);
                    cmd.Parameters.AddWithValue("@District", Location.District_Name);
                    cmd.Parameters.AddWithValue("@updateby", UserName);
                    cmd.Parameters.AddWithValue("@SSitename", sitename);
                    cmd.Parameters.AddWithValue("@Designation", designation);
                    i = cmd.ExecuteNonQuery();
                    if (i < 0)
                    {
                        meassage = "City Details Update Successfully";
                    }
                    else
                    {
                        meassage = "City Details Not Update Successfully";
                    }
                }
            }
            else
            {
                meassage = "Select District";
            }
            return meassage;

        }
        /// <summary>
        /// Deletes by id without a placeholder check, since no dropdown text is involved. The user,
        /// site and designation values go to the same parameters that UpdateCity uses.
        /// </summary>
        public string DeleteCity(int ID, string UserName, string sitename, string designation)
        {
            using (SqlConnection conn = new SqlConnection(strconnect))
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand("SP_DeleteCity", conn) { CommandType = CommandType.StoredProcedure };
                cmd.Parameters.AddWithValue("@City_ID", ID);
                cmd.Parameters.AddWithValue("@updateby", UserName);
                cmd.Parameters.AddWithValue("@SSitename", sitename);
                cmd.Parameters.AddWithValue("@Designation", designation);
                // A local i is declared here, so this result never reaches the field. The message
                // still follows the rule that a negative result means success.
                int i = cmd.ExecuteNonQuery();
                if (i < 0)
                {
                    meassage = "City Details Deleted Successfully";
                }
                else
                {
                    meassage = "City Details Not Deleted Successfully";
                }
            }
            return meassage;
        }
    }
    /// <summary>
    /// Supplies the full state, district and city lists, the district and city lists filtered by a
    /// parent name, and the area insert, lookup, update and delete calls. The write methods follow
    /// the same placeholder check and sign-of-result rule as LocationCity.
    /// </summary>
    public class LocationArea
    {
        private string strconnect = ConfigurationManager.ConnectionStrings["DBConnection"].ToString();
        SqlConnection DeviceCon = new SqlConnection();
        SqlConnection con = new SqlConnection();
        LocationController LC = new LocationController();
        int i;
        string meassage;

        /// <summary>
        /// Returns all rows of SP_BindState with State_ID and State_Name set; the other
        /// LocationModel members keep their defaults.
        /// </summary>
        public List<LocationModel> StateListAll()
        {
            using (SqlConnection conn = new SqlConnection(strconnect))
            {
                List<LocationModel> getStatelist = new List<LocationModel>();
                SqlDataAdapter sda = new SqlDataAdapter(new SqlCommand("SP_BindState", conn) { CommandType = CommandType.StoredProcedure });
                DataTable dt = new DataTable();
                conn.Open();
                sda.Fill(dt);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    LocationModel aoj = new LocationModel();
                    aoj.State_ID = Convert.ToInt32(dt.Rows[i]["State_ID"].ToString());
                    aoj.State_Name = dt.Rows[i]["State_Name"].ToString();
                    getStatelist.Add(aoj);
                }
                conn.Close();
                return getStatelist;
            }
        }
        /// <summary>
        /// Runs SP_BindDistrict with the same column mapping as LocationCity.GetDistrictList. A
        /// change to the procedure's columns has to be made in both methods.
        /// </summary>
        public List<LocationModel> GetDistrictList()
        {
            using (SqlConnection conn = new SqlConnection(strconnect))
            {
                List<LocationModel> getdistrict = new List<LocationModel>();
                SqlDataAdapter sda = new SqlDataAdapter(new SqlCommand("SP_BindDistrict", conn) { CommandType = CommandType.StoredProcedure });
                DataTable dt = new DataTable();
                conn.Open();
                sda.Fill(dt);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    LocationModel aoj = new LocationModel();
                    aoj.District_ID = Convert.ToInt32(dt.Rows[i]["Dist_ID"].ToString());
                    aoj.District_Name = dt.Rows[i]["Dist_Name"].ToString();
                    getdistrict.Add(aoj);
                }
                conn.Close();
                return getdistrict;
            }
        }
        /// <summary>
        /// Returns every city from SP_BindCity with only City_ID and City_Name filled. City_ID has
        /// the same DBNull-to-FormatException behaviour as the district ids.
        /// </summary>
        public List<LocationModel> CityListAll()
        {
            using (SqlConnection conn = new SqlConnection(strconnect))
            {
                List<LocationModel> getCitylist = new List<LocationModel>();
                SqlDataAdapter sda = new SqlDataAdapter(new SqlCommand("SP_BindCity", conn) { CommandType = CommandType.StoredProcedure });
                DataTable dt = new DataTable();
                conn.Open();
                sda.Fill(dt);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    LocationModel aoj = new LocationModel();
                    aoj.City_ID = Convert.ToInt32(dt.Rows[i]["City_ID"].ToString());
                    aoj.City_Name = dt.Rows[i]["City_Name"].ToString();
                    getCitylist.Add(aoj);
                }
                conn.Close();
                return getCitylist;
            }
        }
        public List<LocationModel> BindDistrictList(string State)
        {
            using (SqlConnection conn = new SqlConnection(strconnect))
            {
                List<LocationModel> getdistrict = new List<LocationModel>();
                SqlCommand cmd = new SqlCommand("SP_BindDistrictByState", conn) { CommandType = CommandType.StoredProcedure };
                cmd.Parameters.AddWithValue("@State", State);
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                DataTable dt = new DataTable();
                conn.Open();
                sda.Fill(dt);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    LocationModel aoj = new LocationModel();
                    aoj.District_ID = Convert.ToInt32(dt.Rows[i]["Dist_ID"].ToString());
                    aoj.District_Name = dt.Rows[i]["Dist_Name"].ToString();
                    getdistrict.Add(aoj);
                }
                conn.Close();
                return getdistrict;
            }
        }
        public List<LocationModel> BindCityByDistrict(string District)
        {
            using (SqlConnection conn = new SqlConnection(strconnect))
            {
                List<LocationModel> getCity = new List<LocationModel>();
                SqlCommand cmd = new SqlCommand("SP_BindCityByDistrict", conn) { CommandType = CommandType.StoredProcedure };
                cmd.Parameters.AddWithValue("@District", District);
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                DataTable dt = new DataTable();
                conn.Open();
                sda.Fill(dt);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    LocationModel aoj = new LocationModel();
                    aoj.City_ID = Convert.ToInt32(dt.Rows[i]["City_ID"].ToString());
                    aoj.City_Name = dt.Rows[i]["City_Name"].ToString();
                    getCity.Add(aoj);
                }
                conn.Close();
                return getCity;
            }
        }
        /// <summary>
        /// Inserts an area whose name comes from Location.Address, sending the chosen city,
        /// district and state by name along with the user, site and designation values.
        /// </summary>
        public string AddArea(LocationModel Location, string Username,string sitename, string designation)
        {

            // Only the city text is tested against its placeholder. A placeholder left in the
            // district or state field is still sent to SP_SaveArea, even though the rejection
            // message names all three.
            if (Location.City_Name != "Please Select City")
            {
                using (SqlConnection conn = new SqlConnection(strconnect))
                {
                    conn.Open();
                    SqlCommand cmd = new SqlCommand("SP_SaveArea", conn);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@AreaName", Location.Address);
                    cmd.Parameters.AddWithValue("@City_Name", Location.City_Name);
                    cmd.Parameters.AddWithValue("@District_Name", Location.District_Name);
                    cmd.Parameters.AddWithValue("@State_Name", Location.State_Name);
                    cmd.Parameters.AddWithValue("@CreatedBy", Username);
                    cmd.Parameters.AddWithValue("@SSitename", sitename);
                    cmd.Parameters.AddWithValue("@Designation", designation);
                    // As in the city methods, a negative result such as -1 gives the saved text,
                    // and 0 or more gives the not-saved text.
                    i = cmd.ExecuteNonQuery();
                    if (i < 0)
                    {
                        meassage = "Area Details Save Successfully";
                    }
                    else
                    {
                        meassage = "Area Details Not Save Successfully";
                    }
                }
            }
            else
            {
                meassage = "Check Selected State/District/City";
            }
            return meassage;
        }
        /// <summary>
        /// Reads an area through SP_ViewAreaByID. AreaName is mapped into Address, the same
        /// property AddArea and UpdateArea send as the area name, so a loaded record can be posted
        /// back without remapping.
        /// </summary>
        public List<LocationModel> AreaByID(int ID)
        {
            using (SqlConnection conn = new SqlConnection(strconnect))
            {
                List<LocationModel> getgatelistbyid = new List<LocationModel>();
                SqlCommand cmd = new SqlCommand("SP_ViewAreaByID", conn) { CommandType = CommandType.StoredProcedure };
                cmd.Parameters.AddWithValue("@AreaID", ID);
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                DataTable dt = new DataTable();
                conn.Open();
                sda.Fill(dt);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    LocationModel aoj = new LocationModel();
                    aoj.Area_ID = Convert.ToInt32(dt.Rows[i]["AreaID"].ToString());
                    aoj.Address = dt.Rows[i]["AreaName"].ToString();
                    aoj.City_Name = dt.Rows[i]["CityName"].ToString();
                    aoj.District_Name = dt.Rows[i]["DistrictName"].ToString();
                    aoj.State_Name = dt.Rows[i]["StateName"].ToString();
                    // As in CityByID, one Status column fills both the bool Status1 and the text
                    // Status. DBNull makes the bool conversion throw.
                    aoj.Status1 = Convert.ToBoolean(dt.Rows[i]["Status"]);
                    aoj.Status = Convert.ToString(dt.Rows[i]["Status"]);
                    getgatelistbyid.Add(aoj);
                }
                conn.Close();
                return getgatelistbyid;
            }
        }
        /// <summary>
        /// Updates the area identified by Area_ID. As in AddArea, only City_Name is checked against
        /// the placeholder before the procedure runs.
        /// </summary>
        public string UpdateArea(LocationModel Location, string UserName, string sitename, string designation)
        {

            if (Location.City_Name != "Please Select City")
            {
                using (SqlConnection conn = new SqlConnection(strconnect))
                {
                    conn.Open();
                    SqlCommand cmd = new SqlCommand("SP_UpdateArea", conn);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@AreaID", Location.Area_ID);
                    cmd.Parameters.AddWithValue("@Area", Location.Address);
                    cmd.Parameters.AddWithValue("@City", Location.City_Name);
                    cmd.Parameters.AddWithValue("@District", Location.District_Name);
                    cmd.Parameters.AddWithValue("@State", Location.State_Name);
                    cmd.Parameters.AddWithValue("@updateby", UserName);
                    cmd.Parameters.AddWithValue("@SSitename", sitename);
                    cmd.Parameters.AddWithValue("@Designation", designation);
                    i = cmd.ExecuteNonQuery();
                    if (i < 0)
                    {
                        meassage = "Area Details Update Successfully";
                    }
                    else
                    {
                        meassage = "Area Details Not Update Successfully";
                    }
                }
            }
            else
            {
                meassage = "Check Selected State/District/City";
            }
            return meassage;
        }
        /// <summary>
        /// Deletes an area by id with no placeholder check. Like DeleteCity, it uses a local i and
        /// leaves the field unchanged.
        /// </summary>
        public string DeleteArea(int ID, string UserName, string sitename, string designation)
        {
            using (SqlConnection conn = new SqlConnection(strconnect))
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand("SP_DeleteArea", conn) { CommandType = CommandType.StoredProcedure };
                cmd.Parameters.AddWithValue("@AreaID", ID);
                cmd.Parameters.AddWithValue("@updateby", UserName);
                cmd.Parameters.AddWithValue("@SSitename", sitename);
                cmd.Parameters.AddWithValue("@Designation", designation);
                int i = cmd.ExecuteNonQuery();
                if (i < 0)
                {
                    meassage = "Area Details Deleted Successfully";
                }
                else
                {
                    meassage = "Area Details Not Deleted Successfully";
                }
            }
            return meassage;
        }
    }

    /// <summary>
    /// Carries one activity log entry. Some Display labels differ from the property names:
    /// ActivityFor is labelled Activity_ID and ActivityForName is labelled Activity_For.
    /// </summary>
    public class LogsModel
    {
        [Display(Name = "ID")]
        public int Log_ID { get; set; }

        [Display(Name = "Activity_Name")]
        public string ActivityName { get; set; }

        [Display(Name = "Activity_ID")]
        public string ActivityFor { get; set; }

        [Display(Name = "Activity_For")]
        public string ActivityForName { get; set; }

        [Display(Name = "Activity_User")]
        public string ActivityBy { get; set; }

        [Display(Name = "Activity_Date")]
        public string ActivityDate { get; set; }

        [Display(Name = "Site_Name")]
        public string SiteName { get; set; }
        /// <summary>
        /// Status holds text and Status1 a bool, the same pairing AreaByID fills on LocationModel
        /// from a single column. Nothing here keeps the two in agreement.
        /// </summary>
        public string Status { get; set; }
        public bool Status1 { get; set; }

        public string Designation { get; set; }
        public string UserName { get; set; }

    }
    /// <summary>
    /// Carries a single Purpose text value with no validation.
    /// </summary>
    public class FactorViewModel
    {
        public string Purpose { get; set; }

    }
    /// <summary>
    /// Declares no members, so binding a form to it captures no values.
    /// </summary>
    public class OperatorModel
    {
    }
    /// <summary>
    /// Describes a pass plan for a site and vehicle type. The Required and RegularExpression
    /// attributes are checked during model validation, and failures surface as these error
    /// messages.
    /// </summary>
    public class PassModel
    {
        [Display(Name = "ID")]
        public int Pass_ID { get; set; }

        /// <summary>
        /// With AllowEmptyStrings false, an empty or whitespace-only name fails with "Enter Pass
        /// Name.".
        /// </summary>
        [Display(Name = "Pass_Name")]
        [Required(ErrorMessage = "Enter Pass Name.", AllowEmptyStrings = false)]
        public string Pass_Name { get; set; }

        /// <summary>
        /// Site_ID and VehicesTypes_ID carry no validation; the validated site and vehicle values
        /// are the text fields SiteNames and Vehicle_Type.
        /// </summary>
        public int Site_ID { get; set; }

        public int VehicesTypes_ID { get; set; }

        [Required(ErrorMessage = "Select Site Name.", AllowEmptyStrings = false)]
        public string SiteNames { get; set; }

        [Display(Name = "Vehicle_Type")]
        [Required(ErrorMessage = "Select Vehicle_Type.", AllowEmptyStrings = false)]
        public string Vehicle_Type { get; set; }

        [Display(Name = "Validity")]
        [Required(ErrorMessage = "Select Pass Validity.", AllowEmptyStrings = false)]
        public string Pass_Validity { get; set; }
        /// <summary>
        /// Holds the validity length as free text with no format rule, unlike Pass_Validity, which
        /// is required.
        /// </summary>
        public string Pass_Validity_Days { get; set; }

        /// <summary>
        /// Accepts an optional minus sign, one or more digits, and an optional fraction of one or
        /// two digits. "150", "-20" and "99.5" pass; "12.345", ".5" and "1,000" fail. A negative
        /// amount is therefore valid. The regex lets an empty value through, so Required is what
        /// rejects a blank amount.
        /// </summary>
        [Required(ErrorMessage = "Enter Pass Amount.")]
        [RegularExpression("^\\-?[0-9]+(?:\\.[0-9]{1,2})?$", ErrorMessage = "Enter Your Correct Pass Amount.")]
        public string Amount { get; set; }
        public string Status { get; set; }
        public bool Status1 { get; set; }

    }
    public class PersonalPassModel
    {
        [Display(Name = "ID")]
        public int Pass_ID { get; set; }

        /// <summary>
        /// User_Name has no Required attribute, so a pass can be submitted without a name.
        /// </summary>
        [Display(Name = "Name")]
        public string User_Name { get; set; }

        /// <summary>
        /// Must be exactly ten ASCII digits, for example "0123456789"; a leading "+" or any spaces
        /// fail. MaxLength(10) adds nothing stricter, since the regex already fixes the length.
        /// </summary>
        [Required(ErrorMessage = "Enter Mobile Number.")]
        [MaxLength(10)]
        [Display(Name = "Mobile")]
        [RegularExpression("^([0-9]{10})$", ErrorMessage = "Invalid Mobile Number.")]
        public string Mobile_No { get; set; }

        /// <summary>
        /// The pattern allows exactly one @, because neither side's character set includes it. The
        /// final label must be 2 to 4 letters, so an address ending in co or info passes and one
        /// ending in travel fails.
        /// </summary>
        [Required(ErrorMessage = "Enter User Email.")]
        [Display(Name = "Email")]
        [RegularExpression(@"^[A-Za-z0-9._%+-]+@[A-Za-z0-9.-]+\.[A-Za-z]{2,4}$", ErrorMessage = "Invalid Email ID")]
        public string Email_Id { get; set; }

        public int VehicesTypes_ID { get; set; }

        [Required(ErrorMessage = "Select Vehicle_Type.", AllowEmptyStrings = false)]
        public string Vehicle_Type { get; set; }

        /// <summary>
        /// Only presence is checked; any vehicle number text is accepted.
        /// </summary>
        [Required(ErrorMessage = "Enter Vehicles Number.")]
        public string Vehicle_Number { get; set; }

        /// <summary>
        /// Uses the same amount pattern as PassModel.Amount, so negative and two-decimal values are
        /// accepted.
        /// </summary>
        [Required(ErrorMessage = "Enter Pass Amount.")]
        [RegularExpression("^\\-?[0-9]+(?:\\.[0-9]{1,2})?$", ErrorMessage = "Enter Your Correct  Amount.")]
        public string Amount { get; set; }
        /// <summary>
        /// Holds the duration as free text with no validation.
        /// </summary>
        public string Duration { get; set; }


    }
    /// <summary>
    /// Describes a penalty rule for a site. Charges uses the same amount pattern as passes, and
    /// name, reason and site are all required.
    /// </summary>
    public class Penlaty
    {
        [Display(Name = "ID")]
        public int Penlaty_ID { get; set; }

        [Display(Name = "Penalty Name")]
        [Required(ErrorMessage = "Enter Penalty Name.", AllowEmptyStrings = false)]
        public string PenaltyName { get; set; }

        [Required(ErrorMessage = "Enter Penalty Charges.")]
        [RegularExpression("^\\-?[0-9]+(?:\\.[0-9]{1,2})?$", ErrorMessage = "Enter Your Correct  Charges.")]
        public string Charges { get; set; }

        /// <summary>
        /// Status and Status1 hold the same flag as text and as bool, following the pairing used on
        /// the other models.
        /// </summary>
        public string Status { get; set; }
        public bool Status1 { get; set; }

        public int Site_ID { get; set; }

        [Display(Name = "Reason")]
        [Required(ErrorMessage = "Enter Penalty Reason.")]
        public string Reason { get; set; }

        [Display(Name = "Site Name")]
        [Required(ErrorMessage = "Select Site Name.", AllowEmptyStrings = false)]
        public string SiteName { get; set; }

        /// <summary>
        /// Description is optional; only Reason is required among the text explanations.
        /// </summary>
        public string Description { get; set; }
    }
    /// <summary>
    /// Holds the person's contact, vehicle and amount for one penalty charge. The mobile and email
    /// rules match PersonalPassModel.
    /// </summary>
    public class SalePenlaty
    {
        [Display(Name = "ID")]
        public int Penlaty_ID { get; set; }

        [Display(Name = "Name")]
        public string User_Name { get; set; }

        [Required(ErrorMessage = "Enter Mobile Number.")]
        [MaxLength(10)]
        [Display(Name = "Mobile")]
        [RegularExpression("^([0-9]{10})$", ErrorMessage = "Invalid Mobile Number.")]
        public string Mobile_No { get; set; }

        [Required(ErrorMessage = "Enter User Email.")]
        [Display(Name = "Email")]
        [RegularExpression(@"^[A-Za-z0-9._%+-]+@[A-Za-z0-9.-]+\.[A-Za-z]{2,4}$", ErrorMessage = "Invalid Email ID")]
        public string Email_Id { get; set; }

        public int VehicesTypes_ID { get; set; }

        [Required(ErrorMessage = "Select Vehicle_Type.", AllowEmptyStrings = false)]
        public string Vehicle_Type { get; set; }

        [Required(ErrorMessage = "Enter Vehicles Number.")]
        public string Vehicle_Number { get; set; }

        /// <summary>
        /// Uses the same pattern as the other amount fields; a value like "-5" passes validation.
        /// </summary>
        [Required(ErrorMessage = "Enter Penalty Amount.")]
        [RegularExpression("^\\-?[0-9]+(?:\\.[0-9]{1,2})?$", ErrorMessage = "Enter Your Correct  Amount.")]
        public string Amount { get; set; }

        /// <summary>
        /// Reason has only a label, so unlike Penlaty.Reason it may be left blank.
        /// </summary>
        [Display(Name = "Reason")]
        public string Reason { get; set; }
    }
}

/*
 * One record covers both a pass request from the handheld app (vehicle, pass type, holder details
 * and start date) and the site fields and PassNumber that the printed receipt shows. All fields
 * but passstatus are strings, so dates and amounts stay as text.
 */
namespace ApiDbProcessor.Model
{
    /// <summary>
    /// A pass issued from the handheld app and the receipt printed for it.
    /// </summary>
    public class PassDetails
    {
        public string deviceId { get; set; }
        public string siteId { get; set; }
        public string idUser { get; set; }
        public string vehno { get; set; }
        public string passType { get; set; }
        public string vehicleType { get; set; }
        public string isPrint { get; set; }
        public string startdate { get; set; }
        /// <summary>
        /// oldEnddate and oldstartdate sit beside startdate, so a single record can carry an
        /// earlier period next to the new start.
        /// </summary>
        public string oldEnddate { get; set; }
        public string oldstartdate { get; set; }
        public string passholderName { get; set; }
        public string passholdercompanyName { get; set; }
        public string passholderEmail { get; set; }
        public string passholderdesignation { get; set; }
        public string passholdercontact { get; set; }
        /// <summary>
        /// passstatus defaults to false when the sender leaves it out.
        /// </summary>
        public bool passstatus { get; set; }
        public string passAmonut { get; set; }
        public string passvalidity { get; set; }
        public string passValiditydays { get; set; }
        public string siteName { get; set; }
        public string device { get; set; }
        public string siteaddress { get; set; }
        public string siteGst { get; set; }
        public string siteType { get; set; }
        public string PassNumber { get; set; }
        public string expired { get; set; }
        public string passID { get; set; }
    }
}

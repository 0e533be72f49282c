/*
 * One record carries both what the handheld app sends for a vehicle coming in or going out and the
 * site, rate and pass fields a printed receipt shows. Apart from idRate, every field is a string,
 * so times, amounts and flags such as isPrepaid and isPrint travel as text, and any parsing is
 * left to the code that reads them.
 */
namespace ApiDbProcessor.Model
{
    /// <summary>
    /// A vehicle-in or vehicle-out request and the receipt the app prints from it.
    /// On an out request, rate carries the amount charged for the stay.
    /// </summary>
    public class InRequestDetails
    {
        public string idParkingRequest { get; set; }
        public string deviceId { get; set; }
        public string siteId { get; set; }
        public string idUser { get; set; }
        public string inTime { get; set; }
        public string outTime { get; set; }
        public string isPrepaid { get; set; }
        public string rate { get; set; }
        public string vehNo { get; set; }
        public string vehType { get; set; }
        public string vehTypeId { get; set; }
        public string isPrint { get; set; }
        /// <summary>
        /// idRate is the only non-string field, so it reads as 0 when a request carries no rate id.
        /// </summary>
        public int idRate { get; set; }
        public string receiptNumber { get; set; }
        public string freeMinutes { get; set; }
        public string InitialTime { get; set; }
        public string InitialAmount { get; set; }
        public string SubsequentTime { get; set; }
        public string SubsequentRate { get; set; }
        public string siteName { get; set; }
        public string siteType { get; set; }
        public string device { get; set; }
        public string siteaddress { get; set; }
        public string siteGst { get; set; }
        public string passholderName { get; set; }
        public string passType { get; set; }
        public string passholdercompanyName { get; set; }
        public string passholderdesignation { get; set; }
        public string startdate { get; set; }
        public string Enddate { get; set; }
        public string passID { get; set; }
    }
}

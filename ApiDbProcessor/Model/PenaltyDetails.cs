namespace ApiDbProcessor.Model
{
    /// <summary>
    /// A penalty issued from the handheld app and the receipt printed for it.
    /// </summary>
    public class PenaltyDetails
    {
        public string deviceId { get; set; }
        public string siteId { get; set; }
        public string idUser { get; set; }
        public string vehno { get; set; }
        public string penaltyType { get; set; }
        public string no_of_time { get; set; }
        public string isPrint { get; set; }
        public string penaltyrate { get; set; }
        public string siteName { get; set; }
        public string device { get; set; }
        public string siteaddress { get; set; }
        public string siteGst { get; set; }
        public string siteType { get; set; }
        public string PenaltyNumber { get; set; }
    }
}

namespace ParkingSystem.Models
{
    /// <summary>
    /// Rows returned by SiteAllocationDeAllocation: sites (SiteID/SiteName, or ID/Name for the
    /// allocated ones), devices of a site, and a user.
    /// </summary>
    public class AllocationSite
    {
        public int SiteID { get; set; }
        public string SiteName { get; set; }
        public int ID { get; set; }
        public string Name { get; set; }
        public int DeviceID { get; set; }
        public string DeviceNumber { get; set; }
        public int User_ID { get; set; }
        public string User_Name { get; set; }
        public string Email_Id { get; set; }
        public string Usertype { get; set; }
        public string Status { get; set; }
    }
}

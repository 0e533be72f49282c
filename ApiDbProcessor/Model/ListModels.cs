/*
 * Holds the list payloads of the handheld API. Each row class keeps every value as a string, and
 * each wrapper beside it holds those rows in one List property under the key its call returns
 * (list, penaltylist, passlist, Reprintlist, Userlist, UserSalelist, SaleCountlist). The list
 * properties have no initializer, so a wrapper made with new starts with null, not an empty list.
 */
using System.Collections.Generic;

namespace ApiDbProcessor.Model
{
    /// <summary>A vehicle type of a site with its parking rate (getVehicleTypes).</summary>
    public class VehicleTypesModel
    {
        public string vehTypeId { get; set; }
        public string vehType { get; set; }
        /// <summary>
        /// rateId is text here, while InRequestDetails carries the rate id as the int idRate, so
        /// passing it from one to the other needs a parse.
        /// </summary>
        public string rateId { get; set; }
        public string rate { get; set; }
        public string siteType { get; set; }
        /// <summary>
        /// freeMinutes and the four fields after it have the same names and string type as in
        /// InRequestDetails.
        /// </summary>
        public string freeMinutes { get; set; }
        public string InitialTime { get; set; }
        public string InitialAmount { get; set; }
        public string SubsequentTime { get; set; }
        public string SubsequentRate { get; set; }
    }

    /// <summary>
    /// VehicleTypesRes and RequestDetailsMain both name their list property list, so the key alone
    /// does not tell the two payloads apart.
    /// </summary>
    public class VehicleTypesRes
    {
        public List<VehicleTypesModel> list { get; set; }
    }

    /// <summary>A penalty type of a site with its charge (getPenaltyTypes).</summary>
    public class PenaltyTypesModel
    {
        public string penaltyId { get; set; }
        public string penaltyType { get; set; }
        public string penaltyrate { get; set; }
        public string reason { get; set; }
    }

    public class PenaltyTypesRes
    {
        public List<PenaltyTypesModel> penaltylist { get; set; }
    }

    /// <summary>A pass type of a site for one vehicle type (getPassTypes).</summary>
    public class passTypesModel
    {
        public string passId { get; set; }
        public string passType { get; set; }
        public string vehTypeId { get; set; }
        public string vehicleType { get; set; }
        public string passAmonut { get; set; }
        /// <summary>
        /// passvalidity and passValiditydays are separate strings, and nothing here keeps them
        /// consistent with each other.
        /// </summary>
        public string passvalidity { get; set; }
        public string passValiditydays { get; set; }
    }

    public class passTypesRes
    {
        public List<passTypesModel> passlist { get; set; }
    }

    /// <summary>A parking request of the user's site (getRequests).</summary>
    public class RequestDetails
    {
        /// <summary>
        /// RequestDetails is a subset of InRequestDetails under the same property names, without
        /// the device, user or site fields.
        /// </summary>
        public string idParkingRequest { get; set; }
        public string receiptNumber { get; set; }
        public string vehNo { get; set; }
        public string vehType { get; set; }
        public string inTime { get; set; }
        public string outTime { get; set; }
        public string rate { get; set; }
        public string isPrepaid { get; set; }
    }

    public class RequestDetailsMain
    {
        public List<RequestDetails> list { get; set; }
    }

    /// <summary>A parking receipt found for reprinting (getReprint).</summary>
    public class ReprintRequestDetails
    {
        public string idParkingRequest { get; set; }
        public string receiptNumber { get; set; }
        public string vehNo { get; set; }
        public string vehType { get; set; }
        public string inTime { get; set; }
        public string outTime { get; set; }
        public string rate { get; set; }
        public string isPrepaid { get; set; }
        /// <summary>
        /// ReprintRequestDetails repeats the RequestDetails fields and adds siteName, siteaddress,
        /// siteGst and device.
        /// </summary>
        public string siteName { get; set; }
        public string siteaddress { get; set; }
        public string siteGst { get; set; }
        public string device { get; set; }
    }

    public class ReprintDetailsMain
    {
        public List<ReprintRequestDetails> Reprintlist { get; set; }
    }

    /// <summary>A parking request handled by one operator (getUserDetailsReport).</summary>
    public class UserRequestDetails
    {
        /// <summary>
        /// UserRequestDetails is the RequestDetails field set without idParkingRequest and
        /// isPrepaid.
        /// </summary>
        public string receiptNumber { get; set; }
        public string vehNo { get; set; }
        public string vehType { get; set; }
        public string inTime { get; set; }
        public string outTime { get; set; }
        public string rate { get; set; }
    }

    public class UserDetaisDetailsMain
    {
        public List<UserRequestDetails> Userlist { get; set; }
    }

    /// <summary>One operator's vehicles in and out and amount, per vehicle type (getUserDetailsCountReport).</summary>
    public class UserSaleDetails1
    {
        public string vehType { get; set; }
        /// <summary>
        /// Counts and totalAmount are strings, so totals across vehicle types need each value
        /// parsed first; added as strings, "3" and "4" give "34", not 7.
        /// </summary>
        public string inCount { get; set; }
        public string outCount { get; set; }
        public string totalAmount { get; set; }
    }

    public class UserSaleDetails
    {
        public List<UserSaleDetails1> UserSalelist { get; set; }
    }

    /// <summary>One site's vehicles in and out and amount, per vehicle type (getSiteDetailsCountReport).</summary>
    public class SiteSaleDetails1
    {
        /// <summary>
        /// SiteSaleDetails1 has the same four fields as UserSaleDetails1 but is a separate type, so
        /// a list of one cannot be assigned to the other's wrapper.
        /// </summary>
        public string vehType { get; set; }
        public string inCount { get; set; }
        public string outCount { get; set; }
        public string totalAmount { get; set; }
    }

    public class SiteSaleDetails
    {
        public List<SiteSaleDetails1> SaleCountlist { get; set; }
    }
}

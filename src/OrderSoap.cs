/*
 * Plain public fields whose names are the element names of the call's XML, so renaming or recasing
 * a field changes what callers must send. Origin and destination each repeat the same ten address
 * fields, and parcels holds the items as OrderSoapParcel entries.
 */
using System;

namespace com.lordevan.Rows
{
    /// <summary>
    /// An order as PlaceOrderSoap takes it, named as the XML of the call.
    /// </summary>
    public class OrderSoap
    {
        public string userId;
        public string password;
        /// <summary>
        /// When true, password is taken as already hashed, the way PlaceOrderBase treats its
        /// parameter of the same name.
        /// </summary>
        public bool encryptedPassword;
        /// <summary>
        /// This is a number here, while Customer ids elsewhere are strings.
        /// </summary>
        public long customerId;
        /// <summary>
        /// Lowercase, unlike its neighbours; this spelling is part of the XML.
        /// </summary>
        public bool alwayschecktimewindows;

        public string originName;
        public string originAddress;
        public string originSuite;
        public string originCity;
        public string originStateProvince;
        public string originZip;
        public string originZipExt;
        public string originCountry;
        public string originPhone;
        public string originComments;

        public string destinationName;
        public string destinationAddress;
        public string destinationSuite;
        public string destinationCity;
        public string destinationStateProvince;
        public string destinationZip;
        public string destinationZipExt;
        public string destinationCountry;
        public string destinationPhone;
        public string destinationComments;

        public long pieces;
        public long weight;
        public string reference1;
        public string reference2;
        public string billOfLading;
        public string masterBillOfLading;
        public string manifest1;
        public string manifest2;
        public string manifest3;
        public DateTime readyTimeFrom;
        public DateTime readyTimeTo;
        public DateTime dueTimeFrom;
        public DateTime dueTimeTo;
        public string billingGroup;
        public string requestServiceType;
        /// <summary>
        /// This is text, whereas PlaceOrderBase takes a numeric type.
        /// DataAccess.LookupOrderTypeTranslation maps a description to its id, or to 0 when none
        /// matches.
        /// </summary>
        public string requestOrderType;
        public double remoteOrderId;
        public string webServiceUri;
        public string emailAddress;
        public string caller;
        public string orderComments;
        public int parcelType;
        public bool notifyOnConfirmation;
        public bool notifyOnPickUp;
        public bool notifyOnDelivery;
        public OrderSoapParcel[] parcels;
    }
}

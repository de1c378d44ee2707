/*
 * Models an order for a customer and the queries around it. The listing methods return what
 * CustomerInformation may order, going through CustomerOrderTypes. GetDistance measures
 * straight-line miles between two zips' coordinates. PlaceOrderBase signs the user in and checks
 * the customer, the order type and, optionally, the time windows. It then inserts the Orders row
 * from the properties set beforehand, plus one Parcels row per parcel. Refusals come back in
 * Errors, while database errors still throw.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace com.lordevan.Rows
{
    /// <summary>
    /// The Rows version of an order: what a customer may order, and placing it.
    /// </summary>
    public class Order
    {
        /// <summary>
        /// Set by the two-argument constructor and replaced by PlaceOrderBase with the profile it
        /// signs in. The listing methods do not read it.
        /// </summary>
        private UserProfile _userProfile;

        public Order()
        {
            // The empty CustomerId keeps CustomerInformation non-null, so the listing queries run
            // instead of dereferencing null.
            CustomerInformation = new Customer { CustomerId = "" };
        }

        public Order(Customer customer, UserProfile profile)
        {
            CustomerInformation = customer;
            _userProfile = profile;
        }

        public Order(Customer customer, UserProfile profile, AddressEntry origin, AddressEntry destination, DateTime readyFrom, DateTime readyTo,
            DateTime dueFrom, DateTime dueTo, int parcelType, long pieces, long weight, ParcelCollection parcels) : this(customer, profile)
        {
            OriginAddress = origin;
            DestinationAddress = destination;
            ReadyTimeFrom = readyFrom;
            ReadyTimeTo = readyTo;
            DueTimeFrom = dueFrom;
            DueTimeTo = dueTo;
            ParcelType = parcelType;
            Pieces = pieces;
            Weight = weight;
            Parcels = parcels;
        }

        public Customer CustomerInformation { get; set; }
        public AddressEntry OriginAddress { get; set; }
        public AddressEntry DestinationAddress { get; set; }
        public long Pieces { get; set; }
        public long Weight { get; set; }
        public string Reference1 { get; set; }
        public string Reference2 { get; set; }
        public string BillOfLading { get; set; }
        public string MasterBillOfLading { get; set; }
        public string Manifest1 { get; set; }
        public string Manifest2 { get; set; }
        public string Manifest3 { get; set; }
        public DateTime ReadyTimeFrom { get; set; }
        public DateTime ReadyTimeTo { get; set; }
        public DateTime DueTimeFrom { get; set; }
        public DateTime DueTimeTo { get; set; }
        public string BillingGroup { get; set; }
        /// <summary>
        /// "NULL" when the order names none.
        /// </summary>
        public string ServiceType { get; set; }
        public double RemoteOrderId { get; set; }
        public string RemoteWebServiceUri { get; set; }
        public string RemoteEmailAddress { get; set; }
        public string Caller { get; set; }
        public string SpecialInstructions { get; set; }
        public int ParcelType { get; set; }
        public bool NotifyOnConfirmation { get; set; }
        public bool NotifyOnPickUp { get; set; }
        public bool NotifyOnDelivery { get; set; }
        public ParcelCollection Parcels { get; set; }
        public string Barcode2D { get; set; }

        /// <summary>
        /// The service types of the order types that the customer may use.
        /// </summary>
        public ServiceTypeCollection GetAllServiceTypes()
        {
            ServiceTypeCollection serviceTypes = new ServiceTypeCollection();
            // DISTINCT collapses a service type shared by several allowed order types into one
            // entry.
            new DataAccess().Load(serviceTypes, "SELECT DISTINCT s.ServiceTypeId, s.Description FROM ServiceTypes s"
                + " JOIN OrderTypes o ON o.ServiceTypeId = s.ServiceTypeId JOIN CustomerOrderTypes c ON c.OrderTypeId = o.OrderTypeId"
                + " WHERE c.CustomerId = @CustomerId ORDER BY s.ServiceTypeId", "@CustomerId", CustomerInformation.CustomerId);
            return serviceTypes;
        }

        /// <summary>
        /// The order types that the customer may use: all of them for -1, else those of that service type.
        /// </summary>
        public OrderTypeCollection GetAllAllowedOrderTypes(long serviceType)
        {
            OrderTypeCollection orderTypes = new OrderTypeCollection();
            // Passing -1 makes the first half of the OR true for every row, so no service-type
            // filter applies. PlaceOrderBase relies on this.
            new DataAccess().Load(orderTypes, "SELECT o.OrderTypeId, o.Description, o.ServiceTypeId FROM OrderTypes o"
                + " JOIN CustomerOrderTypes c ON c.OrderTypeId = o.OrderTypeId WHERE c.CustomerId = @CustomerId"
                + " AND (@ServiceTypeId = -1 OR o.ServiceTypeId = @ServiceTypeId) ORDER BY o.OrderTypeId",
                "@CustomerId", CustomerInformation.CustomerId, "@ServiceTypeId", serviceType);
            return orderTypes;
        }

        /// <summary>
        /// The great-circle distance in miles between the two zips.
        /// </summary>
        public string GetDistance(AddressEntry origin, AddressEntry destination)
        {
            // Either lookup throws SyradexException for a zip absent from PostalCodes.
            DataRow from = origin.PostalCode();
            DataRow to = destination.PostalCode();
            double latitude1 = Radians(from["Latitude"]), latitude2 = Radians(to["Latitude"]);
            double longitudeDifference = Radians(to["Longitude"]) - Radians(from["Longitude"]);
            // This is the haversine term. For example, two equator points one degree of longitude
            // apart give a ≈ 7.6e-5.
            double a = Math.Pow(Math.Sin((latitude2 - latitude1) / 2), 2) + Math.Cos(latitude1) * Math.Cos(latitude2) * Math.Pow(Math.Sin(longitudeDifference / 2), 2);
            // 3958.8 is the mean Earth radius in miles. In the example above, 2·asin(√a) ≈ 0.01745
            // rad, and times 3958.8 that is ≈ 69.09, rounded to "69.1".
            double miles = 3958.8 * 2 * Math.Asin(Math.Sqrt(a));
            // Invariant culture keeps the decimal point a period whatever the server's locale.
            return Math.Round(miles, 1).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Checks the user, the customer, the order type and (when asked) the time windows, then saves the order
        /// and its parcels; Errors says why an order was refused.
        /// </summary>
        public OrderResponseRows PlaceOrderBase(string userId, string password, bool encryptedPassword, string customerId, long orderType, bool alwaysCheckTimeWindows)
        {
            OrderResponseRows rows = new OrderResponseRows();
            // With encryptedPassword set, the caller has already sent the SHA-1 hash; otherwise
            // the password is hashed here. Either way, UserProfile receives the same form.
            _userProfile = new UserProfile(userId, encryptedPassword ? password : new Utilities().Sha1Hash(password));
            // Null when the profile lists no customer with that id.
            Customer customer = _userProfile.Customers[customerId];
            // The checks run in order and only the first failure is reported. For example, a bad
            // password hides an unknown customer.
            if (string.IsNullOrEmpty(_userProfile.AuthenticationToken))
            {
                rows.Errors = new ErrorMessage("The user id or password is incorrect.");
            }
            else if (customer == null)
            {
                rows.Errors = new ErrorMessage("Customer '" + customerId + "' is not one of user '" + userId + "'.");
            }
            else if (!new Order(customer, _userProfile).GetAllAllowedOrderTypes(-1).Exists(t => t.OrderTypeId == orderType))
            {
                rows.Errors = new ErrorMessage("Order type " + orderType + " is not available to customer '" + customerId + "'.");
            }
            else if (alwaysCheckTimeWindows && (ReadyTimeTo < ReadyTimeFrom || DueTimeTo < DueTimeFrom || ReadyTimeFrom > DueTimeTo))
            {
                rows.Errors = new ErrorMessage("The ready and due time windows are out of order.");
            }
            if (rows.Errors != null)
            {
                return rows;
            }

            // Set only after every check has passed, so a refused call leaves CustomerInformation
            // as it was.
            CustomerInformation = customer;
            // Insert turns each name, minus its @, into an Orders column. The "NULL" text for
            // ServiceType becomes a real null, which is sent as DBNull.
            List<object> values = new List<object> { "@CustomerId", customer.CustomerId, "@UserId", _userProfile.UserName, "@OrderTypeId", orderType,
                "@ServiceType", (ServiceType == "NULL") ? null : ServiceType, "@Pieces", Pieces, "@Weight", Weight, "@Reference1", Reference1,
                "@Reference2", Reference2, "@BillOfLading", BillOfLading, "@MasterBillOfLading", MasterBillOfLading, "@Manifest1", Manifest1,
                "@Manifest2", Manifest2, "@Manifest3", Manifest3, "@ReadyTimeFrom", ReadyTimeFrom, "@ReadyTimeTo", ReadyTimeTo,
                "@DueTimeFrom", DueTimeFrom, "@DueTimeTo", DueTimeTo, "@BillingGroup", BillingGroup, "@RemoteOrderId", RemoteOrderId,
                "@RemoteWebServiceUri", RemoteWebServiceUri, "@RemoteEmailAddress", RemoteEmailAddress, "@Caller", Caller,
                "@SpecialInstructions", SpecialInstructions, "@ParcelType", ParcelType, "@NotifyOnConfirmation", NotifyOnConfirmation,
                "@NotifyOnPickUp", NotifyOnPickUp, "@NotifyOnDelivery", NotifyOnDelivery, "@Barcode2D", Barcode2D };
            // Each entry contributes only its matching comments field, so one AddressEntry can
            // carry origin and destination notes side by side.
            AddAddress(values, "Origin", OriginAddress, OriginAddress.OriginComments);
            AddAddress(values, "Destination", DestinationAddress, DestinationAddress.DestinationComments);

            DataAccess dataAccess = new DataAccess();
            // The returned LAST_INSERT_ID links each parcel to this order. Each Insert opens its
            // own connection with no shared transaction, so if a parcel insert throws, the order
            // and the earlier parcels are already stored.
            long orderId = dataAccess.Insert("Orders", values.ToArray());
            // A null Parcels saves the order with no parcel rows.
            foreach (Parcel parcel in Parcels ?? new ParcelCollection())
            {
                dataAccess.Insert("Parcels", "@OrderId", orderId, "@CustomerMasterParcelId", parcel.CustomerMasterParcelId, "@CustomerParcelId", parcel.CustomerParcelId,
                    "@CustomerReference1", parcel.CustomerReference1, "@CustomerReference2", parcel.CustomerReference2, "@Comment", parcel.Comment,
                    "@Height", parcel.Height, "@Width", parcel.Width, "@Length", parcel.Length, "@Weight", parcel.Weight, "@Reference", parcel.Reference);
            }
            // Success sets only OrderResponse; Errors stays null, which is how the outcomes are
            // told apart.
            rows.OrderResponse = new OrderResponse { OrderId = orderId };
            return rows;
        }

        private static void AddAddress(List<object> values, string prefix, AddressEntry address, string comments)
        {
            values.AddRange(new object[] { "@" + prefix + "Name", address.Name, "@" + prefix + "Address", address.Address, "@" + prefix + "Suite", address.Suite,
                "@" + prefix + "City", address.City, "@" + prefix + "State", address.State, "@" + prefix + "Zip", address.Zip, "@" + prefix + "Plus4", address.Plus4,
                "@" + prefix + "Country", address.Country, "@" + prefix + "PhoneNumber", address.PhoneNumber, "@" + prefix + "Comments", comments });
        }

        private static double Radians(object degrees)
        {
            return Convert.ToDouble(degrees) * Math.PI / 180;
        }
    }
}

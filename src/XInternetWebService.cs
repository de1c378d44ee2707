/*
 * Exposes an ASP.NET web service (ASMX) for account lookups, address books, order-type and
 * service-type queries, order placement, order status updates, internet-user management and an
 * inbound transaction listener. Most methods build a new UserProfile from the caller's user name
 * and token, keep it in the shared _userProfile field, and then either read from it or hand it to
 * an Order. The two order-placement paths differ in input: PlaceOrderSoap copies a typed OrderSoap
 * object and PlaceOrder parses an XML string. Both then shift the times by a server offset, call
 * PlaceOrderBase and write an audit record. Failures are logged through _ErrorLog and then
 * rethrown, wrapped, or turned into an empty, false or error-code result, depending on the method.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;
using System.Data;
using System.Xml.Serialization;
using System.Configuration;
using System.Configuration.Assemblies;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Security.Permissions;
using System.Web.Security;

namespace com.lordevan.Rows
{
    /// <summary>
    /// Summary description for InternetWebService.
    /// </summary>
    [WebService(Namespace = "http://www.lordevan.com/webservices")]
    public class XInternetWebService : System.Web.Services.WebService
    {
        /// <summary>
        /// Logger typed to this service class and created with each service instance. The catch
        /// blocks of most web methods report through it. The two order-placement methods are the
        /// exception: they record failures in the audit table instead.
        /// </summary>
        private ErrorLog<XInternetWebService> _ErrorLog = new ErrorLog<XInternetWebService>();
        /// <summary>
        /// Instance field that is overwritten by every method that authenticates a caller. Its
        /// value therefore reflects only the most recent call on this instance and is not carried
        /// as session state between requests.
        /// </summary>
        private UserProfile _userProfile;

        /// <summary>
        /// The constructor only calls InitializeComponent, which has an empty body, so creating the
        /// service does no further setup.
        /// </summary>
        public XInternetWebService()
        {
            //CODEGEN: This call is required by the ASP.NET Web Services Designer
            InitializeComponent();
        }

        #region Web Methods


        /// <summary>
        /// Delegates to a freshly created UserProfile and returns its token string unchanged. There
        /// is no catch here, so any exception reaches the client as a SOAP fault. LoginInetUser
        /// also calls this method before authenticating.
        /// </summary>
        [WebMethod]
        public string RequestServerToken(string userName)
        {
            var up = new com.lordevan.Rows.UserProfile();
            return up.RequestServerToken( userName );
        }


        /// <summary>
        /// Authenticate a user based on their ID and password
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="authenticationToken"></param>
        /// <returns></returns>
        [WebMethod]
        public AuthenticationResponse Authenticate(string userName, string authenticationToken)
        {
            // Defaults are set before the try block, but a failure inside the block throws rather
            // than returning. The defaults therefore only matter as the starting point that the
            // lines inside the try overwrite.
            AuthenticationResponse response = new AuthenticationResponse();
            response.Authenticated = false;
            response.SyradexId = 0;
            // A missing TrackingUrl app setting becomes an empty string, so clients never receive
            // null for this field. The setting is read a second time only when the first read is
            // not null.
            response.TrackingUrl = System.Configuration.ConfigurationManager.AppSettings["TrackingUrl"] == null ? "" : System.Configuration.ConfigurationManager.AppSettings["TrackingUrl"];

            try
            {
                // The profile is built from the supplied name and token. Whether the user counts
                // as authenticated is judged only by the token the profile ends up holding, as
                // tested on the next line.
                _userProfile = new UserProfile(userName, authenticationToken);

                // Authenticated is true exactly when the profile's AuthenticationToken is neither
                // null nor empty. For example, a token of "" gives false.
                response.Authenticated = !string.IsNullOrEmpty(_userProfile.AuthenticationToken);

                DispatchConfiguration dispatchConfig = new DispatchConfiguration();
                // The id comes from a new DispatchConfiguration and is filled in whether or not
                // the user authenticated.
                response.SyradexId = dispatchConfig.SyradexId;

                response.EmailAddress = _userProfile.EmailAddress;
                // The profile's token is returned as hashedToken. LoginInetUser reads this field
                // and hands it back to its own caller as authToken.
                response.hashedToken = _userProfile.AuthenticationToken;
            }
            catch (Exception ex)
            {
                _ErrorLog.LogError("Unable to authenticate user '" + userName + "'", ex);
                // The original exception is logged and then wrapped in a SyradexException with the
                // same message. Callers therefore see the wrapped type, with the original as its
                // inner exception.
                throw new SyradexException("Unable to authenticate user '" + userName + "'", ex);
            }

            return response;
        }

        /// <summary>
        /// Returns a list of customers authorized for a user based on their ID and password
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="authenticationToken"></param>
        /// <returns></returns>
        [WebMethod]
        public CustomerCollection GetCustomers(string userName, string authenticationToken)
        {
            try
            {
                _userProfile = new UserProfile(userName, authenticationToken);
            }
            catch (Exception ex)
            {
                _ErrorLog.LogError("Unable to get customers for user '" + userName + "'", ex);
                // A failure while building the profile is logged and answered with an empty
                // collection instead of a fault. Clients get an empty list rather than an error in
                // that case.
                return new CustomerCollection();
            }

            // Customers is read outside the try block, so an exception from this property is not
            // logged here and propagates to the caller.
            return _userProfile.Customers;
        }

        /// <summary>
        /// Returns the ID of the currently selected customer for a user based
        /// on their ID and password
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="authenticationToken"></param>
        /// <returns></returns>
        [WebMethod]
        public string GetCurrentCustomer(string userName, string authenticationToken)
        {
            string customerId = "";
            try
            {
                _userProfile = new UserProfile(userName, authenticationToken);
                customerId = _userProfile.SelectedCustomer;
            }
            catch (Exception ex)
            {
                _ErrorLog.LogError("Unable to get current customers for user '" + userName + "'", ex);
                // A bare throw rethrows the original exception with its stack trace after logging.
                // The empty-string default above is therefore never returned on failure.
                throw;
            }

            return customerId;
        }

        /// <summary>
        /// Allows a use to change the currently selected customer
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="authenticationToken"></param>
        /// <param name="newCustomerId"></param>
        /// <returns></returns>
        [WebMethod]
        public bool SetCurrentCustomer(string userName, string authenticationToken, string newCustomerId)
        {
            // Stays false unless the profile has a non-empty UserName and the stored selection
            // reads back equal to the requested id.
            bool userFound = false;

            try
            {
                _userProfile = new UserProfile(userName, authenticationToken);

                if (!string.IsNullOrEmpty(_userProfile.UserName))
                {
                    // The id is written and then read straight back. The method reports success
                    // only if the SelectedCustomer getter returns exactly what was set; for
                    // example, setting "42" and reading "42" gives true.
                    _userProfile.SelectedCustomer = newCustomerId;
                    userFound = (_userProfile.SelectedCustomer == newCustomerId);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so a failure is reported to the caller only
                // as a false return value.
                _ErrorLog.LogError("Unable to set current customer for user '" + userName + "'", ex);
            }

            return userFound;
        }

        /// <summary>
        /// Returns the address book for the user's currently selected customer
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="authenticationToken"></param>
        /// <returns></returns>
        [WebMethod]
        public AddressBookCollection GetAddressBook(string userName, string authenticationToken)
        {
            // The plain address-book call is the cached variant with a cached address point of 0.
            return GetAddressBookCache(userName, authenticationToken, 0);
        }

        /// <summary>
        /// Returns a cached address book for the user's currently selected customer
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="authenticationToken"></param>
        /// <param name="cachedAddressPoint"></param>
        /// <returns></returns>
        [WebMethod]
        public AddressBookCollection GetAddressBookCache(string userName, string authenticationToken, int cachedAddressPoint)
        {
            try
            {
                _userProfile = new UserProfile(userName, authenticationToken);
                // The point is assigned before AddressBook is read, so it is already in place on
                // the profile when the book is fetched.
                _userProfile.CachedAddressPointId = cachedAddressPoint;
                return _userProfile.AddressBook;
            }
            catch (Exception ex)
            {
                _ErrorLog.LogError("Unable to get address book for user '" + userName + "'", ex);
                throw;
            }
        }

        /// <summary>
        /// Returns the address book for the specified customer
        /// </summary>
        [WebMethod]
        public AddressBookCollection GetCustomerAddressBook(string userName, string authenticationToken, string customerId)
        {
            // Same pattern as GetAddressBook: the customer-specific call forwards to its cached
            // variant with point 0.
            return GetCustomerAddressBookCache(userName, authenticationToken, customerId, 0);
        }

        /// <summary>
        /// Returns the address book for the specified customer's cached address point
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="authenticationToken"></param>
        /// <param name="customerId"></param>
        /// <param name="cachedAddressPoint"></param>
        /// <returns></returns>
        [WebMethod]
        public AddressBookCollection GetCustomerAddressBookCache(string userName, string authenticationToken, string customerId, int cachedAddressPoint)
        {
            try
            {
                _userProfile = new UserProfile(userName, authenticationToken);
                // Both lines look the customer up by its string id in the profile's Customers
                // collection. The point is set first, so it is in place before AddressBook is
                // read.
                _userProfile.Customers[customerId].CachedAddressPointId = cachedAddressPoint;
                return _userProfile.Customers[customerId].AddressBook;
            }
            catch (Exception ex)
            {
                _ErrorLog.LogError("Unable to set current customer for user '" + userName + "'", ex);
                throw;
            }
        }

        [WebMethod]
        public ServiceTypeCollection GetAllServiceTypes(string userName, string authenticationToken, long customerId)
        {
            try
            {
                _userProfile = new UserProfile(userName, authenticationToken);
                // The numeric customer id is converted to a string because the Customers indexer
                // is keyed by string. The Order is built from that customer and the profile only
                // to query service types.
                return new Order(_userProfile.Customers[customerId.ToString()], _userProfile).GetAllServiceTypes();
            }
            catch (Exception ex)
            {
                _ErrorLog.LogError("Unable to get service types for user '" + userName + "' for customer '" + customerId.ToString() + "'", ex);
                throw;
            }
        }

        [WebMethod]
        public string GetDistance(AddressEntry originAddress, AddressEntry destinationAddress)
        {
            try
            {
                // No credentials are required: a parameterless Order computes the distance
                // directly from the two supplied addresses.
                return new Order().GetDistance(originAddress, destinationAddress);
            }
            catch (Exception ex)
            {
                _ErrorLog.LogError("Unable to compute the distance", ex);
                throw;
            }
        }

        /// <summary>
        /// Gets a list of order types restricted to only what's available to the selected service type
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="authenticationToken"></param>
        /// <param name="customerId"></param>
        /// <param name="serviceType"></param>
        /// <returns></returns>
        [WebMethod]
        public OrderTypeCollection GetAvailableOrderTypesByServiceType(string userName, string authenticationToken, long customerId, long serviceType, AddressEntry originAddress, AddressEntry destinationAddress, long weight, long pieces, DateTime readyTime )
        {
            try
            {
                _userProfile = new UserProfile(userName, authenticationToken);
                // readyTime is passed for four consecutive constructor arguments, 0 for the next,
                // then pieces, weight and null. Note that pieces and weight are passed in the
                // opposite order to this method's own parameter list. The resulting Order is then
                // asked for the order types allowed for serviceType.
                return new Order(_userProfile.Customers[customerId.ToString()], _userProfile, originAddress, destinationAddress, readyTime, readyTime, readyTime, readyTime, 0, pieces, weight, null).GetAllAllowedOrderTypes(serviceType);
            }
            catch (Exception ex)
            {
                _ErrorLog.LogError("Unable to get available order types for user '" + userName + "' for customer '" + customerId.ToString() + "'", ex);
                throw;
            }
        }

        /// <summary>
        /// Returns a list of order types the user is authorized to use
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="authenticationToken"></param>
        /// <param name="customerId"></param>
        /// <returns></returns>
        [WebMethod]
        public OrderTypeCollection GetAvailableOrderTypes(string userName, string authenticationToken, long customerId)
        {
            try
            {
                _userProfile = new UserProfile(userName, authenticationToken);
                // Passes -1 where GetAvailableOrderTypesByServiceType passes the caller's service
                // type. It also uses the two-argument Order constructor, so no addresses, times,
                // pieces or weight are supplied.
                return new Order(_userProfile.Customers[customerId.ToString()], _userProfile).GetAllAllowedOrderTypes( -1 );
            }
            catch (Exception ex)
            {
                _ErrorLog.LogError("Unable to get available order types for user '" + userName + "' for customer '" + customerId.ToString() + "'", ex);
                throw;
            }
        }

        /// <summary>
        /// Returns a collection of available custom shipping labels based on user ID
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        [WebMethod]
        public List<CustomShippingLabel> GetCustomShippingLabels(string userName)
        {
            try
            {
                DataAccess dataAccess = new DataAccess();
                // The stored-procedure arguments are built as one text string. Single quotes in
                // the user name are doubled so the value stays inside its quoted literal, and null
                // becomes empty; for example, O'Brien is sent as 'O''Brien'.
                DataTable labels = dataAccess.FetchGenericDataTableSP("spGetCustomProcedures",
                    "@Type=5, @UserID='" + (userName ?? "").Replace("'", "''") + "'", 1, null);
                List<CustomShippingLabel> customLabels = new List<CustomShippingLabel>();

                foreach (DataRow r in labels.Rows)
                {
                    // ProcedureID goes through ToString and Convert.ToInt32. An empty or
                    // non-numeric value throws FormatException, which is handled by the catch
                    // below.
                    customLabels.Add(new CustomShippingLabel(Convert.ToInt32(r["ProcedureID"].ToString()), r["Description"].ToString()));
                }

                return customLabels;
            }
            catch (Exception ex)
            {
                // The exception is appended to the message text rather than passed as a separate
                // argument, then rethrown unchanged.
                _ErrorLog.LogError("Unable to get custom shipping labels for user '" + userName + "' " + ex);
                throw;
            }
        }



        /// <summary>
        /// SOAP formatted document; looks better in .NET Client framework that auto-generates a proxy; actually you can put the attribute for Document On the client too
        /// DOC Can also be used in Client scenarios, you just cannot connect with other vendors like SAP/PEOPLE SOFT/ORACLE because they donot do arrays of objects on the client
        /// </summary>
        [WebMethod]
        [SoapDocumentMethodAttribute()]
        public OrderResponseRows PlaceOrderSoap(OrderSoap order)
        {
            OrderResponseRows rows;
            // The response object exists before any work starts. This lets the catch block attach
            // Errors even when the failure happens before PlaceOrderBase returns anything.
            rows = new OrderResponseRows();


            DataAccess dataAccess = new DataAccess();
            // The serializer and StringWriter are used only to turn the incoming order back into
            // XML text for the audit record.
            XmlSerializer serializer = new XmlSerializer(typeof(OrderSoap));
            StringWriter orderByStringWriter = new System.IO.StringWriter();

            string errorAuditData = "";
            // Exactly one of these two counters ends at 1 for each call. A successful
            // PlaceOrderBase increments reprocessRecords; either a returned error or a thrown
            // exception increments errorReprocessRecords.
            int reprocessRecords = 0;
            int errorReprocessRecords = 0;
            // Created outside the try block so the audit step after it can still read
            // CustomerInformation when building the order fails.
            var _order = new Order(); // The Rows version of the Order

            try
            {
                serializer.Serialize(orderByStringWriter, order);
                // The writer is closed before its text is read; a StringWriter still returns its
                // accumulated text after Close.
                orderByStringWriter.Close();

                // The audit text starts with the serialized request between two separator lines;
                // error details are appended to it later.
                errorAuditData = "XML Request" + Environment.NewLine + "===========================================================================" + Environment.NewLine + (orderByStringWriter.ToString() ?? "NULL") + Environment.NewLine + "===========================================================================" + Environment.NewLine;


                #region "Build the XML Data from the Web Service Call"

                _order.OriginAddress = new AddressEntry();
                _order.OriginAddress.Name = order.originName;
                _order.OriginAddress.Address = order.originAddress;
                _order.OriginAddress.Suite = order.originSuite;
                _order.OriginAddress.City = order.originCity;
                _order.OriginAddress.State = order.originStateProvince;
                _order.OriginAddress.Zip = order.originZip;
                // A null or "0" ZIP extension is stored as an empty string and any other value is
                // kept. For example, "0" becomes "" and "1234" stays "1234".
                _order.OriginAddress.Plus4 = ((order.originZipExt == null) || (order.originZipExt == "0") ? string.Empty : order.originZipExt);
                _order.OriginAddress.Country = order.originCountry;
                _order.OriginAddress.PhoneNumber = order.originPhone;
                _order.OriginAddress.OriginComments = order.originComments;

                _order.DestinationAddress = new AddressEntry();
                _order.DestinationAddress.Name = order.destinationName;
                _order.DestinationAddress.Address = order.destinationAddress;
                _order.DestinationAddress.Suite = order.destinationSuite;
                _order.DestinationAddress.City = order.destinationCity;
                _order.DestinationAddress.State = order.destinationStateProvince;
                _order.DestinationAddress.Zip = order.destinationZip;
                _order.DestinationAddress.Plus4 = ((order.destinationZipExt == null) || (order.destinationZipExt == "0") ? string.Empty : order.destinationZipExt);
                _order.DestinationAddress.Country = order.destinationCountry;
                _order.DestinationAddress.PhoneNumber = order.destinationPhone;
                _order.DestinationAddress.DestinationComments = order.destinationComments;

                // Zero pieces is treated as one piece; for example, 0 becomes 1 and 3 stays 3. The
                // XML path keeps an explicit 0 as 0.
                _order.Pieces = (order.pieces == 0 ? 1 : order.pieces);
                _order.Weight = order.weight;
                _order.Reference1 = order.reference1;
                _order.Reference2 = order.reference2;
                _order.BillOfLading = order.billOfLading;
                _order.MasterBillOfLading = order.masterBillOfLading;
                _order.Manifest1 = order.manifest1;
                _order.Manifest2 = order.manifest2;
                _order.Manifest3 = order.manifest3;
                // The offset is in minutes and is added to all four time-window bounds. For
                // example, with an offset of -60, a ready time of 10:00 becomes 09:00. Adding 0
                // leaves the times unchanged.
                int cityOffset = dataAccess.GetCorrectOffset();
                _order.ReadyTimeFrom = order.readyTimeFrom.AddMinutes(cityOffset);
                _order.ReadyTimeTo = order.readyTimeTo.AddMinutes(cityOffset);
                _order.DueTimeFrom = order.dueTimeFrom.AddMinutes(cityOffset);
                _order.DueTimeTo = order.dueTimeTo.AddMinutes(cityOffset);
                _order.BillingGroup = order.billingGroup;
                // A missing service type is stored as the literal text "NULL", not as a null
                // reference, matching the default used by the XML path.
                _order.ServiceType = (string.IsNullOrEmpty(order.requestServiceType) ? "NULL" : order.requestServiceType);
                long requestOrderTypeId;
                // Null or empty becomes "0", which parses to 0. Numeric text such as "12" parses
                // to 12. Any other text, such as "Rush", is resolved through
                // LookupOrderTypeTranslation.
                if (!Int64.TryParse(string.IsNullOrEmpty(order.requestOrderType) ? "0" : order.requestOrderType, out requestOrderTypeId))
                {
                    requestOrderTypeId = dataAccess.LookupOrderTypeTranslation(order.requestOrderType);
                }

                _order.RemoteOrderId = order.remoteOrderId;
                _order.RemoteWebServiceUri = order.webServiceUri;
                _order.RemoteEmailAddress = order.emailAddress;
                _order.Caller = order.caller;
                _order.SpecialInstructions = order.orderComments;
                _order.ParcelType = order.parcelType;
                _order.NotifyOnConfirmation = order.notifyOnConfirmation;
                _order.NotifyOnPickUp = order.notifyOnPickUp;
                _order.NotifyOnDelivery = order.notifyOnDelivery;

                // Parcels is always a non-null collection. It stays empty when the request carries
                // no parcel array.
                _order.Parcels = new ParcelCollection();
                if (order.parcels != null)
                {
                    for (int i = 0; i < order.parcels.Length; i++)
                    {
                        Parcel rParcel = new Parcel();
                        rParcel.CustomerMasterParcelId = order.parcels[i].customerMasterParcelId;
                        rParcel.CustomerParcelId = order.parcels[i].customerParcelId;
                        rParcel.CustomerReference1 = order.parcels[i].customerReference1;
                        rParcel.CustomerReference2 = order.parcels[i].customerReference2;
                        rParcel.Comment = order.parcels[i].comment;
                        rParcel.Height = order.parcels[i].height;
                        rParcel.Width = order.parcels[i].width;
                        rParcel.Length = order.parcels[i].length;
                        rParcel.Weight = order.parcels[i].weight;
                        rParcel.Reference = order.parcels[i].reference;
                        _order.Parcels.Add(rParcel);
                    }
                }

                #endregion

                // Credentials, the customer id (converted to text) and the resolved order type id
                // are handed to PlaceOrderBase. Its returned rows replace the pre-built response.
                rows = _order.PlaceOrderBase(order.userId, order.password, order.encryptedPassword, order.customerId.ToString(), requestOrderTypeId, order.alwayschecktimewindows);

                // A non-null Errors object on the returned rows counts as a failure even though no
                // exception was thrown.
                if (rows.Errors != null)
                    errorReprocessRecords++;
                else
                    reprocessRecords++;
            }
            catch (Exception exc)
            {
                errorReprocessRecords++;
                // A thrown exception becomes an ErrorMessage holding the exception message, with
                // the stack trace kept as its inner error.
                rows.Errors = new ErrorMessage(exc.Message);
                rows.Errors.InnerError = new ErrorMessage(exc.StackTrace);
            }


            if (rows.Errors != null)
            {
                errorAuditData = errorAuditData + rows.Errors?.ToString() + Environment.NewLine + "------------------------------------------------------------" + Environment.NewLine + "Failure processing request." + Environment.NewLine;
                // Any error, whether returned or thrown, appends its text to the audit data and
                // clears OrderResponse. This keeps an order response from being returned together
                // with an error.
                rows.OrderResponse = null;
            }

            try
            {
                // An empty customer id is recorded as 0, and the caller's host address is taken
                // from the current HTTP request.
                dataAccess.SaveErrorAudit(errorAuditData, Convert.ToInt64(_order.CustomerInformation.CustomerId == "" ? "0" : _order.CustomerInformation.CustomerId), DateTime.Now, reprocessRecords, errorReprocessRecords, "ROWS", HttpContext.Current.Request.UserHostAddress);
                if (rows.Errors != null && (rows.Errors.InnerError != null))
                {
                    // The inner error holding the stack trace is cleared only after the audit has
                    // been saved, so it is left out of the returned response.
                    rows.Errors.InnerError = null;
                }
            }
            catch
            {
                // keep this blocking weird errors with saving in the logging table or a table not existing (different versions)
            }
            finally
            {
                // Clearing these locals in finally does not affect the rows object returned below.
                dataAccess = null;
                _order = null;
                orderByStringWriter = null;
                serializer = null;
            }

            return rows;
        }

        /// <summary>
        /// Place an order in the Rows system using a XML string for input
        /// </summary>
        /// <param name="xmlData"></param>
        /// <returns></returns>
        [WebMethod]
        [SoapDocumentMethodAttribute()]
        public OrderResponseRows PlaceOrder(string xmlData)
        {
            // As in PlaceOrderSoap, the response exists before parsing begins so the catch block
            // can attach errors to it.
            OrderResponseRows rows;
            rows = new OrderResponseRows();

            Utilities utilities = new Utilities();
            DataAccess dataAccess = new DataAccess();

            string errorAuditData = "";
            int reprocessRecords = 0;
            int errorReprocessRecords = 0;
            
            var _order = new Order(); // The Rows version of the Order

            // Authentication values start with defaults. Each one is overwritten from the XML
            // before PlaceOrderBase is called.
            string authId = "";
            string authPassword = "";
            bool isEncrypted = true;
            string custId = "";
            long requestOrderTypeId = 0;
            bool alwaysCheckTimeWindows = false;
            
            try
            {
                errorAuditData = "XML Request" + Environment.NewLine + "===========================================================================" + Environment.NewLine + (xmlData ?? "NULL") + Environment.NewLine + "===========================================================================" + Environment.NewLine;

                // This allows you to reuse the webmethod PlaceOrder(xml) to also do cURL postings

                string orderXPath = "/soap:Envelope/soap:Body/syradex:PlaceOrder";

                // A body beginning with "XML=" in any letter case is treated as a form posting.
                // The text after the prefix is URL-decoded, so "XML=%3Csoap..." becomes raw XML. A
                // null xmlData throws here and is turned into an error response by the catch.
                if (xmlData.StartsWith("XML=", StringComparison.InvariantCultureIgnoreCase))
                {
                    xmlData = Server.UrlDecode(xmlData.Substring(4));
                }

                #region "Fetch the Data from the XML"
                XmlDocument doc;

                doc = new XmlDocument();
                // With no resolver, the parser does not fetch external DTDs or entities referenced
                // by the incoming XML.
                doc.XmlResolver = null;
                doc.LoadXml(xmlData);

                XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(doc.NameTable);
                // The prefixes here only serve the XPath expressions. The incoming document must
                // use the same namespace URIs, but its own prefixes may differ.
                xmlnsManager.AddNamespace("syradex", "http://www.lordevan.com/ns/");
                xmlnsManager.AddNamespace("soap", "http://schemas.xmlsoap.org/soap/envelope/");

                // The last argument is true for the credential, customer, street, city, state,
                // ZIP, time and remoteOrderId fields and false for the rest. The fourth argument
                // is the element name and the fifth is the default value.
                authId = utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "userId", "", true);
                authPassword = utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "password", "", true);
                // The encrypted-password flag defaults to the text "false". Convert.ToBoolean
                // accepts only true or false text in any case, so other text throws into the catch
                // below.
                isEncrypted = Convert.ToBoolean(utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "encryptedPassword", "false", true));
                custId = utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "customerId", "0", true);
                alwaysCheckTimeWindows = Convert.ToBoolean(utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "alwayschecktimewindows", "false", false));
          

                _order.OriginAddress = new AddressEntry();
                _order.OriginAddress.Name = utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "originName", "", false);
                _order.OriginAddress.Address = utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "originAddress", "", true);
                // The default for a missing suite is the suite value that a new AddressEntry
                // already holds, not an empty string.
                _order.OriginAddress.Suite = utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "originSuite", _order.OriginAddress.Suite, false);
                _order.OriginAddress.City = utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "originCity", "", true);
                _order.OriginAddress.State = utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "originStateProvince", "", true);
                _order.OriginAddress.Zip = utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "originZip", "", true);
                try
                {
                    string originPlus4 = "";
                    originPlus4 = utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "originZipExt", "", false);
                    // As in the SOAP path, null or "0" becomes empty. The surrounding empty catch
                    // leaves Plus4 at its default if reading it fails.
                    originPlus4 = (originPlus4 == null || originPlus4 == "0") ? "" : originPlus4;

                    _order.OriginAddress.Plus4 = originPlus4;
                }
                catch
                {
                }
                _order.OriginAddress.Country = utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "originCountry", "", false);
                _order.OriginAddress.PhoneNumber = utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "originPhone", "", false);
                _order.OriginAddress.OriginComments = utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "originComments", "", false);
                // Validate runs after every origin field has been set and before the destination
                // address is built.
                _order.OriginAddress.Validate();

                _order.DestinationAddress = new AddressEntry();
                _order.DestinationAddress.Name = utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "destinationName", "", false);
                _order.DestinationAddress.Address = utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "destinationAddress", "", true);
                _order.DestinationAddress.Suite = utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "destinationSuite", _order.DestinationAddress.Suite, false);
                _order.DestinationAddress.City = utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "destinationCity", "", true);
                _order.DestinationAddress.State = utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "destinationStateProvince", "", true);
                _order.DestinationAddress.Zip = utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "destinationZip", "", true);
                try
                {
                    string destinationPlus4 = "";
                    destinationPlus4 = utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "destinationZipExt", "", false);
                    destinationPlus4 = (destinationPlus4 == null || destinationPlus4 == "0") ? "" : destinationPlus4;

                    _order.DestinationAddress.Plus4 = destinationPlus4;
                }
                catch
                {
                }
                _order.DestinationAddress.Country = utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "destinationCountry", "", false);
                _order.DestinationAddress.PhoneNumber = utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "destinationPhone", "", false);
                _order.DestinationAddress.DestinationComments = utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "destinationComments", "", false);
                _order.DestinationAddress.Validate();

                // A missing pieces element defaults to "1", but an explicit 0 is kept, unlike the
                // SOAP path. Non-numeric text throws into the outer catch.
                _order.Pieces = Convert.ToInt64(utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "pieces", "1", false));
                _order.Weight = Convert.ToInt64(utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "weight", "0", false));
                _order.Reference1 = utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "reference1", "", false);
                _order.Reference2 = utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "reference2", "", false);
                _order.BillOfLading = utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "billOfLading", "", false);
                _order.MasterBillOfLading = utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "masterBillOfLading", "", false);
                _order.Manifest1 = utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "manifest1", "", false);
                _order.Manifest2 = utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "manifest2", "", false);
                _order.Manifest3 = utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "manifest3", "", false);
                // The default is DateTime.MinValue rendered with the current culture, and
                // Convert.ToDateTime parses it back with that same culture.
                _order.ReadyTimeFrom = Convert.ToDateTime(utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "readyTimeFrom", DateTime.MinValue.ToString(), true));
                _order.ReadyTimeTo = Convert.ToDateTime(utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "readyTimeTo", DateTime.MinValue.ToString(), true));
                _order.DueTimeFrom = Convert.ToDateTime(utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "dueTimeFrom", DateTime.MinValue.ToString(), true));
                _order.DueTimeTo = Convert.ToDateTime(utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "dueTimeTo", DateTime.MinValue.ToString(), true));

                int cityOffset;
                cityOffset = dataAccess.GetCorrectOffset();
                // The offset is applied only when it is non-zero. A negative offset added to a
                // time left at DateTime.MinValue throws ArgumentOutOfRangeException, which lands
                // in the outer catch.
                if (cityOffset != 0)
                {
                    _order.ReadyTimeFrom = _order.ReadyTimeFrom.AddMinutes(cityOffset);
                    _order.ReadyTimeTo = _order.ReadyTimeTo.AddMinutes(cityOffset);
                    _order.DueTimeFrom = _order.DueTimeFrom.AddMinutes(cityOffset);
                    _order.DueTimeTo = _order.DueTimeTo.AddMinutes(cityOffset);
                }

                _order.BillingGroup = utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "billingGroup", "", false);
                _order.ServiceType = utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "requestServiceType", "NULL", false);
                string requestOrderType = utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "requestOrderType", "0", false);
                // Numeric text is used directly, and any other text is translated by name. With
                // the "0" default, a missing element gives order type 0.
                if (!Int64.TryParse(requestOrderType, out requestOrderTypeId))
                {
                    requestOrderTypeId = dataAccess.LookupOrderTypeTranslation(requestOrderType);
                }
                // The remote order id is read as a floating-point number; parcelType below is read
                // as an int.
                _order.RemoteOrderId = Convert.ToDouble(utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "remoteOrderId", "0", true));
                _order.RemoteWebServiceUri = utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "webServiceUri", "", false);
                _order.RemoteEmailAddress = utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "emailAddress", "", false);
                _order.Caller = utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "caller", "", false);
                _order.SpecialInstructions = utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "orderComments", "", false);
                _order.ParcelType = Convert.ToInt32(utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "parcelType", "0", false));
                _order.NotifyOnConfirmation = Convert.ToBoolean(utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "notifyOnConfirmation", "false", false));
                _order.NotifyOnPickUp = Convert.ToBoolean(utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "notifyOnPickUp", "false", false));
                _order.NotifyOnDelivery = Convert.ToBoolean(utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "notifyOnDelivery", "false", false));

                _order.Parcels = new ParcelCollection();
                XmlNodeList parcelNodes = null;
                try
                {
                    // The parcels and parcel steps carry no prefix, so in XPath they match only
                    // elements in no namespace. A missing parcel list returns an empty node list,
                    // and the catch only covers errors raised by SelectNodes itself.
                    parcelNodes = doc.SelectNodes(orderXPath + "/parcels/parcel", xmlnsManager);
                }
                catch
                {
                    // wait until they really try to use it since its NEW!!!
                }
                if (parcelNodes != null)
                {
                    for (int i = 0; i < parcelNodes.Count; i++)
                    {
                        Parcel rParcel = new Parcel();
                        // Each parcel's fields are read from its own node. The numeric ones go
                        // through Convert.ToInt32, so non-numeric text aborts the whole order
                        // through the outer catch.
                        rParcel.CustomerMasterParcelId = utilities.ParseXmlNode(parcelNodes[i], xmlnsManager, "customerMasterParcelId", "");
                        rParcel.CustomerParcelId = utilities.ParseXmlNode(parcelNodes[i], xmlnsManager, "customerParcelId", "");
                        rParcel.CustomerReference1 = utilities.ParseXmlNode(parcelNodes[i], xmlnsManager, "customerReference1", "");
                        rParcel.CustomerReference2 = utilities.ParseXmlNode(parcelNodes[i], xmlnsManager, "customerReference2", "");
                        rParcel.Comment = utilities.ParseXmlNode(parcelNodes[i], xmlnsManager, "comment", "");
                        rParcel.Height = Convert.ToInt32(utilities.ParseXmlNode(parcelNodes[i], xmlnsManager, "height", "0"));
                        rParcel.Width = Convert.ToInt32(utilities.ParseXmlNode(parcelNodes[i], xmlnsManager, "width", "0"));
                        rParcel.Length = Convert.ToInt32(utilities.ParseXmlNode(parcelNodes[i], xmlnsManager, "length", "0"));
                        rParcel.Weight = Convert.ToInt32(utilities.ParseXmlNode(parcelNodes[i], xmlnsManager, "weight", "0"));
                        rParcel.Reference = utilities.ParseXmlNode(parcelNodes[i], xmlnsManager, "reference", "");
                        _order.Parcels.Add(rParcel);
                    }
                }

                // Only this XML path sets Barcode2D; PlaceOrderSoap leaves it untouched.
                _order.Barcode2D = utilities.ParseXmlDocument(doc, orderXPath, xmlnsManager, "barcode2D", "", false);

                #endregion

               
                #region "Send the Order to the Dispatch class to actually place the order "


                // The values parsed at the top of the try block are passed to PlaceOrderBase, and
                // its rows replace the pre-built response.
                rows = _order.PlaceOrderBase(authId, authPassword, isEncrypted, custId, requestOrderTypeId, alwaysCheckTimeWindows);
                if (rows.Errors != null)
                    errorReprocessRecords++;
                else
                    reprocessRecords++;
                #endregion
            }
            catch (Exception exc)
            {
                errorReprocessRecords++;
                rows.Errors = new ErrorMessage(exc.Message);
                rows.Errors.InnerError = new ErrorMessage(exc.StackTrace);
            }

            // Same error handling as PlaceOrderSoap: the error text is appended to the audit data
            // and no order response is returned alongside an error.
            if (rows.Errors != null)
            {
                errorAuditData = errorAuditData + rows.Errors?.ToString() + Environment.NewLine + "------------------------------------------------------------" + Environment.NewLine + "Failure processing request." + Environment.NewLine;
                rows.OrderResponse = null;
            }

            try
            {
                // The audit record is written even when parsing failed early. In that case the
                // customer id falls back to 0 when CustomerInformation holds an empty id.
                dataAccess.SaveErrorAudit(errorAuditData, Convert.ToInt64(_order.CustomerInformation.CustomerId == "" ? "0" : _order.CustomerInformation.CustomerId), DateTime.Now, reprocessRecords, errorReprocessRecords, "ROWS", HttpContext.Current.Request.UserHostAddress);

                if (rows.Errors != null && (rows.Errors.InnerError != null))
                {
                    rows.Errors.InnerError = null;
                }
            }
            catch
            {
                // keep this blocking weird errors with saving in the logging table or a table not existing (different versions)
            }
            // Unlike PlaceOrderSoap, there is no finally block, so the locals simply go out of
            // scope.
            return rows;
        }

        /// <summary>
        /// Updates the status of an order on through the Rows system
        /// This allows a bidirectional scenario where a order can placed from a partner company
        /// and when delivered or otherwise confirmed be sent back to the original sender of the order
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        [WebMethod]
        [SoapDocumentMethodAttribute()]
        public bool UpdateOrderStatus(UpdateOrderStatusRequest order)
        {
            OrderStatus orderStatus;
            double remoteOrderId;
            Utilities utilities = new Utilities();

            DataAccess dataAccess = new DataAccess();

            try
            {

                // need to pull the remote order id from data
                // validate the key which is a hash of this plus the orderId
                orderStatus = new OrderStatus(order.OrderId);
                // The remote order id stored for this order is the other half of the validation
                // key check below.
                remoteOrderId = dataAccess.GetRemoteOrderId(order.OrderId);

                // The key must equal Sha1Hash of both ids formatted with "f2" and joined, remote
                // id first. For example, remote 123 and order 456 hash "123.00456.00". Formatting
                // uses the current culture, so the decimal separator follows the server's culture.
                if (order.ValidationKey != utilities.Sha1Hash(remoteOrderId.ToString("f2") + order.OrderId.ToString("f2")))
                {
                    throw new SyradexException("ValidationKey is incorrect.");
                }
            }
            catch (Exception exc)
            {
                // Failures while loading or validating are logged and rethrown, so no status field
                // is changed in that case.
                _ErrorLog.LogError("Unable to get order status for OrderID: " + order.OrderId.ToString(), exc);
                throw;
            }

            try
            {

                int cityGridOffset;
                cityGridOffset = dataAccess.GetCorrectOffset();
                // Each timestamp is shifted by the offset only if it is later than
                // DateTime.MinValue. Unset times therefore stay at MinValue instead of being moved
                // by the offset.
                orderStatus.AtDestination = ((order.AtDestination > DateTime.MinValue) ? order.AtDestination.AddMinutes(cityGridOffset) : order.AtDestination);
                orderStatus.AtOrigin = ((order.AtOrigin > DateTime.MinValue) ? order.AtOrigin.AddMinutes(cityGridOffset) : order.AtOrigin);
                orderStatus.Confirmed = ((order.Confirmed > DateTime.MinValue) ? order.Confirmed.AddMinutes(cityGridOffset) : order.Confirmed);
                orderStatus.Delivered = ((order.Delivered > DateTime.MinValue) ? order.Delivered.AddMinutes(cityGridOffset) : order.Delivered);
                orderStatus.PickedUp = ((order.PickedUp > DateTime.MinValue) ? order.PickedUp.AddMinutes(cityGridOffset) : order.PickedUp);
                // The proof-of-delivery text and the two scan fields are copied unchanged, without
                // any offset.
                orderStatus.ProofOfDeliveryComments = order.ProofOfDeliveryComments;
                orderStatus.ProofOfDeliveryName = order.ProofOfDeliveryName;
                orderStatus.Received = ((order.Received > DateTime.MinValue) ? order.Received.AddMinutes(cityGridOffset) : order.Received);
                orderStatus.ReceivedAtDock = ((order.ReceivedAtDock > DateTime.MinValue) ? order.ReceivedAtDock.AddMinutes(cityGridOffset) : order.ReceivedAtDock);
                orderStatus.Rejected = ((order.Rejected > DateTime.MinValue) ? order.Rejected.AddMinutes(cityGridOffset) : order.Rejected);
                orderStatus.ScannedAtDestination = order.ScannedAtDestination;
                orderStatus.ScannedAtOrigin = order.ScannedAtOrigin;
                orderStatus.VerifiedForBilling = ((order.VerifiedForBilling > DateTime.MinValue) ? order.VerifiedForBilling.AddMinutes(cityGridOffset) : order.VerifiedForBilling);

                 // The method either returns true or throws. A false result from Commit is turned
                 // into an exception, which the catch logs and rethrows.
                 if (orderStatus.Commit())
                {

                    return true;
                }
                else
                {
                    throw new SyradexException("Unable to update order status.");
                }
            }
            catch (Exception exc)
            {
                _ErrorLog.LogError("Unable to update order status: " + exc.Message, exc);
                throw;
            }
        }

        /// <summary>
        /// Validates an address entry
        /// </summary>
        /// <param name="address"></param>
        /// <param name="city"></param>
        /// <param name="country"></param>
        /// <param name="state"></param>
        /// <param name="suite"></param>
        /// <param name="zip"></param>
        /// <returns></returns>
        [WebMethod]
        public AddressEntry ValidateAddress(string address, string city, string country, string state, string suite, string zip)
        {
            // Only the six supplied address parts are set before Validate. Any changes Validate
            // makes to the entry are what the caller receives back.
            AddressEntry addressEntry = new AddressEntry();

            addressEntry.Address = address;
            addressEntry.Suite = suite;
            addressEntry.City = city;
            addressEntry.Country = country;
            addressEntry.State = state;
            addressEntry.Zip = zip;
            addressEntry.Validate();

            return addressEntry;
        }

        [WebMethod]
        public com.lordevan.Rows.AddressEntry SaveAddress(string userId, string authenticationToken, string addressId, string address, string barcode, string city, string country, string destinationComments, string name, string originComments, string phoneNumber, string plus4, string state, string suite, string zip)
        {
            // The plain save always requests validation by passing true to SaveAddressV.
            return SaveAddressV(userId, authenticationToken, addressId, address, barcode, city, country, destinationComments, name, originComments, phoneNumber, plus4, state, suite, zip, true);
        }

        [WebMethod]
        public com.lordevan.Rows.AddressEntry SaveAddressV(string userId, string authenticationToken, string addressId, string address, string barcode, string city, string country, string destinationComments, string name, string originComments, string phoneNumber, string plus4, string state, string suite, string zip, bool validate)
        {
            // Need this to get the userProfileID here...to associate the Address with the UserProfileID/Username
            UserProfile userProfile = new UserProfile(userId, authenticationToken);

            AddressEntry aEntry = new AddressEntry();

            aEntry.AddressId = addressId;
            aEntry.Address = address;
            aEntry.Barcode = barcode;
            aEntry.City = city;
            aEntry.Country = country;
            aEntry.DestinationComments = destinationComments;
            aEntry.Name = name;
            aEntry.OriginComments = originComments;
            aEntry.PhoneNumber = phoneNumber;
            aEntry.Plus4 = plus4;
            aEntry.State = state;
            // The suite is assigned only when it is non-empty, so an empty or null suite leaves
            // the AddressEntry default in place.
            if (suite != null && suite != String.Empty)
            {
                aEntry.Suite = suite;
            }
            aEntry.Zip = zip;

            // The profile built above is passed along with the validation flag. Whatever entry
            // SaveAddress returns is sent back to the caller.
            return aEntry.SaveAddress(userProfile, validate);
        }


        /// <summary>
        /// Create an InetUser
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="name"></param>
        /// <param name="email"></param>
        /// <param name="phone"></param>
        /// <param name="custId"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        [WebMethod]
        public InetUserResponse CreateInetUser(string userId, string name, string email, string phone, int custId, string password)
        {
            InetUserResponse response;
            response = new InetUserResponse();

            response.userName = userId;
            response.requestTime = DateTime.Now;
            // GENERIC_ERROR is the result unless a check below fails or AddInetUser returns true.
            // A false return from AddInetUser therefore leaves this code in place.
            response.errorCode = InetUserErrorCodes.GENERIC_ERROR;

            DataAccess dataAccess = new DataAccess();

            // The checks run in order and the first failure returns at once. For example, an empty
            // userId together with custId 0 reports USER_ID_NULL.
            if (string.IsNullOrEmpty(userId))
            {
                response.errorCode = InetUserErrorCodes.USER_ID_NULL;
                return response;
            }
            // Customer ids below 1, including 0 and negative values, are reported as
            // CUSTOMER_ID_NULL.
            if (custId < 1)
            {
                response.errorCode = InetUserErrorCodes.CUSTOMER_ID_NULL;
                return response;
            }
            if (string.IsNullOrEmpty(password))
            {
                response.errorCode = InetUserErrorCodes.PASSWORD_EMPTY;
                return response;
            }

            try
            {
                if (dataAccess.AddInetUser(userId, name, email, phone, custId, password))
                {
                    response.errorCode = InetUserErrorCodes.NO_ERROR;
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.LogError("Unable to save internet user", ex);
                // Database failures are classified by the start of the upper-cased exception
                // message. A primary-key violation maps to USER_ALREADY_EXISTS and a foreign-key
                // conflict maps to BAD_CUSTOMER_ID; anything else is rethrown.
                if (ex.Message.ToUpper().StartsWith("VIOLATION OF PRIMARY"))
                {
                    response.errorCode = InetUserErrorCodes.USER_ALREADY_EXISTS;
                }
                else if (ex.Message.ToUpper().StartsWith("THE INSERT STATEMENT CONFLICTED WITH THE FOREIGN KEY CONSTRAINT"))
                {
                    response.errorCode = InetUserErrorCodes.BAD_CUSTOMER_ID;
                }
                else
                {
                    throw;
                }
            }

            return response;
        }

        [WebMethod]
        public PasswordResponse ChangePassword(string userId, string authenticationToken, string currentPassword, string newPassword)
        {
            PasswordResponse response;
            response = new PasswordResponse();

            response.requestTime = DateTime.Now;
            // GENERIC_ERROR remains when ChangePassword returns a null or empty token without
            // throwing.
            response.errorCode = PasswordErrorCodes.GENERIC_ERROR;

            DataAccess dataAccess = new DataAccess();

            try
            {
                _userProfile = new UserProfile(userId, authenticationToken);

                // The new token comes from the data layer, and the response reports success only
                // when that token is non-empty.
                response.authToken = dataAccess.ChangePassword(_userProfile, currentPassword, newPassword);
                if (!string.IsNullOrEmpty(response.authToken))
                {
                    response.errorCode = PasswordErrorCodes.NO_ERROR;
                }
            }
            catch (AuthenticationFailedException ex)
            {
                response.errorCode = PasswordErrorCodes.INVALID_USER;
                _ErrorLog.LogError("Unable to authenticate user", ex);
            }
            catch (InvalidPermissionException ex)
            {
                _ErrorLog.LogError("Current password incorrect", ex);
                response.errorCode = PasswordErrorCodes.INVALID_PASSWORD;
            }
            catch (Exception ex)
            {
                _ErrorLog.LogError("Unable to change user's password", ex);
                throw;
            }

            return response;
        }

        /// <summary>
        /// Internet user login
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="hashedPassword"></param>
        /// <returns></returns>
        [WebMethod]
        public LoginUserResponse LoginInetUser(string userName, string hashedPassword)
        {
            LoginUserResponse response;
            response = new LoginUserResponse();

            response.userName = userName;
            response.authToken = "";
            response.requestTime = DateTime.Now;
            response.errorCode = LoginUserErrorCodes.GENERIC_ERROR;

            try
            {
                // The returned token string is discarded; the request is made before Authenticate
                // within the same call.
                this.RequestServerToken( userName );
                // The hashed password is passed as Authenticate's token argument. On success, the
                // token Authenticate returns becomes authToken.
                var authResponse = Authenticate(userName, hashedPassword);
                if (authResponse.Authenticated)
                {
                    response.errorCode = LoginUserErrorCodes.NO_ERROR;
                    response.authToken = authResponse.hashedToken;
                }
                else
                {
                    response.errorCode = LoginUserErrorCodes.INCORRECT_USER;
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.LogError("Unable to authenticate user", ex);
                // Every exception from the try block is caught, including the wrapped exception
                // Authenticate throws. This method therefore answers with an error code rather
                // than a fault.
                response.errorCode = LoginUserErrorCodes.INCORRECT_USER; // if you're here, most likely the user DNE.
            }

            return response;
        }

        /// <summary>
        /// Tests the connection of the SQL server, returning the version if successful
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public string TestServerConnection()
        {
            DataAccess dataAccess = new DataAccess();
            // Returns whatever text TestConnection produces; there is no catch, so connection
            // failures reach the caller as a fault.
            return dataAccess.TestConnection();
        }

        [WebMethod]
        public ServerSettings GetServerSettings()
        {
            // The returned settings are whatever a new ServerSettings instance holds after its
            // constructor runs.
            ServerSettings settings = new ServerSettings();
            return settings;
        }

        [WebMethod]
        public int GetPostalOffset(string postalCode)
        {
            DataAccess dataAccess = new DataAccess();
            DataTable dataTable;

            // The postal code has its quotes doubled and null becomes empty. The current time is
            // sent as text formatted in the server's culture.
            dataTable = dataAccess.FetchGenericDataTableSP("spGetTimezoneOffsetByPostalCode", "@PostalCode='" + (postalCode ?? "").Replace("'", "''") + "', @PostDate='" + System.DateTime.Now.ToString() + "'", 1, null);
            if (dataTable.Rows.Count == 0)
            {
                // An empty result set is the only case reported as an unknown postal code.
                throw new SyradexException("The postal code '" + postalCode + "' is unknown.");
            }
            int serverBias = 0;
            // int.TryParse sets serverBias to 0 when the value is missing or not numeric.
            int.TryParse(dataTable.Rows[0]["ServerBias"].ToString(), out serverBias);
            // The result is ServerOffset plus the bias; for example, -300 plus 60 gives -240.
            // Convert.ToInt16 throws if ServerOffset falls outside the short range.
            return Convert.ToInt16(dataTable.Rows[0]["ServerOffset"]) + serverBias;
        }


        /// <summary>
        /// Implementation to dump raw Ensenda Transaction XML to the logging table
        /// </summary>
        [WebMethod]
        public string EnsendaListener( string xml )
        {
            string response = "";
            // The same "XML=" form-posting handling as PlaceOrder. It runs outside any try block,
            // so a null argument reaches the caller as a fault.
            if ( xml.StartsWith( "XML=", StringComparison.InvariantCultureIgnoreCase ) ) {
                xml = Server.UrlDecode( xml.Substring( 4 ) );
            }
            
            try {
                // Single quotes are removed only from the copy that is logged; deserialization
                // below still uses the unmodified text.
                var scrubbedXml = xml.Replace("'", string.Empty);
                string spCall = "RowsPluginLog " +
                    String.Format( "@ConfigType='ROWS', @Direction='Inbound', @Label1='EnsendaListener',@Success=1, @Data1='{0}'",
                    scrubbedXml );
                // The procedure-style text is passed to LogInfo as its message, and a failure here
                // is logged but does not stop processing.
                _ErrorLog.LogInfo( spCall );
            } catch ( Exception ex ) {
                _ErrorLog.LogError( ex.Message );
            }

            EnsendaTransaction transaction = null;


            try {
                transaction = new EnsendaTransaction().Deserialize( xml );
            } catch ( Exception ex ) {
                // The raw XML is attached to the exception data before LogFatal. The caller
                // receives the message, the exception text and the stack trace as the response.
                ex.Data.Add( "xml", xml );
                response = "Error parsing Ensenda XML.";
                _ErrorLog.LogFatal( response, ex );
                response = response + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace;
            }

            try {
                // An empty response means deserialization succeeded, so processing runs only in
                // that case.
                if ( response == "" ) {
                    response = new com.lordevan.Rows.EnsendaUtilities().ProcessEnsendaTransactions( transaction );
                }
            } catch ( Exception ex ) {

                response = "Error processing Ensenda transaction";
                _ErrorLog.LogFatal( response, ex );
                // A processing failure replaces the response with the error text, the exception
                // message and the stack trace instead of throwing.
                response = response + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace;
            }

            // The caller receives either the processing result or error text; errors from either
            // stage do not become faults.
            return response;

        }

        #endregion

        #region Component Designer generated code

        //Required by the Web Services Designer 
        private IContainer components;

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Components are disposed only on an explicit dispose, when disposing is true.
            // base.Dispose runs in both cases.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                GC.Collect(3);
            }
            base.Dispose(disposing);
        }
        #endregion

    }
}

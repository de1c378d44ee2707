/*
 * Places orders through PlaceOrderSoap and through PlaceOrder with an XML document, then reads the
 * Orders, Parcels and ErrorAudit rows back with direct SQL. The constructor creates a user and a
 * customer plus two order types: one granted to the customer, and one that exists but is not
 * granted, so refusal by order type can be tested. Order builds the SOAP fields and Document
 * builds the PlaceOrder document; each takes optional arguments that change a single field.
 */
using System;
using System.Web;
using Xunit;

namespace com.lordevan.Rows.Tests
{
    public class OrderTests
    {
        private readonly int _customer, _allowed, _notAllowed;
        private readonly string _user;

        public OrderTests()
        {
            _user = Web.NewUser(out _customer);
            _allowed = Web.NewId();
            _notAllowed = Web.NewId();
            // The granted type's description is "Rush " plus its id, so Document can name it
            // uniquely; both types use the granted id as their service type.
            Web.Sql("INSERT INTO ServiceTypes VALUES (@Allowed, 'Service'); INSERT INTO OrderTypes VALUES (@Allowed, @Description, @Allowed), (@NotAllowed, 'Other', @Allowed);"
                + " INSERT INTO CustomerOrderTypes VALUES (@Customer, @Allowed)", "@Allowed", _allowed, "@NotAllowed", _notAllowed, "@Description", "Rush " + _allowed, "@Customer", _customer);
        }

        /// <summary>
        /// Every default is valid; password, customer, order type and dueTimeTo can each be
        /// overridden to make exactly one check fail.
        /// </summary>
        private string Order(string password = "secret", int? customer = null, int? orderType = null, string dueTimeTo = "2026-12-14T16:00:00")
        {
            return "<order><userId>" + _user + "</userId><password>" + password + "</password><customerId>" + (customer ?? _customer) + "</customerId>"
                + "<alwayschecktimewindows>true</alwayschecktimewindows><originName>Sender</originName><originAddress>1 Main St</originAddress>"
                + "<originCity>New York</originCity><originStateProvince>NY</originStateProvince><originZip>10001</originZip><originZipExt>0</originZipExt>"
                + "<destinationName>Receiver</destinationName><destinationAddress>2 Elm St</destinationAddress><destinationCity>Chicago</destinationCity>"
                + "<destinationStateProvince>IL</destinationStateProvince><destinationZip>60601</destinationZip><destinationComments>Back door</destinationComments>"
                + "<pieces>2</pieces><weight>15</weight><reference1>PO-1</reference1><readyTimeFrom>2026-12-14T09:00:00</readyTimeFrom>"
                + "<readyTimeTo>2026-12-14T10:00:00</readyTimeTo><dueTimeFrom>2026-12-14T15:00:00</dueTimeFrom><dueTimeTo>" + dueTimeTo + "</dueTimeTo>"
                + "<requestOrderType>" + (orderType ?? _allowed) + "</requestOrderType><remoteOrderId>555</remoteOrderId><notifyOnDelivery>true</notifyOnDelivery>"
                + "<parcels><OrderSoapParcel><customerParcelId>P1</customerParcelId><height>4</height><weight>5</weight></OrderSoapParcel>"
                + "<OrderSoapParcel><customerParcelId>P2</customerParcelId><weight>10</weight></OrderSoapParcel></parcels></order>";
        }

        /// <summary>
        /// The same order as a document of the form that PlaceOrder reads, the order type by its description.
        /// </summary>
        private string Document(string leaveOut = null)
        {
            // Unlike Order, the password is sent already hashed with encryptedPassword true, and
            // the cities are "x".
            string fields = "<userId>" + _user + "</userId><password>" + Web.Hash("secret") + "</password><encryptedPassword>true</encryptedPassword>"
                + "<customerId>" + _customer + "</customerId><originAddress>1 Main St</originAddress><originCity>x</originCity><originStateProvince>x</originStateProvince>"
                + "<originZip>10001</originZip><destinationAddress>2 Elm St</destinationAddress><destinationCity>x</destinationCity>"
                + "<destinationStateProvince>x</destinationStateProvince><destinationZip>60601</destinationZip><readyTimeFrom>2026-12-14T09:00:00</readyTimeFrom>"
                + "<readyTimeTo>2026-12-14T10:00:00</readyTimeTo><dueTimeFrom>2026-12-14T15:00:00</dueTimeFrom><dueTimeTo>2026-12-14T16:00:00</dueTimeTo>"
                + "<requestOrderType>Rush " + _allowed + "</requestOrderType><remoteOrderId>777</remoteOrderId>"
                + "<parcels><parcel><customerParcelId>X1</customerParcelId><weight>3</weight></parcel></parcels>";
            if (leaveOut != null)
            {
                // Only an element holding 10001 is removed, so originZip is the only name that
                // changes the document.
                fields = fields.Replace("<" + leaveOut + ">10001</" + leaveOut + ">", "");
            }
            return "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:syradex=\"http://www.lordevan.com/ns/\"><soap:Body>"
                + "<syradex:PlaceOrder>" + fields + "</syradex:PlaceOrder></soap:Body></soap:Envelope>";
        }

        private int Count(string table)
        {
            // The table name goes straight into the SQL, so only fixed names from these tests
            // belong here.
            return Convert.ToInt32(Web.Sql("SELECT COUNT(*) FROM " + table + " WHERE CustomerId = @Customer", "@Customer", _customer).Rows[0][0]);
        }

        [Fact]
        public void PlaceOrderSoapSavesTheOrderAndItsParcels()
        {
            // An offset of 60 must shift stored times by one hour; it is reset in finally so later
            // tests see 0.
            Web.Sql("UPDATE DispatchConfiguration SET CityGridOffset = 60");
            string orderId;
            try
            {
                orderId = Web.Value(Web.Soap("PlaceOrderSoap", Order()), "OrderId");
            }
            finally
            {
                Web.Sql("UPDATE DispatchConfiguration SET CityGridOffset = 0");
            }
            var order = Web.Sql("SELECT * FROM Orders WHERE OrderId = @OrderId", "@OrderId", orderId).Rows[0];
            Assert.Equal(_customer, Convert.ToInt32(order["CustomerId"]));
            Assert.Equal(_allowed, Convert.ToInt32(order["OrderTypeId"]));
            // No service type is stored on the order, only its order type.
            Assert.Equal(DBNull.Value, order["ServiceType"]);
            // The originZipExt of 0 is stored as empty text.
            Assert.Equal("", order["OriginPlus4"]);
            Assert.Equal("Chicago|Back door|2|15|PO-1|555|True", string.Join("|", order["DestinationCity"], order["DestinationComments"], order["Pieces"],
                order["Weight"], order["Reference1"], order["RemoteOrderId"], order["NotifyOnDelivery"]));
            // Worked case: ready-from 09:00 and due-to 16:00 are stored as 10:00 and 17:00, 60
            // minutes later.
            Assert.Equal(new DateTime(2026, 12, 14, 10, 0, 0) + "|" + new DateTime(2026, 12, 14, 17, 0, 0), order["ReadyTimeFrom"] + "|" + order["DueTimeTo"]);
            var parcels = Web.Sql("SELECT CustomerParcelId, Height, Weight FROM Parcels WHERE OrderId = @OrderId ORDER BY ParcelId", "@OrderId", orderId);
            Assert.Equal(2, parcels.Rows.Count);
            // Parcels keep their order; P1 kept height 4 and weight 5.
            Assert.Equal("P1|4|5", string.Join("|", parcels.Rows[0].ItemArray));
        }

        [Fact]
        public void PlaceOrderSoapRefusesAndSavesNothing()
        {
            int other = Web.NewCustomer();
            // A wrong password, a customer not granted to the user, an ungranted order type and a
            // due time before the ready window each yield a Message.
            Assert.Contains("password is incorrect", Web.Value(Web.Soap("PlaceOrderSoap", Order(password: "wrong")), "Message"));
            Assert.Contains("is not one of user", Web.Value(Web.Soap("PlaceOrderSoap", Order(customer: other)), "Message"));
            Assert.Contains("is not available", Web.Value(Web.Soap("PlaceOrderSoap", Order(orderType: _notAllowed)), "Message"));
            Assert.Contains("time windows", Web.Value(Web.Soap("PlaceOrderSoap", Order(dueTimeTo: "2026-12-14T08:00:00")), "Message"));
            // None of the four refused calls left an order behind.
            Assert.Equal(0, Count("Orders"));
        }

        [Fact]
        public void PlaceOrderTakesTheDocumentBySoapAndByFormPost()
        {
            // The SOAP call sends the document HTML-encoded inside xmlData; the form post sends
            // "XML=" plus the URL-encoded document.
            string bySoap = Web.Value(Web.Soap("PlaceOrder", "<xmlData>" + HttpUtility.HtmlEncode(Document()) + "</xmlData>"), "OrderId");
            string byForm = Web.Value(Web.Form("PlaceOrder", "xmlData", "XML=" + HttpUtility.UrlEncode(Document())), "OrderId");
            Assert.NotEqual(bySoap, byForm);
            var orders = Web.Sql("SELECT OrderTypeId, OriginCity, RemoteOrderId FROM Orders WHERE CustomerId = @Customer", "@Customer", _customer);
            Assert.Equal(2, orders.Rows.Count);
            // The second order's city is New York, taken from zip 10001 rather than the "x" sent,
            // and its type was found by its description.
            Assert.Equal(_allowed + "|New York|777", string.Join("|", orders.Rows[1].ItemArray));
            Assert.Equal(2, Convert.ToInt32(Web.Sql("SELECT COUNT(*) FROM Parcels WHERE OrderId IN (@A, @B)", "@A", bySoap, "@B", byForm).Rows[0][0]));
            // Each PlaceOrder call adds one ErrorAudit row for the customer, two in all.
            Assert.Equal(2, Count("ErrorAudit"));
        }

        [Fact]
        public void PlaceOrderNamesAMissingRequiredElement()
        {
            // Counts rows with Errors = 1 over the whole table before the call, so the check
            // afterwards expects exactly one more.
            int audits = Convert.ToInt32(Web.Sql("SELECT COUNT(*) FROM ErrorAudit WHERE Errors = 1").Rows[0][0]);
            var answer = Web.Soap("PlaceOrder", "<xmlData>" + HttpUtility.HtmlEncode(Document("originZip")) + "</xmlData>");
            Assert.Equal("The required element 'originZip' is missing.", Web.Value(answer, "Message"));
            // No OrderId comes back when a required element is missing.
            Assert.Empty(Web.Values(answer, "OrderId"));
            Assert.Equal(audits + 1, Convert.ToInt32(Web.Sql("SELECT COUNT(*) FROM ErrorAudit WHERE Errors = 1").Rows[0][0]));
        }
    }
}

/*
 * Checks that order stages reported by UpdateOrderStatus and by the EnsendaListener form reach the
 * Orders row. Update sends fixed pick-up, delivery, proof-of-delivery name and scan values with a
 * given validation key. Stages reads those columns back joined with "|", with NULL columns showing
 * as empty text.
 */
using System;
using System.IO;
using System.Web;
using Xunit;

namespace com.lordevan.Rows.Tests
{
    public class StatusTests
    {
        private readonly int _first, _second;

        /// <summary>
        /// Two orders, the first placed by a partner with remote order id 555.
        /// </summary>
        public StatusTests()
        {
            int customer = Web.NewCustomer();
            int orderType = Web.NewId();
            Web.Sql("INSERT INTO ServiceTypes VALUES (@Type, 'Service'); INSERT INTO OrderTypes VALUES (@Type, 'Type', @Type)", "@Type", orderType);
            // LAST_INSERT_ID in the same batch returns the new OrderId as the first cell.
            string insert = "INSERT INTO Orders (CustomerId, UserId, OrderTypeId, RemoteOrderId) VALUES (@Customer, 'partner', @Type, @Remote); SELECT LAST_INSERT_ID()";
            _first = Convert.ToInt32(Web.Sql(insert, "@Customer", customer, "@Type", orderType, "@Remote", 555).Rows[0][0]);
            _second = Convert.ToInt32(Web.Sql(insert, "@Customer", customer, "@Type", orderType, "@Remote", 0).Rows[0][0]);
        }

        /// <summary>
        /// Confirmed is never set by these tests, so its slot stays empty in every expected string.
        /// </summary>
        private string Stages(int orderId)
        {
            return string.Join("|", Web.Sql("SELECT PickedUp, Delivered, Confirmed, ScannedAtOrigin, ProofOfDeliveryName FROM Orders WHERE OrderId = @OrderId",
                "@OrderId", orderId).Rows[0].ItemArray);
        }

        private string Update(int orderId, string validationKey)
        {
            var answer = Web.Soap("UpdateOrderStatus", "<order><orderId>" + orderId + "</orderId><pickedUp>2026-12-14T09:30:00</pickedUp>"
                + "<delivered>2026-12-14T15:30:00</delivered><podName>Jane</podName><scannedAtOrigin>true</scannedAtOrigin>"
                + "<validationKey>" + validationKey + "</validationKey></order>");
            // Falls back to the fault text when no result element comes back.
            return Web.Value(answer, "UpdateOrderStatusResult") ?? Web.Value(answer, "faultstring");
        }

        [Fact]
        public void UpdateOrderStatusStoresTheStagesShiftedByTheCityGridOffset()
        {
            Web.Sql("UPDATE DispatchConfiguration SET CityGridOffset = 60");
            try
            {
                // A key built from 1 instead of the remote order id 555 is refused, and nothing is
                // stored.
                Assert.Contains("ValidationKey is incorrect.", Update(_first, Web.Hash("1.00" + _first + ".00")));
                Assert.Equal("|||False|", Stages(_first));
                // The accepted key hashes 555.00 followed by the order id and .00, for order 12
                // the text "555.0012.00".
                Assert.Equal("true", Update(_first, Web.Hash("555.00" + _first + ".00")));
                // Worked case with offset 60: 09:30 and 15:30 are stored as 10:30 and 16:30.
                Assert.Equal(new DateTime(2026, 12, 14, 10, 30, 0) + "|" + new DateTime(2026, 12, 14, 16, 30, 0) + "||True|Jane", Stages(_first));
                // An unknown order faults with its id named, even with an empty key.
                Assert.Contains("Order 999999 does not exist.", Update(999999, ""));
            }
            finally
            {
                Web.Sql("UPDATE DispatchConfiguration SET CityGridOffset = 0");
            }
        }

        [Fact]
        public void EnsendaListenerAppliesEachEventAndNamesWhatItCouldNot()
        {
            // Three events: a pick-up for the first order, a signed delivery for the second, and
            // one for an order that does not exist.
            string xml = "<EnsendaTransaction><Event><OrderId>" + _first + "</OrderId><Stage>PickedUp</Stage><Time>2026-12-14T09:45:00</Time></Event>"
                + "<Event><OrderId>" + _second + "</OrderId><Stage>Delivered</Stage><Time>2026-12-14T16:10:00</Time><Signer>Sam</Signer></Event>"
                + "<Event><OrderId>999999</OrderId><Stage>Delivered</Stage><Time>2026-12-14T16:10:00</Time></Event></EnsendaTransaction>";
            string answer = Web.Value(Web.Form("EnsendaListener", "xml", "XML=" + HttpUtility.UrlEncode(xml)), "string");
            Assert.Contains("Order " + _first + ": PickedUp applied.", answer);
            Assert.Contains("Order " + _second + ": Delivered applied.", answer);
            Assert.Contains("Order 999999: unknown order, not applied.", answer);
            // The offset is 0 here, so times are stored as sent, and each event touched only its
            // own stage.
            Assert.Equal(new DateTime(2026, 12, 14, 9, 45, 0) + "|||False|", Stages(_first));
            // The Signer went to ProofOfDeliveryName.
            Assert.Equal("|" + new DateTime(2026, 12, 14, 16, 10, 0) + "||False|Sam", Stages(_second));
            // The raw XML is written to rows.log in the application base directory.
            Assert.Contains(xml, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "rows.log")));
        }

        [Fact]
        public void EnsendaListenerAnswersAnErrorForXmlThatDoesNotParse()
        {
            // An unclosed root element makes the answer start with the parse error text.
            Assert.StartsWith("Error parsing Ensenda XML.", Web.Value(Web.Form("EnsendaListener", "xml", "XML=" + HttpUtility.UrlEncode("<EnsendaTransaction>")), "string"));
        }
    }
}

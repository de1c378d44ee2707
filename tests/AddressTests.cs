/*
 * Exercises the address services end to end: zip validation, adding and changing address book
 * entries, the cached tail of the book, the book of a named customer, and zip-to-zip distance.
 * Each test instance gets its own user and customer, so the book starts empty and the assertions
 * can list its exact contents.
 */
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace com.lordevan.Rows.Tests
{
    public class AddressTests
    {
        private readonly int _customer;
        private readonly string _user;

        public AddressTests()
        {
            _user = Web.NewUser(out _customer);
        }

        /// <summary>
        /// Saves with fixed fields, the city "Given" and the name "Office " plus the zip, so
        /// entries in Book results are told apart by zip; an empty addressId adds an entry, an
        /// existing one changes it.
        /// </summary>
        private XDocument Save(string addressId, string zip, bool validate)
        {
            return Web.Form("SaveAddressV", "userId", _user, "authenticationToken", Web.Hash("secret"), "addressId", addressId, "address", "1 Main St",
                "barcode", "B1", "city", "Given", "country", "US", "destinationComments", "Back door", "name", "Office " + zip, "originComments", "Dock",
                "phoneNumber", "555-0101", "plus4", "", "state", "ZZ", "suite", "", "zip", zip, "validate", validate.ToString());
        }

        /// <summary>
        /// Read calls take userName where the save takes userId; extra name, value pairs are
        /// appended, and only the Name values of the answer are returned.
        /// </summary>
        private string[] Book(string method, params string[] more)
        {
            string[] call = { "userName", _user, "authenticationToken", Web.Hash("secret") };
            return Web.Values(Web.Form(method, call.Concat(more).ToArray()), "Name");
        }

        [Fact]
        public void ValidateAddressTakesTheCityAndStateOfTheZip()
        {
            var answer = Web.Form("ValidateAddress", "address", "1 Main St", "city", "", "country", "US", "state", "", "suite", "", "zip", "60601");
            Assert.Equal("Chicago", Web.Value(answer, "City"));
            Assert.Equal("IL", Web.Value(answer, "State"));
            // A zip that cannot be looked up comes back as a SOAP fault naming it.
            string fault = Web.Value(Web.Soap("ValidateAddress", "<zip>99999</zip>"), "faultstring");
            Assert.Contains("The zip code '99999' is unknown.", fault);
        }

        [Fact]
        public void SaveAddressAddsAndThenChangesAnEntry()
        {
            string id = Web.Value(Web.Form("SaveAddress", "userId", _user, "authenticationToken", Web.Hash("secret"), "addressId", "", "address", "1 Main St",
                "barcode", "", "city", "", "country", "US", "destinationComments", "", "name", "Office", "originComments", "", "phoneNumber", "",
                "plus4", "", "state", "", "suite", "", "zip", "10001"), "AddressId");
            // The empty city given at save time was filled in from zip 10001.
            Assert.Equal(new[] { "New York" }, Web.Values(Web.Form("GetAddressBook", "userName", _user, "authenticationToken", Web.Hash("secret")), "City"));
            Assert.Equal(id, Web.Value(Save(id, "80202", true), "AddressId"));
            Assert.Equal(new[] { "Office 80202" }, Book("GetAddressBook"));
            // Validating replaced the city "Given" with Denver, the city of 80202, in the stored
            // row.
            Assert.Equal("Denver", Web.Sql("SELECT City FROM AddressBook WHERE AddressId = @AddressId", "@AddressId", id).Rows[0][0]);
        }

        [Fact]
        public void SaveAddressValidatesOnlyWhenAsked()
        {
            // With validation the unknown zip faults and nothing is saved, as the next line
            // checks.
            Assert.Contains("The zip code '99999' is unknown.", Web.Value(Web.Soap("SaveAddressV", "<userId>" + _user + "</userId><authenticationToken>"
                + Web.Hash("secret") + "</authenticationToken><zip>99999</zip><validate>true</validate>"), "faultstring"));
            Assert.Empty(Book("GetAddressBook"));
            var answer = Save("", "99999", false);
            // Without validation the given city is kept and the entry is saved.
            Assert.Equal("Given", Web.Value(answer, "City"));
            Assert.Equal(new[] { "Office 99999" }, Book("GetAddressBook"));
        }

        [Fact]
        public void AddressBookCacheHoldsOnlyTheAddressesSavedAfterIt()
        {
            string first = Web.Value(Save("", "10001", true), "AddressId");
            Save("", "60601", true);
            Assert.Equal(new[] { "Office 10001", "Office 60601" }, Book("GetAddressBook"));
            // Passing the first entry's id returns only entries saved after it, not that entry
            // itself.
            Assert.Equal(new[] { "Office 60601" }, Book("GetAddressBookCache", "cachedAddressPoint", first));
        }

        [Fact]
        public void CustomerAddressBookIsThatOfTheNamedCustomer()
        {
            int granted = Web.NewCustomer();
            Web.Grant(_user, granted);
            string first = Web.Value(Save("", "10001", true), "AddressId");
            Save("", "60601", true);
            // The granted customer has no entries; the saves went to the user's own customer.
            Assert.Empty(Book("GetCustomerAddressBook", "customerId", granted.ToString()));
            Assert.Equal(new[] { "Office 10001", "Office 60601" }, Book("GetCustomerAddressBook", "customerId", _customer.ToString()));
            // The cache rule holds for a named customer too.
            Assert.Equal(new[] { "Office 60601" }, Book("GetCustomerAddressBookCache", "customerId", _customer.ToString(), "cachedAddressPoint", first));
        }

        [Fact]
        public void GetDistanceIsTheGreatCircleMilesBetweenTheZips()
        {
            // New York 10001 (40.7506, -73.9972) to Los Angeles 90001 (33.9731, -118.2479), haversine with a radius of 3958.8 miles
            Assert.Equal("2448.3", Web.Value(Web.Soap("GetDistance", "<originAddress><Zip>10001</Zip></originAddress><destinationAddress><Zip>90001</Zip></destinationAddress>"), "GetDistanceResult"));
            // An unknown destination zip faults the same way validation does.
            Assert.Contains("The zip code '1' is unknown.", Web.Value(Web.Soap("GetDistance", "<originAddress><Zip>10001</Zip></originAddress><destinationAddress><Zip>1</Zip></destinationAddress>"), "faultstring"));
        }
    }
}

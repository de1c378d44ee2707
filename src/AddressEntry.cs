/*
 * Holds one address-book entry and stores it. Validate replaces City and State with the
 * PostalCodes row that PostalCode finds for Zip. SaveAddress can run Validate first, then inserts
 * the entry when AddressId is empty or updates it otherwise.
 */
using System.Data;

namespace com.lordevan.Rows
{
    public class AddressEntry
    {
        public string AddressId { get; set; }

        public string Name { get; set; }

        public string Address { get; set; }

        public string Suite { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string Zip { get; set; }

        public string Plus4 { get; set; }

        public string Country { get; set; }

        public string PhoneNumber { get; set; }

        public string Barcode { get; set; }

        public string OriginComments { get; set; }

        public string DestinationComments { get; set; }

        /// <summary>
        /// Looks the zip up: City and State take the postal code table's values.
        /// </summary>
        public void Validate()
        {
            // An unknown zip throws from PostalCode before either field changes, so City and State
            // stay as they were.
            DataRow postalCode = PostalCode();
            City = postalCode["City"].ToString();
            State = postalCode["State"].ToString();
        }

        /// <summary>
        /// Saves the entry in the address book of the profile's selected customer: a new entry without
        /// AddressId, else that entry of that customer.
        /// </summary>
        public AddressEntry SaveAddress(UserProfile profile, bool validate)
        {
            // This check comes first, so a signed-out profile causes no lookup and no database
            // write.
            if (string.IsNullOrEmpty(profile.AuthenticationToken))
            {
                throw new AuthenticationFailedException("The user is not signed in.");
            }
            if (validate)
            {
                // Runs before values is built, so the looked-up City and State are the ones saved.
                Validate();
            }
            // One pair array serves both statements. An empty AddressId becomes null, which
            // Command sends as DBNull.
            object[] values = { "@CustomerId", profile.SelectedCustomer, "@Name", Name, "@Address", Address, "@Suite", Suite, "@City", City,
                "@State", State, "@Zip", Zip, "@Plus4", Plus4, "@Country", Country, "@PhoneNumber", PhoneNumber, "@Barcode", Barcode,
                "@OriginComments", OriginComments, "@DestinationComments", DestinationComments, "@AddressId", string.IsNullOrEmpty(AddressId) ? null : AddressId };
            DataAccess dataAccess = new DataAccess();
            if (string.IsNullOrEmpty(AddressId))
            {
                // Keeping the new id means a second SaveAddress on this object updates the row
                // instead of inserting another.
                AddressId = dataAccess.Insert("AddressBook", values).ToString();
            }
            else
            {
                // Matching on CustomerId too means an AddressId from another customer's book
                // changes nothing and raises no error.
                dataAccess.Execute("UPDATE AddressBook SET Name = @Name, Address = @Address, Suite = @Suite, City = @City, State = @State, Zip = @Zip,"
                    + " Plus4 = @Plus4, Country = @Country, PhoneNumber = @PhoneNumber, Barcode = @Barcode, OriginComments = @OriginComments,"
                    + " DestinationComments = @DestinationComments WHERE AddressId = @AddressId AND CustomerId = @CustomerId", values);
            }
            return this;
        }

        /// <summary>
        /// The zip's row of the postal code table.
        /// </summary>
        internal DataRow PostalCode()
        {
            DataTable postalCodes = new DataAccess().Query("SELECT * FROM PostalCodes WHERE Zip = @Zip", "@Zip", Zip);
            // When several rows share one zip, only the first is used.
            if (postalCodes.Rows.Count == 0)
            {
                throw new SyradexException("The zip code '" + Zip + "' is unknown.");
            }
            return postalCodes.Rows[0];
        }
    }
}

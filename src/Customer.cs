using System.Xml.Serialization;

namespace com.lordevan.Rows
{
    public class Customer
    {
        public string CustomerId { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The last address a client has cached: AddressBook holds only those saved after it (0: all).
        /// </summary>
        [XmlIgnore]
        public int CachedAddressPointId { get; set; }

        [XmlIgnore]
        public AddressBookCollection AddressBook
        {
            get
            {
                AddressBookCollection addressBook = new AddressBookCollection();
                new DataAccess().Load(addressBook, "SELECT * FROM AddressBook WHERE CustomerId = @CustomerId AND AddressId > @CachedAddressPointId ORDER BY AddressId",
                    "@CustomerId", CustomerId, "@CachedAddressPointId", CachedAddressPointId);
                return addressBook;
            }
        }
    }
}

/*
 * A List of AddressEntry that adds no members of its own; Customer.AddressBook fills it from the
 * database.
 */
using System.Collections.Generic;

namespace com.lordevan.Rows
{
    public class AddressBookCollection : List<AddressEntry>
    {
    }
}

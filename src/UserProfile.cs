using System;
using System.Data;

namespace com.lordevan.Rows
{
    /// <summary>
    /// A signed-in internet user. The session token is the SHA-1 of the password hash and the server token.
    /// </summary>
    public class UserProfile
    {
        private string _selectedCustomer;

        public UserProfile()
        {
            Customers = new CustomerCollection();
        }

        /// <summary>
        /// Signs in with the password hash or the session token; a wrong user or token leaves the profile empty.
        /// </summary>
        public UserProfile(string userName, string token) : this()
        {
            DataAccess dataAccess = new DataAccess();
            DataTable users = dataAccess.Query("SELECT * FROM InetUsers WHERE UserId = @UserId", "@UserId", userName);
            if (users.Rows.Count == 0)
            {
                return;
            }
            DataRow user = users.Rows[0];
            string passwordHash = user["PasswordHash"].ToString();
            string sessionToken = new Utilities().Sha1Hash(passwordHash + user["ServerToken"]);
            if (string.IsNullOrEmpty(token) || (token != passwordHash && token != sessionToken))
            {
                return;
            }
            UserName = user["UserId"].ToString();
            EmailAddress = user["Email"].ToString();
            AuthenticationToken = sessionToken;
            _selectedCustomer = user["SelectedCustomerId"].ToString();
            dataAccess.Load(Customers, "SELECT CustomerId, Name FROM Customers WHERE CustomerId = @CustomerId"
                + " OR CustomerId IN (SELECT CustomerId FROM InetUserCustomers WHERE UserId = @UserId) ORDER BY CustomerId",
                "@CustomerId", user["CustomerId"], "@UserId", UserName);
        }

        public string UserName { get; private set; }

        public string EmailAddress { get; private set; }

        public string AuthenticationToken { get; private set; }

        public CustomerCollection Customers { get; private set; }

        /// <summary>
        /// Only one of the user's own customers is stored.
        /// </summary>
        public string SelectedCustomer
        {
            get { return _selectedCustomer; }
            set
            {
                if (Customers[value] != null)
                {
                    new DataAccess().Execute("UPDATE InetUsers SET SelectedCustomerId = @CustomerId WHERE UserId = @UserId", "@CustomerId", value, "@UserId", UserName);
                    _selectedCustomer = value;
                }
            }
        }

        public int CachedAddressPointId
        {
            get { return Customers[SelectedCustomer].CachedAddressPointId; }
            set { Customers[SelectedCustomer].CachedAddressPointId = value; }
        }

        public AddressBookCollection AddressBook
        {
            get { return Customers[SelectedCustomer].AddressBook; }
        }

        /// <summary>
        /// Stores a new random server token on the user and returns it.
        /// </summary>
        public string RequestServerToken(string userName)
        {
            string serverToken = Guid.NewGuid().ToString("N");
            if (new DataAccess().Execute("UPDATE InetUsers SET ServerToken = @ServerToken WHERE UserId = @UserId", "@ServerToken", serverToken, "@UserId", userName) == 0)
            {
                throw new AuthenticationFailedException("Unknown user '" + userName + "'.");
            }
            return serverToken;
        }
    }
}

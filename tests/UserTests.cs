/*
 * xUnit tests that call the web service through Web.Form and check the element texts in its XML
 * answers. Every instance gets its own new customer and a user of that customer whose password is
 * "secret". Most calls pass Web.Hash("secret") or a token from LoginInetUser as the authentication
 * token. Results are read by element name, such as "errorCode", "authToken", "string" or
 * "boolean", with Web.Value and Web.Values.
 */
using System;
using Xunit;

namespace com.lordevan.Rows.Tests
{
    public class UserTests
    {
        private readonly int _customer;
        private readonly string _user;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test runs against its own user and
        /// customer, with ids from Web's shared counter.
        /// </summary>
        public UserTests()
        {
            _user = Web.NewUser(out _customer);
        }

        /// <summary>
        /// Posts the hash of the password, not the password itself. The answer parameter picks
        /// which element to read: "authToken" on success, or "errorCode" to see why a login failed.
        /// Value gives null when the element is absent.
        /// </summary>
        private string Login(string user, string password, string answer = "authToken")
        {
            return Web.Value(Web.Form("LoginInetUser", "userName", user, "hashedPassword", Web.Hash(password)), answer);
        }

        [Fact]
        public void CreateInetUserSavesTheUserAndAnswersEachErrorCode()
        {
            // Name, email and phone stay fixed; only the user id, customer id and password vary
            // between the checks below.
            Func<string, int, string, string> create = (user, customer, password) => Web.Value(Web.Form("CreateInetUser",
                "userId", user, "name", "New", "email", "new@example.com", "phone", "555", "custId", customer.ToString(), "password", password), "errorCode");
            // Deriving the name from the customer id keeps it distinct within a run; customer 1001
            // gives "new1001".
            string name = "new" + _customer;
            Assert.Equal("NO_ERROR", create(name, _customer, "pw"));
            // The stored column holds the same hash that Web.Hash computes, not the plain
            // password.
            Assert.Equal(Web.Hash("pw"), Web.Sql("SELECT PasswordHash FROM InetUsers WHERE UserId = @UserId", "@UserId", name).Rows[0][0]);
            // The duplicate check relies on the successful creation just above.
            Assert.Equal("USER_ALREADY_EXISTS", create(name, _customer, "pw"));
            // 999999 is a customer id these tests never create.
            Assert.Equal("BAD_CUSTOMER_ID", create("other" + _customer, 999999, "pw"));
            Assert.Equal("USER_ID_NULL", create("", _customer, "pw"));
            // A customer id of 0 counts as missing.
            Assert.Equal("CUSTOMER_ID_NULL", create(name, 0, "pw"));
            // This reuses the existing name, so the service reports the empty password rather than
            // a duplicate user.
            Assert.Equal("PASSWORD_EMPTY", create(name, _customer, ""));
        }

        [Fact]
        public void RequestServerTokenGivesANewTokenEachCall()
        {
            // "string" is the element that carries the returned text in a form-post answer.
            string first = Web.Value(Web.Form("RequestServerToken", "userName", _user), "string");
            Assert.NotEmpty(first);
            Assert.NotEqual(first, Web.Value(Web.Form("RequestServerToken", "userName", _user), "string"));
        }

        [Fact]
        public void AuthenticateAcceptsOnlyThePasswordHash()
        {
            // The password hash itself serves as the authentication token here.
            var answer = Web.Form("Authenticate", "userName", _user, "authenticationToken", Web.Hash("secret"));
            Assert.Equal("true", Web.Value(answer, "Authenticated"));
            Assert.Equal(_user + "@example.com", Web.Value(answer, "EmailAddress"));
            Assert.Equal("1", Web.Value(answer, "SyradexId"));
            Assert.Equal("http://localhost/tracking/", Web.Value(answer, "TrackingUrl"));
            // Only the length of the returned token is checked, 40 characters, not its content.
            Assert.Equal(40, Web.Value(answer, "hashedToken").Length);
            Assert.Equal("false", Web.Value(Web.Form("Authenticate", "userName", _user, "authenticationToken", Web.Hash("wrong")), "Authenticated"));
        }

        [Fact]
        public void LoginInetUserGivesATokenThatTheOtherMethodsAccept()
        {
            string token = Login(_user, "secret");
            // NewUser sets the selected customer to the user's own one, so the current customer
            // starts as _customer.
            Assert.Equal(_customer.ToString(), Web.Value(Web.Form("GetCurrentCustomer", "userName", _user, "authenticationToken", token), "string"));
            Assert.Equal("INCORRECT_USER", Login(_user, "wrong", "errorCode"));
            // An unknown user gets the same error code as a wrong password.
            Assert.Equal("INCORRECT_USER", Login("nobody", "secret", "errorCode"));
        }

        [Fact]
        public void ChangePasswordReplacesThePassword()
        {
            string token = Login(_user, "secret");
            Func<string, string, string, string> change = (authenticationToken, current, answer) => Web.Value(Web.Form("ChangePassword",
                "userId", _user, "authenticationToken", authenticationToken, "currentPassword", current, "newPassword", "changed"), answer);
            // Both failing calls come first, because the successful change would make "secret" the
            // wrong current password.
            Assert.Equal("INVALID_PASSWORD", change(token, "wrong", "errorCode"));
            // A token of "bad" is rejected even though the current password is right.
            Assert.Equal("INVALID_USER", change("bad", "secret", "errorCode"));
            // On success the service answers with a fresh authToken, which the next line checks
            // through Authenticate.
            string newToken = change(token, "secret", "authToken");
            Assert.Equal("true", Web.Value(Web.Form("Authenticate", "userName", _user, "authenticationToken", newToken), "Authenticated"));
            Assert.Equal("NO_ERROR", Login(_user, "changed", "errorCode"));
            // After the change the old password no longer logs in.
            Assert.Equal("INCORRECT_USER", Login(_user, "secret", "errorCode"));
        }

        [Fact]
        public void GetCustomersListsTheUsersOwnAndGrantedCustomers()
        {
            int granted = Web.NewCustomer();
            // This customer is never granted, so it must not show up in the list.
            Web.NewCustomer();
            Web.Grant(_user, granted);
            // Expects the user's own customer first, then the granted one.
            Assert.Equal(new[] { _customer.ToString(), granted.ToString() },
                Web.Values(Web.Form("GetCustomers", "userName", _user, "authenticationToken", Web.Hash("secret")), "CustomerId"));
            // A bad token yields no CustomerId elements at all, so Values returns an empty array.
            Assert.Empty(Web.Values(Web.Form("GetCustomers", "userName", _user, "authenticationToken", "bad"), "CustomerId"));
        }

        [Fact]
        public void SetCurrentCustomerTakesOnlyTheUsersCustomers()
        {
            int granted = Web.NewCustomer();
            int other = Web.NewCustomer();
            Web.Grant(_user, granted);
            Func<int, string> set = customer => Web.Value(Web.Form("SetCurrentCustomer", "userName", _user, "authenticationToken", Web.Hash("secret"), "newCustomerId", customer.ToString()), "boolean");
            Func<string> current = () => Web.Value(Web.Form("GetCurrentCustomer", "userName", _user, "authenticationToken", Web.Hash("secret")), "string");
            // Refusing a customer that was never granted must leave the current customer as it
            // was, as checked next.
            Assert.Equal("false", set(other));
            Assert.Equal(_customer.ToString(), current());
            Assert.Equal("true", set(granted));
            Assert.Equal(granted.ToString(), current());
        }
    }
}

/*
 * Hosts the application's "web" folder in a separate ASP.NET application domain, created on first
 * use. The static helpers build requests or SQL and pass them to the Web instance living in that
 * domain through _host. Request wraps the call in a PostedRequest, lets HttpRuntime process it and
 * returns the response text, which Form and Soap parse as XML. The data helpers insert customers,
 * users and grants with ids from one shared counter.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Xml.Linq;

namespace com.lordevan.Rows.Tests
{
    /// <summary>
    /// Serves src/ in-process as ASP.NET does (its Web.config pointed at the test database), for SOAP calls and form posts.
    /// </summary>
    public class Web : MarshalByRefObject
    {
        /// <summary>
        /// Lazy runs Start only once, on the first helper call that needs the host, and every later
        /// call reuses that host.
        /// </summary>
        private static readonly Lazy<Web> _host = new Lazy<Web>(Start);

        public static XDocument Form(string method, params string[] nameValues)
        {
            // Even positions are names, taken as they stand; odd positions are values,
            // URL-encoded. The Replace removes the "&" that Join puts between each name and its
            // value.
            string body = string.Join("&", nameValues.Select((v, i) => (i % 2 == 0) ? v + "=" : HttpUtility.UrlEncode(v) + "&").ToArray()).Replace("=&", "=");
            // The method name goes into the path info after the .asmx page, which is how a form
            // post picks the operation.
            return XDocument.Parse(_host.Value.Request("XInternetWebService.asmx", "/" + method, "", "application/x-www-form-urlencoded", body));
        }

        public static XDocument Soap(string method, string parameters)
        {
            // The parameters go into the envelope as raw XML, unescaped. The SOAPAction header is
            // the quoted service namespace plus the method name.
            return XDocument.Parse(_host.Value.Request("XInternetWebService.asmx", "", "", "text/xml; charset=utf-8",
                "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><" + method + " xmlns=\"http://www.lordevan.com/webservices\">"
                + parameters + "</" + method + "></soap:Body></soap:Envelope>", "\"http://www.lordevan.com/webservices/" + method + "\""));
        }

        public static string Get(string query)
        {
            // A null content type and body make PostedRequest send a GET.
            return _host.Value.Request("XInternetWebService.asmx", "", query, null, null);
        }

        /// <summary>
        /// The texts of the elements with that name in the answer.
        /// </summary>
        public static string[] Values(XDocument answer, string name)
        {
            // Matching on the local name ignores XML namespaces and finds elements at any depth.
            return answer.Descendants().Where(e => e.Name.LocalName == name).Select(e => e.Value).ToArray();
        }

        public static string Value(XDocument answer, string name)
        {
            // Null when the answer has no element of that name.
            return Values(answer, name).FirstOrDefault();
        }

        /// <summary>
        /// Runs SQL on the test database, inside the served application where its settings are.
        /// </summary>
        public static DataTable Sql(string sql, params object[] parameters)
        {
            // Parameters are name/value pairs in alternating order, as Grant and NewUser pass
            // them.
            return _host.Value.Query(sql, parameters);
        }

        /// <summary>
        /// Grants the user another customer.
        /// </summary>
        public static void Grant(string user, int customer)
        {
            Sql("INSERT INTO InetUserCustomers (UserId, CustomerId) VALUES (@UserId, @CustomerId)", "@UserId", user, "@CustomerId", customer);
        }

        public static string Hash(string text)
        {
            // Uses the application's own Utilities, so the result matches the hashes it stores.
            return new Utilities().Sha1Hash(text);
        }

        /// <summary>
        /// Shared by every test in the process; the first id handed out is 1001.
        /// </summary>
        private static int _lastId = 1000;

        public static int NewId()
        {
            // Interlocked keeps ids distinct when tests run at the same time.
            return System.Threading.Interlocked.Increment(ref _lastId);
        }

        /// <summary>
        /// A new customer's id.
        /// </summary>
        public static int NewCustomer()
        {
            int id = NewId();
            // Customer 1001 is named "Customer 1001".
            Sql("INSERT INTO Customers (CustomerId, Name) VALUES (@Id, @Name)", "@Id", id, "@Name", "Customer " + id);
            return id;
        }

        /// <summary>
        /// A new user "user{customer}" of a new customer, with the password "secret".
        /// </summary>
        public static string NewUser(out int customer)
        {
            customer = NewCustomer();
            // SelectedCustomerId starts out equal to the user's own customer.
            Sql("INSERT INTO InetUsers (UserId, Email, CustomerId, SelectedCustomerId, PasswordHash) VALUES (@UserId, @Email, @CustomerId, @CustomerId, @PasswordHash)",
                "@UserId", "user" + customer, "@Email", "user" + customer + "@example.com", "@CustomerId", customer, "@PasswordHash", Hash("secret"));
            return "user" + customer;
        }

        /// <summary>
        /// Runs inside the hosted domain, where the application's settings, and so the test
        /// connection string, apply.
        /// </summary>
        public DataTable Query(string sql, object[] parameters)
        {
            return new DataAccess().Query(sql, parameters);
        }

        public string Request(string page, string pathInfo, string query, string contentType, string body, string soapAction = null)
        {
            // HttpRuntime writes the response into this writer through the worker request.
            StringWriter output = new StringWriter();
            HttpRuntime.ProcessRequest(new PostedRequest(page, pathInfo, query, contentType, body, soapAction, output));
            return output.ToString();
        }

        private static Web Start()
        {
            // ASP.NET loads the host type's assembly from the application's bin folder, so every
            // DLL in the test output is copied there, overwriting older copies.
            string web = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "web");
            Directory.CreateDirectory(Path.Combine(web, "bin"));
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
            {
                File.Copy(file, Path.Combine(web, "bin", Path.GetFileName(file)), true);
            }
            string config = Path.Combine(web, "Web.config");
            // Points the connection string at the test database. If it has already been rewritten,
            // the Replace finds nothing and changes nothing.
            File.WriteAllText(config, File.ReadAllText(config).Replace("Database=Rows;", "Database=RowsTest;"));
            // Returns a proxy to a Web instance created in the new application domain.
            return (Web)ApplicationHost.CreateApplicationHost(typeof(Web), "/", web);
        }

        /// <summary>
        /// Adds the verb, path info, body and headers that SimpleWorkerRequest alone does not
        /// supply.
        /// </summary>
        private class PostedRequest : SimpleWorkerRequest
        {
            private readonly string _pathInfo, _contentType, _soapAction;
            private readonly byte[] _body;

            public PostedRequest(string page, string pathInfo, string query, string contentType, string body, string soapAction, TextWriter output) : base(page, query, output)
            {
                _pathInfo = pathInfo;
                _contentType = contentType;
                _soapAction = soapAction;
                _body = (body == null) ? null : Encoding.UTF8.GetBytes(body);
            }

            /// <summary>
            /// A request with a body is a POST, one without is a GET.
            /// </summary>
            public override string GetHttpVerbName() { return (_body == null) ? "GET" : "POST"; }
            public override string GetPathInfo() { return _pathInfo; }
            public override byte[] GetPreloadedEntityBody() { return _body; }
            /// <summary>
            /// The whole body is given up front, so the runtime reads nothing more.
            /// </summary>
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }
            /// <summary>
            /// SOAPAction is the only extra header supplied.
            /// </summary>
            public override string GetUnknownRequestHeader(string name) { return (name == "SOAPAction") ? _soapAction : null; }

            public override string GetKnownRequestHeader(int index)
            {
                if (index == HeaderContentType) return _contentType;
                // Content length is the UTF-8 byte count, not the character count, and null when
                // there is no body.
                if (index == HeaderContentLength) return _body?.Length.ToString();
                return null;
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Reflection;
using MySqlConnector;

namespace com.lordevan.Rows
{
    /// <summary>
    /// The Rows database: MariaDB through MySqlConnector, with the connection string "Rows" of Web.config.
    /// </summary>
    public class DataAccess
    {
        private readonly string _connectionString = ConfigurationManager.ConnectionStrings["Rows"].ConnectionString;

        /// <summary>
        /// Runs a stored procedure whose arguments come as T-SQL text ("@Type=5, @UserID='bob'"):
        /// they are set as user variables, which the procedure reads.
        /// </summary>
        public DataTable FetchGenericDataTableSP(string storedProcedure, string parameters, int timeoutMinutes, MySqlConnection connection)
        {
            MySqlConnection ownConnection = (connection == null) ? OpenConnection() : null;
            try
            {
                MySqlCommand command = new MySqlCommand("SET " + parameters + "; CALL " + storedProcedure + "()", connection ?? ownConnection);
                command.CommandTimeout = timeoutMinutes * 60;
                return Read(command);
            }
            finally
            {
                ownConnection?.Dispose();
            }
        }

        public string TestConnection()
        {
            return Query("SELECT VERSION()").Rows[0][0].ToString();
        }

        /// <summary>
        /// The city grid offset in minutes.
        /// </summary>
        public int GetCorrectOffset()
        {
            return Convert.ToInt32(Query("SELECT CityGridOffset FROM DispatchConfiguration").Rows[0][0]);
        }

        public double GetRemoteOrderId(double orderId)
        {
            DataTable orders = Query("SELECT RemoteOrderId FROM Orders WHERE OrderId = @OrderId", "@OrderId", orderId);
            if (orders.Rows.Count == 0)
            {
                throw new SyradexException("Order " + orderId + " does not exist.");
            }
            return Convert.ToDouble(orders.Rows[0][0]);
        }

        /// <summary>
        /// The id of the order type with that description; 0 if none.
        /// </summary>
        public long LookupOrderTypeTranslation(string orderType)
        {
            DataTable types = Query("SELECT OrderTypeId FROM OrderTypes WHERE Description = @Description", "@Description", orderType);
            return (types.Rows.Count == 0) ? 0 : Convert.ToInt64(types.Rows[0][0]);
        }

        public void SaveErrorAudit(string data, long customerId, DateTime date, int processed, int errors, string source, string hostAddress)
        {
            Insert("ErrorAudit", "@Data", data, "@CustomerId", customerId, "@AuditDate", date, "@Processed", processed, "@Errors", errors, "@Source", source, "@HostAddress", hostAddress);
        }

        public bool AddInetUser(string userId, string name, string email, string phone, int customerId, string password)
        {
            try
            {
                Insert("InetUsers", "@UserId", userId, "@Name", name, "@Email", email, "@Phone", phone, "@CustomerId", customerId, "@SelectedCustomerId", customerId, "@PasswordHash", new Utilities().Sha1Hash(password));
                return true;
            }
            catch (MySqlException ex) when (ex.ErrorCode == MySqlErrorCode.DuplicateKeyEntry)
            {
                // the service tells these two apart by SQL Server's wording
                throw new SyradexException("Violation of PRIMARY KEY constraint 'PK_InetUsers'. Cannot insert duplicate key.", ex);
            }
            catch (MySqlException ex) when (ex.ErrorCode == MySqlErrorCode.NoReferencedRow2)
            {
                throw new SyradexException("The INSERT statement conflicted with the FOREIGN KEY constraint 'FK_InetUsers_Customers'.", ex);
            }
        }

        /// <summary>
        /// Stores the new password's hash and returns the user's new session token.
        /// </summary>
        public string ChangePassword(UserProfile profile, string currentPassword, string newPassword)
        {
            if (string.IsNullOrEmpty(profile.AuthenticationToken))
            {
                throw new AuthenticationFailedException("The user is not signed in.");
            }
            Utilities utilities = new Utilities();
            if (string.IsNullOrEmpty(new UserProfile(profile.UserName, utilities.Sha1Hash(currentPassword)).AuthenticationToken))
            {
                throw new InvalidPermissionException("The current password of '" + profile.UserName + "' is incorrect.");
            }
            string newHash = utilities.Sha1Hash(newPassword);
            Execute("UPDATE InetUsers SET PasswordHash = @PasswordHash WHERE UserId = @UserId", "@PasswordHash", newHash, "@UserId", profile.UserName);
            return new UserProfile(profile.UserName, newHash).AuthenticationToken;
        }

        /// <summary>
        /// Runs SQL whose values come as name/value pairs ("@OrderId", 5, ...) and returns its first result.
        /// </summary>
        internal DataTable Query(string sql, params object[] parameters)
        {
            using (MySqlConnection connection = OpenConnection())
            {
                return Read(Command(connection, sql, parameters));
            }
        }

        /// <summary>
        /// Runs SQL with name/value pairs and returns the number of rows it matched.
        /// </summary>
        internal int Execute(string sql, params object[] parameters)
        {
            using (MySqlConnection connection = OpenConnection())
            {
                return Command(connection, sql, parameters).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Inserts one row into table from name/value pairs whose names are its columns; returns the new id.
        /// </summary>
        internal long Insert(string table, params object[] parameters)
        {
            string[] names = parameters.Where((p, i) => i % 2 == 0).Cast<string>().ToArray();
            return Convert.ToInt64(Query("INSERT INTO " + table + " (" + string.Join(", ", names.Select(n => n.Substring(1))) + ") VALUES (" + string.Join(", ", names) + "); SELECT LAST_INSERT_ID()", parameters).Rows[0][0]);
        }

        /// <summary>
        /// Adds an item a row of the query's result to list, with the properties named as its columns.
        /// </summary>
        internal void Load<T>(List<T> list, string sql, params object[] parameters) where T : new()
        {
            foreach (DataRow row in Query(sql, parameters).Rows)
            {
                list.Add(Fill(new T(), row));
            }
        }

        /// <summary>
        /// Sets the properties of target named as the row's columns; NULL leaves them as they are.
        /// </summary>
        internal static T Fill<T>(T target, DataRow row)
        {
            foreach (DataColumn column in row.Table.Columns)
            {
                PropertyInfo property = typeof(T).GetProperty(column.ColumnName);
                if (property != null && row[column] != DBNull.Value)
                {
                    property.SetValue(target, Convert.ChangeType(row[column], property.PropertyType));
                }
            }
            return target;
        }

        private MySqlConnection OpenConnection()
        {
            MySqlConnection connection = new MySqlConnection(_connectionString);
            connection.Open();
            return connection;
        }

        private static MySqlCommand Command(MySqlConnection connection, string sql, object[] parameters)
        {
            MySqlCommand command = new MySqlCommand(sql, connection);
            for (int i = 0; i < parameters.Length; i += 2)
            {
                command.Parameters.AddWithValue((string)parameters[i], parameters[i + 1] ?? DBNull.Value);
            }
            return command;
        }

        private static DataTable Read(MySqlCommand command)
        {
            DataTable table = new DataTable();
            new MySqlDataAdapter(command).Fill(table);
            return table;
        }
    }
}

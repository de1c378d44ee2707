/*
 * Loads the stage columns of one order row into properties and writes them all back in one UPDATE.
 * The static column list drives both the SELECT and the UPDATE. Each name must match a property
 * exactly, because Commit reads the values by reflection. When no row matches, the properties keep
 * their defaults (DateTime.MinValue, null, false), and Commit then updates no row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace com.lordevan.Rows
{
    /// <summary>
    /// The stages an order has reached, read from and written back to its row.
    /// </summary>
    public class OrderStatus
    {
        /// <summary>
        /// These names are concatenated into the SQL, so only this fixed list may supply them; its
        /// 13 columns give 13 placeholder pairs in Commit.
        /// </summary>
        private static readonly string[] _columns = { "AtDestination", "AtOrigin", "Confirmed", "Delivered", "PickedUp", "ProofOfDeliveryComments",
            "ProofOfDeliveryName", "Received", "ReceivedAtDock", "Rejected", "ScannedAtDestination", "ScannedAtOrigin", "VerifiedForBilling" };
        private readonly double _orderId;

        public OrderStatus(double orderId)
        {
            _orderId = orderId;
            foreach (DataRow row in new DataAccess().Query("SELECT " + string.Join(", ", _columns) + " FROM Orders WHERE OrderId = @OrderId", "@OrderId", orderId).Rows)
            {
                DataAccess.Fill(this, row);
            }
        }

        public DateTime AtDestination { get; set; }
        public DateTime AtOrigin { get; set; }
        public DateTime Confirmed { get; set; }
        public DateTime Delivered { get; set; }
        public DateTime PickedUp { get; set; }
        public string ProofOfDeliveryComments { get; set; }
        public string ProofOfDeliveryName { get; set; }
        public DateTime Received { get; set; }
        public DateTime ReceivedAtDock { get; set; }
        public DateTime Rejected { get; set; }
        public bool ScannedAtDestination { get; set; }
        public bool ScannedAtOrigin { get; set; }
        public DateTime VerifiedForBilling { get; set; }

        /// <summary>
        /// Writes the stages back, a stage never reached (DateTime.MinValue) as NULL; true when the order exists.
        /// </summary>
        public bool Commit()
        {
            // Parameters go as alternating name, value pairs: @OrderId first, then one pair per
            // column, 28 entries in all.
            List<object> values = new List<object> { "@OrderId", _orderId };
            foreach (string column in _columns)
            {
                // GetProperty returns null for a column without a matching property, and the call
                // would then throw here.
                object value = GetType().GetProperty(column).GetValue(this);
                values.Add("@" + column);
                // Only a boxed DateTime equal to MinValue matches; strings and bools pass through
                // unchanged.
                values.Add(DateTime.MinValue.Equals(value) ? null : value);
            }
            return new DataAccess().Execute("UPDATE Orders SET " + string.Join(", ", _columns.Select(c => c + " = @" + c)) + " WHERE OrderId = @OrderId", values.ToArray()) > 0;
        }
    }
}

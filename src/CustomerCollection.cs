using System.Collections.Generic;

namespace com.lordevan.Rows
{
    public class CustomerCollection : List<Customer>
    {
        /// <summary>
        /// The customer with that id; null when absent.
        /// </summary>
        public Customer this[string customerId]
        {
            get { return Find(c => c.CustomerId == customerId); }
        }
    }
}

/*
 * A plain list of OrderType rows with no added members.
 */
using System.Collections.Generic;

namespace com.lordevan.Rows
{
    public class OrderTypeCollection : List<OrderType>
    {
    }
}

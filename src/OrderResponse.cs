/*
 * Holds the id that the Orders insert returned for a placed order.
 */
namespace com.lordevan.Rows
{
    public class OrderResponse
    {
        public long OrderId { get; set; }
    }
}

/*
 * Row shape of an order type, tied to its service type by id.
 */
namespace com.lordevan.Rows
{
    public class OrderType
    {
        public long OrderTypeId { get; set; }

        public string Description { get; set; }

        public long ServiceTypeId { get; set; }
    }
}

/*
 * Row shape of a service type: its id and description.
 */
namespace com.lordevan.Rows
{
    public class ServiceType
    {
        public long ServiceTypeId { get; set; }

        public string Description { get; set; }
    }
}

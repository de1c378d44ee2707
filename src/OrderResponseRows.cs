namespace com.lordevan.Rows
{
    /// <summary>
    /// The answer to placing an order: Errors when it was refused, else OrderResponse.
    /// </summary>
    public class OrderResponseRows
    {
        public ErrorMessage Errors { get; set; }

        public OrderResponse OrderResponse { get; set; }
    }
}

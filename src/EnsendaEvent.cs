using System;

namespace com.lordevan.Rows
{
    /// <summary>
    /// One shipment event of the courier network: the stage (named as in OrderStatus) an order reached, and when;
    /// a delivery also names the signer.
    /// </summary>
    public class EnsendaEvent
    {
        public double OrderId { get; set; }

        public string Stage { get; set; }

        public DateTime Time { get; set; }

        public string Signer { get; set; }

        public string Comments { get; set; }
    }
}

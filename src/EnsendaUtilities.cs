/*
 * Applies courier-network events to orders and returns a text report with one line per event. Each
 * event's Stage is looked up by reflection as a DateTime property of OrderStatus. That property is
 * set to the event time on an OrderStatus loaded for the order, which is then committed. Signer
 * and comments overwrite the stored proof-of-delivery values only when they are given.
 */
using System;
using System.Reflection;
using System.Text;

namespace com.lordevan.Rows
{
    public class EnsendaUtilities
    {
        /// <summary>
        /// Applies each event to its order; returns a line an event saying whether it was applied.
        /// </summary>
        public string ProcessEnsendaTransactions(EnsendaTransaction transaction)
        {
            StringBuilder result = new StringBuilder();
            foreach (EnsendaEvent shipmentEvent in transaction.Events)
            {
                // The ?? "" keeps GetProperty from receiving null. An empty name matches no
                // property, so a missing Stage is reported as unknown.
                PropertyInfo stage = typeof(OrderStatus).GetProperty(shipmentEvent.Stage ?? "");
                // The type check stops a stage that names a non-DateTime property from being set
                // to a time.
                if (stage == null || stage.PropertyType != typeof(DateTime))
                {
                    result.AppendLine("Order " + shipmentEvent.OrderId + ": unknown stage '" + shipmentEvent.Stage + "'.");
                    continue;
                }
                OrderStatus orderStatus = new OrderStatus(shipmentEvent.OrderId);
                stage.SetValue(orderStatus, shipmentEvent.Time);
                orderStatus.ProofOfDeliveryName = shipmentEvent.Signer ?? orderStatus.ProofOfDeliveryName;
                orderStatus.ProofOfDeliveryComments = shipmentEvent.Comments ?? orderStatus.ProofOfDeliveryComments;
                // A false Commit is reported as an unknown order, and the loop goes on to the next
                // event.
                result.AppendLine("Order " + shipmentEvent.OrderId + (orderStatus.Commit() ? ": " + shipmentEvent.Stage + " applied." : ": unknown order, not applied."));
            }
            return result.ToString();
        }
    }
}

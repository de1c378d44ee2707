/*
 * Pairs a procedure id with a description. The parameterless constructor leaves ProcedureId at 0
 * and Description null.
 */
namespace com.lordevan.Rows
{
    public class CustomShippingLabel
    {
        public CustomShippingLabel()
        {
        }

        public CustomShippingLabel(int procedureId, string description)
        {
            ProcedureId = procedureId;
            Description = description;
        }

        public int ProcedureId { get; set; }

        public string Description { get; set; }
    }
}

/*
 * Holds one parcel's customer ids, two customer references, a comment and a reference text, with
 * height, width, length and weight as whole numbers.
 */
namespace com.lordevan.Rows
{
    public class Parcel
    {
        public string CustomerMasterParcelId { get; set; }

        public string CustomerParcelId { get; set; }

        public string CustomerReference1 { get; set; }

        public string CustomerReference2 { get; set; }

        public string Comment { get; set; }

        public int Height { get; set; }

        public int Width { get; set; }

        public int Length { get; set; }

        public int Weight { get; set; }

        public string Reference { get; set; }
    }
}

namespace com.lordevan.Rows
{
    /// <summary>
    /// A parcel of an OrderSoap, named as the XML of the call.
    /// </summary>
    public class OrderSoapParcel
    {
        public string customerMasterParcelId;
        public string customerParcelId;
        public string customerReference1;
        public string customerReference2;
        public string comment;
        public int height;
        public int width;
        public int length;
        public int weight;
        public string reference;
    }
}

/*
 * Holds an order status update as a plain property bag that XmlSerializer can write and read, with
 * each public property mapped to a lower-camel-case XML element. No property checks or derives
 * anything: every getter and setter passes straight through to its backing field, so the XML
 * carries exactly what a caller set.
 */
using System;
using System.Xml.Serialization;

namespace com.lordevan.Rows
{
    [Serializable()]
    public class UpdateOrderStatusRequest
    {
        /// <summary>
        /// The DateTime fields cannot be null, so a timestamp that is never set stays
        /// DateTime.MinValue and is still written as an element. A reader cannot tell an unset
        /// stage from one set to that minimum.
        /// </summary>
        private DateTime _AtDestination;
        private DateTime _AtOrigin;
        private DateTime _Confirmed;
        private DateTime _Delivered;
        /// <summary>
        /// Order id is held as a double, so ids above 2^53 (9007199254740992) no longer keep every
        /// integer exactly.
        /// </summary>
        private double _OrderId;
        private DateTime _PickedUp;
        /// <summary>
        /// These string fields start null, and XmlSerializer leaves out an element whose string is
        /// null. The podComments and podName elements are therefore absent until a value is set.
        /// </summary>
        private string _ProofOfDeliveryComments;
        private string _ProofOfDeliveryName;
        private DateTime _Received;
        private DateTime _ReceivedAtDock;
        private DateTime _Rejected;
        private bool _ScannedAtDestination;
        private bool _ScannedAtOrigin;
        /// <summary>
        /// Starting as an empty string rather than null means the validationKey element is always
        /// written, as an empty element when no key is set.
        /// </summary>
        private string _ValidationKey = "";
        private DateTime _VerifiedForBilling;

        [XmlElement(ElementName = "atDestination")]
        public DateTime AtDestination
        {
            get { return _AtDestination; }
            set { _AtDestination = value; }
        }

        [XmlElement(ElementName = "atOrigin")]
        public DateTime AtOrigin
        {
            get { return _AtOrigin; }
            set { _AtOrigin = value; }
        }

        [XmlElement(ElementName = "confirmed")]
        public DateTime Confirmed
        {
            get { return _Confirmed; }
            set { _Confirmed = value; }
        }

        [XmlElement(ElementName = "delivered")]
        public DateTime Delivered
        {
            get { return _Delivered; }
            set { _Delivered = value; }
        }

        [XmlElement(ElementName = "orderId")]
        public double OrderId
        {
            get { return _OrderId; }
            set { _OrderId = value; }
        }

        [XmlElement(ElementName ="pickedUp")]
        public DateTime PickedUp
        {
            get { return _PickedUp; }
            set { _PickedUp = value; }
        }

        /// <summary>
        /// The element name podComments differs from the property name, so the XML must use
        /// podComments.
        /// </summary>
        [XmlElement(ElementName = "podComments")]
        public string ProofOfDeliveryComments
        {
            get { return _ProofOfDeliveryComments; }
            set { _ProofOfDeliveryComments = value; }
        }

        [XmlElement(ElementName = "podName")]
        public string ProofOfDeliveryName
        {
            get { return _ProofOfDeliveryName; }
            set { _ProofOfDeliveryName = value; }
        }

        [XmlElement(ElementName = "received")]
        public DateTime Received
        {
            get { return _Received; }
            set { _Received = value; }
        }


        [XmlElement(ElementName = "receivedAtDock")]
        public DateTime ReceivedAtDock
        {
            get { return _ReceivedAtDock; }
            set { _ReceivedAtDock = value; }
        }

        [XmlElement(ElementName = "rejected")]
        public DateTime Rejected
        {
            get { return _Rejected; }
            set { _Rejected = value; }
        }


        /// <summary>
        /// The bools default to false, so both scanned elements always appear, with false when
        /// unset.
        /// </summary>
        [XmlElement(ElementName = "scannedAtDestination")]
        public bool ScannedAtDestination
        {
            get { return _ScannedAtDestination; }
            set { _ScannedAtDestination = value; }
        }

        [XmlElement(ElementName = "scannedAtOrigin")]
        public bool ScannedAtOrigin
        {
            get { return _ScannedAtOrigin; }
            set { _ScannedAtOrigin = value; }
        }

        [XmlElement(ElementName = "validationKey")]
        public string ValidationKey
        {
            get { return _ValidationKey; }
            set { _ValidationKey = value; }
        }


        /// <summary>
        /// VerifiedForBilling maps to the element name verified, so XML from elsewhere must use
        /// verified.
        /// </summary>
        [XmlElement(ElementName = "verified")]
        public DateTime VerifiedForBilling
        {
            get { return _VerifiedForBilling; }
            set { _VerifiedForBilling = value; }
        }


    }
}

/*
 * Each new instance reads SyradexId from a new DispatchConfiguration, the TrackingUrl app setting
 * and DataAccess.GetCorrectOffset, turning a missing TrackingUrl into empty text.
 */
using System.Configuration;

namespace com.lordevan.Rows
{
    /// <summary>
    /// The settings a client reads once: filled when constructed.
    /// </summary>
    public class ServerSettings
    {
        public ServerSettings()
        {
            SyradexId = new DispatchConfiguration().SyradexId;
            TrackingUrl = ConfigurationManager.AppSettings["TrackingUrl"] ?? "";
            CityGridOffset = new DataAccess().GetCorrectOffset();
        }

        public int SyradexId { get; set; }

        public string TrackingUrl { get; set; }

        public int CityGridOffset { get; set; }
    }
}

using System;

namespace com.lordevan.Rows
{
    /// <summary>
    /// The dispatch system's settings, from the one row of the DispatchConfiguration table.
    /// </summary>
    public class DispatchConfiguration
    {
        public DispatchConfiguration()
        {
            SyradexId = Convert.ToInt32(new DataAccess().Query("SELECT SyradexId FROM DispatchConfiguration").Rows[0][0]);
        }

        public int SyradexId { get; set; }
    }
}

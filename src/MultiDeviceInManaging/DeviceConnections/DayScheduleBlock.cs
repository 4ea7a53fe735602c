using System;
using System.Collections.Generic;

namespace DeviceConnections
{
    /// <summary>
    /// One access period of a day: from StartHour to StopHour
    /// </summary>
    public class DayScheduleBlock
    {
        /// <summary>
        /// Only Hour and Minute are read when a schedule is sent to the device; the date part is
        /// ignored.
        /// </summary>
        public DateTime StartHour { get; set; }
        public DateTime StopHour { get; set; }
    }

    /// <summary>
    /// The access periods of one day of the week
    /// </summary>
    public class DayScheduleBlockCollection : List<DayScheduleBlock>
    {
    }
}

/*
 * Holds a channel's entrance and exit points. HasBLE2EntranceExit returns false for a null or
 * empty list; otherwise it returns true when any entry's device has deviceType 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvmeZa.Object
{
    public class ChannelObj
    {
        public int? channelId { get; set; }
        public List<EntranceExitObj> entranceExit { get; set; }

        public bool HasBLE2EntranceExit()
        {
            if (entranceExit == null || entranceExit.Count == 0) return false;
            return entranceExit.Any(x => x.device.deviceType == 0);
        }

        public int level { get; set; }
    }
}

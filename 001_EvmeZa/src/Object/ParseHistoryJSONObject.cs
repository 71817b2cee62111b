/*
 * History query request: building ids, start and end dates, a view offset and a parking rate type.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace EvmeZa.Object
{
    public class ParseHistoryJSONObject
    {
        public List<int> listBuildingID { get; set; }
        public string startDate;
        public string endDate;
        public int viewLimitOffset;
        public string parkingRateType;
    }
}

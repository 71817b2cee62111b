/*
 * Request carrying an offset and a search name for paged building lookups.
 */
using System;
namespace EvmeZa.Object
{
    public class BuildingOffsetRequestObj
    {
        public int offset { get; set; }
        public string searchName {  get; set; }
    }
}

/*
 * Season pass states 0 to 5, matching UsedSeasonPassStatus value for value up to pending
 * terminate. This enum has no Undefined or Expired member.
 */
using System;

namespace EvmeZa.Object
{
    public enum SeasonPassStatus
    {
        Terminated = 0,
        Active = 1,                 // can be used      
        Pending_Approve = 2,
        Rejected = 3,
        Pending_Change_Card = 4,
        Pending_Terminate = 5,      //still can use
    }
}

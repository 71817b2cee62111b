/*
 * Holds the signed-in user's profile, session token, language, date and time format codes, and
 * login and notification flags as plain properties with no change notification or behaviour of its
 * own.
 */
using System;

using Newtonsoft.Json;

using EvmeZa.Constant;
using EvmeZa.SystemService;

namespace EvmeZa.Object
{
    public class User_Settings
    {
        public int userId { get; set; }
        public string firstname { get; set; }
        public string lastname { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public string email { get; set; }
        public string mobileId { get; set; }
        public string gender { get; set; }
        public string token { get; set; }
        public string language { get; set; }
        public int dateFormat { get; set; }
        public int timeFormat { get; set; }
        public string userFullName { get; set; }
        public bool isLoggedIn { get; set; }
        public bool isNotificationOn { get; set; }
        public string profilePhoto { get; set; }
    }
}

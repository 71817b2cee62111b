/*
 * Switches between the live and test servers. The first backdoor tap records the live setting
 * under ISDEFAULTLIVE, and login saves any changed setting under ISBACKDOOR_SIT. Clearing settings
 * restores the recorded default and removes both keys.
 */
using System.Collections.Generic;
using Xamarin.Essentials;

namespace EvmeZa.General
{
    public static class BackDoorHandler
    {
        public static void OnUserLoggedIn()
        {
            // Nothing is saved unless a backdoor tap has recorded a default first.
            if (Preferences.ContainsKey("ISDEFAULTLIVE"))
            {
                //Live not specified with Switch User (Backdoor) 
                if (SettingInfo.isLive != Preferences.Get("ISDEFAULTLIVE",true))
                {
                    Preferences.Set("ISBACKDOOR_SIT", SettingInfo.isLive);
                }
            }
        }

        public static void OnUserClearSetting()
        {
            if (Preferences.ContainsKey("ISBACKDOOR_SIT"))
            {
                //reset current value isLive
                Preferences.Remove("ISBACKDOOR_SIT");
                // ISDEFAULTLIVE is read here before it is removed below, so this order keeps the
                // recorded default. If no default was recorded, the value becomes true.
                SettingInfo.isLive = Preferences.Get("ISDEFAULTLIVE",true);
            }

            if (Preferences.ContainsKey("ISDEFAULTLIVE"))
            {
                Preferences.Remove("ISDEFAULTLIVE");
            }
        }

        public static void OnUserTapBackdoor()
        {
            // Only the first tap records a default, and later taps never overwrite it.
            if (!Preferences.ContainsKey("ISDEFAULTLIVE"))
            {
                Preferences.Set("ISDEFAULTLIVE", SettingInfo.isLive);
            }
        }
    }
}

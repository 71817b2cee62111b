/*
 * Models gate entrance and exit points, each with its device and a lock icon that can flash green
 * or red. SPGateEntranceExitGroup names and types a list for grouped display, and WidgetSPGateObj
 * bundles gates with building and lot names.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvmeZa.Constant;
using EvmeZa.SystemService;
using Xamarin.CommunityToolkit.ObjectModel;

namespace EvmeZa.Object
{
    public class EntranceExitObj : ObservableObject
    {
        public int entranceExitId { get; set; }
        public int type { get; set; }
        public int sequence { get; set; }
        public DeviceObj device { get; set; }
        public int sChannelId { get; set; }
        private string _ImgSource = ImageExt.Icon_Gray_Lock;
        public string ImgSource
        {
            get => _ImgSource;
            set => SetProperty(ref _ImgSource, value);
        }
        /// <summary>
        /// Returns at once while the flash runs on the thread pool: green for about one second,
        /// then gray. Calls overlap; for example, TurnGreen at 0 s and TurnRed at 0.5 s show red at
        /// 0.5 s but gray at 1 s, when the first delay ends.
        /// </summary>
        public void TurnGreen()
        {
            Task.Run(async () =>
            {
                try
                {
                    ImgSource = ImageExt.Icon_Green_Lock;
                    await Task.Delay(1000);
                    ImgSource = ImageExt.Icon_Gray_Lock;
                }
                catch
                {
                    //NOT YET INIT
                }
            });
        }

        /// <summary>
        /// Same timing as TurnGreen but with the red icon. Property changes are raised from a pool
        /// thread, and any exception inside the task is caught and dropped.
        /// </summary>
        public void TurnRed()
        {
            Task.Run(async () =>
            {
                try
                {
                    ImgSource = ImageExt.Icon_Red_Lock;
                    await Task.Delay(1000);
                    ImgSource = ImageExt.Icon_Gray_Lock;
                }
                catch
                {
                    //NOT YET INIT
                }
            });
        }
    }

    public class DeviceObj
    {
        public int deviceId { get; set; }
        public int serialNo { get; set; }
        public string model { get; set; }
        public string name { get; set; }
        public int deviceType { get; set; }
        public string ipAddress { get; set; }
        public string macAddress { get; set; }
        public string password { get; set; }
    }

    public class SPGateEntranceExitGroup : List<EntranceExitObj>
    {
        public string Name { get; set; }
        public int Type { get; set; }

        /// <summary>
        /// The base constructor copies entranceExits, so later changes to the source list are not
        /// seen here; a null source throws ArgumentNullException.
        /// </summary>
        public SPGateEntranceExitGroup(string name, int type, List<EntranceExitObj> entranceExits) : base(entranceExits)
        {
            Name = name;
            Type = type;
        }
    }

    public class WidgetSPGateObj
    {
        public string buildingName { get; set; }
        public string parkingLotName { get; set; }
        public bool IsShowSetupButton { get; set; }
        public List<EntranceExitObj> spGate { get; set; }
    }
}

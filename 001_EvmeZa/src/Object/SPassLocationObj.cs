/*
 * Season pass locations on sale: one building of an operator with the passes it sells. The server's
 * objects are the header rows of the purchase list; the page adds a row under a header for each
 * pass, carrying the pass's name and a buy command. The expand state changes while the header is
 * on screen, so it notifies along with its arrow image.
 */
using System.Collections.Generic;
using EvmeZa.Constant;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace EvmeZa.Object
{
    public class SPassLocationObj : ObservableObject
    {
        public int locationId { get; set; }
        public int buildingId { get; set; }
        public string buildingName { get; set; }
        public int companyId { get; set; }
        public string companyName { get; set; }
        public SPassGpsInfo gpsInfo { get; set; }
        public List<SPassLocationPassObj> seasonPass { get; set; }
        public ParkingSiteProfile parkingSiteProfile { get; set; }

        //only use in local
        /// <summary>
        /// Set on the rows the page adds for one pass; a header has none.
        /// </summary>
        public Command<SPassLocationObj> BtnBuyCommand { get; set; }
        public bool IsHeader => BtnBuyCommand == null;

        string _TitleText;
        /// <summary>
        /// The pass name on a pass row; a header shows its building name.
        /// </summary>
        public string TitleText
        {
            get => _TitleText ?? buildingName;
            set => _TitleText = value;
        }

        bool _IsExpand;
        public bool IsExpand
        {
            get => _IsExpand;
            set => SetProperty(ref _IsExpand, value, onChanged: () => OnPropertyChanged(nameof(ImgToggleExpand)));
        }
        public string ImgToggleExpand => IsExpand ? ImageExt.Icon_Grey_ArwUp : ImageExt.Icon_Grey_ArwDown;
    }

    public class SPassGpsInfo
    {
        public double latitude { get; set; }
        public double longitude { get; set; }
    }

    /// <summary>
    /// How to reach the management office of a parking site.
    /// </summary>
    public class ParkingSiteProfile
    {
        public string phone { get; set; }
        public string email { get; set; }
    }
}

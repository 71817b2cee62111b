/*
 * Runs a header view whose XAML binds its buttons, title and search field to this object's own
 * properties through x:Reference, so each setter raises OnPropertyChanged to refresh the view.
 * Setting a button type property decides that button's visibility and image through GetImageSrc,
 * and for the search kind it hooks ShowSearchBar onto that button's tap event. The XAML tap
 * handlers re-raise public events that the hosting page subscribes to. ShowSearchBar and
 * GridSearchBar_Tapped swap between the title bar grid and the search grid, and DismissSearchBar
 * closes the search from code.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EvmeZa.Constant;
using System.Threading.Tasks;

namespace EvmeZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HeaderBarView : GradientColorStack
    {
        /// <summary>
        /// The title text starts white, and its setter is private, so code outside this class
        /// cannot change it.
        /// </summary>
        private Color _textColor = Constant.ColorExt.white;
        /// <summary>
        /// All buttons start enabled. Turning one off sets its InputTransparent to true through the
        /// inverted converter, so taps pass through while the button stays shown.
        /// </summary>
        bool _IsLeftBtnEnabled = true, _IsRightBtnEnabled = true, _IsRightBtn1Enabled = true;
        string _LeftIcon, _RightIcon, _RightIcon1;
        /// <summary>
        /// The visibility flags start false, so each button stays hidden until its type is set to
        /// something other than None.
        /// </summary>
        bool _LeftIconVisible, _RightIconVisible, _RightIcon1Visible, _IsShowTitleDropDown, _IsUpdateWindowInset;
        
        /// <summary>
        /// Unlike the other properties, Title is bindable, so a page can bind it in XAML; OneWay
        /// means values flow only from the source into the header.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(HeaderBarView), defaultBindingMode: BindingMode.OneWay);
        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        /// <summary>
        /// Another name for Title, kept for pages that set the header text under this name.
        /// </summary>
        public string TitleText { get => Title; set => Title = value; }

        public Color TitleTextColor { get => _textColor; private set { _textColor = value; OnPropertyChanged(nameof(TitleTextColor)); } }

        public ImageButton LeftHeaderBtn => LeftHeaderIcon;

        public string LeftIcon { get => _LeftIcon; private set { _LeftIcon = value;  OnPropertyChanged(nameof(LeftIcon)); }  }

        public bool LeftIconVisible { get => _LeftIconVisible; set { _LeftIconVisible = value; OnPropertyChanged(nameof(LeftIconVisible)); } }

        public ImageButton RightHeaderBtn => RightHeaderIcon;

        public string RightIcon { get => _RightIcon; private set { _RightIcon = value; OnPropertyChanged(nameof(RightIcon)); }  }

        public string RightIcon1 { get => _RightIcon1; private set { _RightIcon1 = value; OnPropertyChanged(nameof(RightIcon1)); } }

        public bool RightIconVisible { get => _RightIconVisible; set { _RightIconVisible = value; OnPropertyChanged(nameof(RightIconVisible)); } }

        public bool RightIcon1Visible { get => _RightIcon1Visible; set { _RightIcon1Visible = value; OnPropertyChanged(nameof(RightIcon1Visible)); } }

        public bool IsLeftBtnEnabled { get => _IsLeftBtnEnabled; set { _IsLeftBtnEnabled = value; OnPropertyChanged(nameof(IsLeftBtnEnabled)); } }

        public bool IsRightBtnEnabled { get => _IsRightBtnEnabled; set { _IsRightBtnEnabled = value; OnPropertyChanged(nameof(IsRightBtnEnabled)); } }

        public bool IsRightBtn1Enabled { get => _IsRightBtn1Enabled; set { _IsRightBtn1Enabled = value; OnPropertyChanged(nameof(IsRightBtn1Enabled)); } }

        public bool IsShowTitleDropDown { get => _IsShowTitleDropDown; set { _IsShowTitleDropDown = value; OnPropertyChanged(nameof(IsShowTitleDropDown)); } }

        public bool IsUpdateWindowInset { get => _IsUpdateWindowInset; set { _IsUpdateWindowInset = value; OnPropertyChanged(nameof(IsUpdateWindowInset)); } }

        /// <summary>
        /// Each type setter reruns its setup method on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        HeaderButtonEnum _LeftButtonType, _RightButtonType, _RightButton1Type;

        public HeaderButtonEnum LeftButtonType { get => _LeftButtonType; set { _LeftButtonType = value; SetupLeftIcon(); } }
        public HeaderButtonEnum RightButtonType { get => _RightButtonType; set { _RightButtonType = value; SetupRightIcon(); } }
        public HeaderButtonEnum RightButton1Type { get => _RightButton1Type; set { _RightButton1Type = value; SetupRightIcon1(); } }

        public event EventHandler OnLeftBtnTapped, OnRightBtnTapped, OnRightBtn1Tapped, OnTitleTapped, OnSearchBarDismiss;

        public HeaderBarView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// With None the button is hidden, but LeftIcon keeps its old image. The search hook is
        /// added for SearchIcon and removed for any other type, so switching from SearchIcon to
        /// BackIcon stops taps from opening the search field; removing a handler that was never
        /// added does nothing.
        /// </summary>
        private void SetupLeftIcon()
        {
            LeftIconVisible = LeftButtonType != HeaderButtonEnum.None;

            if (LeftIconVisible)
                LeftIcon = GetImageSrc(LeftButtonType);

            OnLeftBtnTapped -= ShowSearchBar;
            if (LeftButtonType == HeaderButtonEnum.SearchIcon)
                OnLeftBtnTapped += ShowSearchBar;
            else
                OnLeftBtnTapped -= ShowSearchBar;
        }

        private void SetupRightIcon()
        {
            RightIconVisible = RightButtonType != HeaderButtonEnum.None;

            if (RightIconVisible)
                RightIcon = GetImageSrc(RightButtonType);

            OnRightBtnTapped -= ShowSearchBar;
            if (RightButtonType == HeaderButtonEnum.SearchIcon)
                OnRightBtnTapped += ShowSearchBar;
            else
                OnRightBtnTapped -= ShowSearchBar;
        }

        /// <summary>
        /// Follows the visibility and image steps of SetupRightIcon for the second right button,
        /// which sits to the left of RightHeaderIcon in the XAML row.
        /// </summary>
        private void SetupRightIcon1()
        {
            RightIcon1Visible = RightButton1Type != HeaderButtonEnum.None;

            if (RightIcon1Visible)
                RightIcon1 = GetImageSrc(RightButton1Type);

            OnRightBtn1Tapped -= ShowSearchBar;
            if (RightButton1Type == HeaderButtonEnum.SearchIcon)
                OnRightBtn1Tapped += ShowSearchBar;
        }

        /// <summary>
        /// Maps a button kind to an ImageExt image constant; None and any kind not listed return
        /// null.
        /// </summary>
        private string GetImageSrc(HeaderButtonEnum ButtonEnum)
        {
            switch (ButtonEnum)
            {
                case HeaderButtonEnum.None:
                    return null;
                case HeaderButtonEnum.MenuIcon:
                    return ImageExt.Icon_Header_Menu;
                case HeaderButtonEnum.CloseIcon:
                    return ImageExt.Icon_Header_Close;
                case HeaderButtonEnum.BackIcon:
                    return ImageExt.Icon_Header_Back;
                case HeaderButtonEnum.TickIcon:
                    return ImageExt.Icon_Header_Tick;
                case HeaderButtonEnum.SearchIcon:
                    return ImageExt.Icon_Header_Search;
                case HeaderButtonEnum.PostIcon:
                    return ImageExt.Icon_Header_Post;
                case HeaderButtonEnum.AddIcon:
                    return ImageExt.Icon_Header_Add;
                case HeaderButtonEnum.FilterIcon:
                    return ImageExt.Icon_Header_Filter;
                case HeaderButtonEnum.EditIcon:
                    return ImageExt.Icon_Edit_White;
                case HeaderButtonEnum.DownloadIcon:
                    return ImageExt.Icon_Download;
                case HeaderButtonEnum.ListIcon:
                    return ImageExt.Icon_Header_List;
                case HeaderButtonEnum.MapIcon:
                    return ImageExt.Icon_Header_Map;
                case HeaderButtonEnum.GateIcon:
                    return ImageExt.Icon_Header_Barrier;
                case HeaderButtonEnum.InfoIcon:
                    return ImageExt.Icon_Info;
                case HeaderButtonEnum.BlockIcon:
                    return ImageExt.Icon_Block_View;
                case HeaderButtonEnum.GrayBackIcon:
                    return ImageExt.Icon_Header_Gray_Back;
                case HeaderButtonEnum.AddBtn:
                    return ImageExt.Icon_Header_Add;
                case HeaderButtonEnum.EditBtn:
                    return ImageExt.Icon_Edit_White;
                case HeaderButtonEnum.CancelImg:
                case HeaderButtonEnum.EditLblCancel:
                    return ImageExt.Icon_Header_Close;
                case HeaderButtonEnum.DoneLbl:
                    return ImageExt.Icon_Header_Tick;
            }

            return null;
        }

        /// <summary>
        /// This handler and the three below re-raise the public events with this view as sender,
        /// not the tapped control; with no subscriber, a tap does nothing.
        /// </summary>
        private void LeftHeaderIcon_Clicked(object sender, EventArgs e)
        {
            OnLeftBtnTapped?.Invoke(this, EventArgs.Empty);
        }

        private void RightBtn_Tapped(object s, EventArgs e)
        {
            OnRightBtnTapped?.Invoke(this, EventArgs.Empty);
        }

        private void RightBtn1_Tapped(object s, EventArgs e)
        {
            OnRightBtn1Tapped?.Invoke(this, EventArgs.Empty);
        }

        void LabelTitle_Tapped(object sender, EventArgs e)
        {
            OnTitleTapped?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Guarded by the search grid's visibility, so a call while the search is already open does
        /// nothing. It focuses EntrySearch only after a 100 ms pause that follows the visibility
        /// swap.
        /// </summary>
        private async void ShowSearchBar(object sender, EventArgs e)
        {
            if(!GridSearchBar.IsVisible)
            {
                ViewBar.IsVisible = false;
                GridSearchBar.IsVisible = true;
                await Task.Delay(100);
                EntrySearch.Focus();
            }
        }

        /// <summary>
        /// It clears and unfocuses the entry before swapping the grids back, then raises
        /// OnSearchBarDismiss with the incoming sender, which is null when reached from
        /// DismissSearchBar. If the search grid is already hidden, no event fires.
        /// </summary>
        private void GridSearchBar_Tapped(object sender, EventArgs e)
        {
            if (GridSearchBar.IsVisible)
            {
                EntrySearch.Text = "";
                EntrySearch.Unfocus();
                GridSearchBar.IsVisible = false;
                ViewBar.IsVisible = true;
                OnSearchBarDismiss?.Invoke(sender, EventArgs.Empty);
            }
        }

        public void DismissSearchBar()
        {
            GridSearchBar_Tapped(null, EventArgs.Empty);
        }

        /// <summary>
        /// On Android only, it removes every effect on this view, not just the safe-area one, and
        /// adds a fresh ISafeAreaTopEffect in place of the one the XAML attaches.
        /// </summary>
        public void ReAttachInsets()
        {
            if (CommonService.IsAndroid)
            {
                Effects.Clear();
                Effects.Add(new ISafeAreaTopEffect());
            }
        }
    }
}

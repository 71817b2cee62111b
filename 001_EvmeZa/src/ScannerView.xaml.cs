/*
 * Code-behind for the scanning page. The constructor stores the title, hint, scan callback and
 * optional close action, then sizes the target frame. Appearing turns the camera scanner on, and
 * the first detection stops it and hands the text to the callback. Disappearing clears both
 * callbacks and stops scanning.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace EvmeZa
{
    public partial class ScannerView : ContentPage
    {
        string TitleText, DescText;
        Action CloseAction;
        Action<string> OnScanned;
        Action SavedCloseAction;
        Action<string> SavedOnScanned;


        public ScannerView(string title, Action<string> scannedAction, string desc = null, Action BackBtnClicked = null)
        {
            this.TitleText = title;
            this.DescText = desc;
            this.CloseAction = BackBtnClicked;
            this.OnScanned = scannedAction;
            this.SavedCloseAction = BackBtnClicked;
            this.SavedOnScanned = scannedAction;
            InitializeComponent();
            SetupUI();
        }

        protected override bool OnBackButtonPressed(){
            BtnBack_Clicked(null, null);
            // Returning true stops the system from popping the page itself, so the back handler
            // alone decides.
            return true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            CloseAction = SavedCloseAction;
            OnScanned = SavedOnScanned;
            startScanner();
        }

        protected override void OnDisappearing()
        {
            // With both callbacks cleared, a detection or back tap after the page leaves invokes
            // nothing.
            CloseAction = null;
            OnScanned = null;
            stopScanning();
            base.OnDisappearing();
        }

        void startScanner(){
            GridOverlay.IsVisible = true;
            CamScanner.IsScanning = true;
            CamScanner.IsCapturing = true;
        }

        public void stopScanning()
        {
            CamScanner.IsScanning = false;
            CamScanner.IsCapturing = false;
        }

        async void BtnBack_Clicked(System.Object sender, System.EventArgs e) {
            if (CloseAction == null)
            {
                await Navigation.PopAsync();
            }
            else
            {
                CloseAction?.Invoke();
            }
        }

        void SetupUI()
        {
            // The frame is three fifths of the screen width and square because the column matches,
            // e.g. width 400 gives 240.
            double HeightOfFrame = EvmeZa.CommonService.GetScreenWidth() / 5f * 3f;
            GridScannerFrame.HeightRequest = HeightOfFrame;
            ScannerFrameColumn.Width = HeightOfFrame;
            lblScannerDesc.Text = DescText;
            HeaderBar.Title = TitleText;
        }

        /// <summary>
        /// Set once and never reset, so if several detections arrive before scanning stops, or the
        /// page reappears, later results are ignored.
        /// </summary>
        bool hasResult = false;
        void CamScanner_OnDetected(System.Object sender, string e)
        {
            if(hasResult==false){
                hasResult = true;
                this.stopScanning();
                this.OnScanned?.Invoke(e);            
            }
        }
    }
}

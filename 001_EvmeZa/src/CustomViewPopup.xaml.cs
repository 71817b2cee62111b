/*
 * Hosts a popup page with a title and a body that the caller fills, either through ContentLayout
 * or by passing a list of views. Show applies the title and views, then pushes the page onto the
 * popup stack; Dismiss and the close button pop it off again.
 */
using System;
using System.Collections.Generic;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using EvmeZa.Constant;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa
{
    public partial class CustomViewPopup : PopupPage
    {
        public StackLayout ContentLayout { get { return StackContent; } }
        private string titleText;
        private List<ContentView> layContent = null;

        public CustomViewPopup(string title, bool closeOnOutsideClick = true)
        {
            titleText = title;
            CloseWhenBackgroundIsClicked = closeOnOutsideClick;
            InitializeComponent();
        }

        public CustomViewPopup(string title, List<ContentView> views, bool closeOnOutsideClick = true)
        {
            titleText = title;
            layContent = views;
            CloseWhenBackgroundIsClicked = closeOnOutsideClick;
            InitializeComponent();
        }

        public async void Dismiss()
        {
            // PopAsync removes the topmost popup, which is this page when it was the last one
            // pushed.
            await PopupNavigation.Instance.PopAsync();
        }

        public async void Show()
        {
            SetupPopup();
            await PopupNavigation.Instance.PushAsync(this);
        }

        /// <summary>
        /// Runs from Show, not from the constructor. A null title hides the whole header, while an
        /// empty string keeps the header with blank text.
        /// </summary>
        private void SetupPopup()
        {
            StackHeader.IsVisible = (titleText == null) ? false : true;
            lblPopupHeader.Text = (titleText == null) ? "" : titleText;

            if (layContent != null && layContent.Count > 0)
            {
                foreach (var view in layContent)
                {
                    StackContent.Children.Add(view);
                }
            }
        }

        public void SetMargin(Thickness margin)
        {
            stackContainer.Margin = margin;
        }

        private void CloseButton_Clicked(object sender, EventArgs e)
        {
            Dismiss();
        }
    }
}

/*
 * Loads a URL into a web view under a header titled from a resource key, showing the loader while
 * navigation runs. Each appearance pops the page when offline; otherwise it loads the URL.
 */
using System;
using System.Linq;
using EvmeZa.Object;
using EvmeZa.SystemService;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvmeZa.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebViewPage : ContentPage
    {
        private string URL = "";

        public WebViewPage (string url, string titleTextKey)
		{
            URL = url;
            InitializeComponent ();

            // Indexer path syntax makes the title ResourceLoader.Instance[titleTextKey].
            HeaderBar.SetBinding(HeaderBarView.TitleProperty, new Binding { Path = "[" + titleTextKey + "]", Source = ResourceLoader.Instance });

            this.GridMain.InitLoader();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (!CommonService.IsOnline)
            {
                Navigation.PopAsync();
                return;
            }

            // Setting the source here, not in the constructor, lets the offline check run first.
            webView.Source = URL;
        }

        private void webView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            GridMain.IsLoading = true;
        }

        private void webView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            GridMain.IsLoading = false;
        }

        private void HeaderBar_OnLeftBtnTapped(object sender, EventArgs e)
        {
            // Checks only that some WebViewPage is on the stack, not that it is on top.
            if (Navigation.NavigationStack.Any(x => x.GetType() == typeof(WebViewPage)))
            {
                Navigation.PopAsync();
            }
        }
    }
}

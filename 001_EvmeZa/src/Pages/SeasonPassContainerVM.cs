/*
 * A view model that swaps one content slot between two tab views, an application view and a pass
 * view, according to a boolean tab flag. InitSeasonPassView builds both views around the shared
 * containerPage and then selects one, and every later flag change reselects a view and fires its
 * hooks. containerPage must be set before either call.
 */
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using EvmeZa.Pages.MyPass;

namespace EvmeZa.Pages
{
    public class SeasonPassContainerVM : ObservableObject
    {
        public SeasonPassContainerPage containerPage;
        private bool _IsCurrentTabApplication = true;
        public bool IsCurrentTabApplication
        {
            get => _IsCurrentTabApplication;
            // The view update runs even when the value is unchanged, since SetProperty's result is
            // ignored.
            set
            { SetProperty(ref _IsCurrentTabApplication, value); UpdateSelectedView(); }
        }
        private ContentView _SelectedView;
        public ContentView SelectedView
        {
            get => _SelectedView;
            set
            { SetProperty(ref _SelectedView, value); }
        }
        private bool _IsRefreshing;
        public bool IsRefreshing
        {
            get => _IsRefreshing;
            set
            { SetProperty(ref _IsRefreshing, value); }
        }
        public MyPassPage myPassView { get; private set; }
        public SeasonPassPage applicationView { get; private set; }
        public void InitSeasonPassView()
        {
            myPassView = new MyPassPage(containerPage);
            applicationView = new SeasonPassPage(containerPage);
            UpdateSelectedView();
        }
        public void UpdateSelectedView()
        {
            // Until the page is ready, nothing is selected and no hooks fire, but the flag keeps
            // its value for a later call.
            if (!containerPage.isPageReady)
                return;

            if (IsCurrentTabApplication)
            {
                SelectedView = applicationView;
                // If InitSeasonPassView has not run, the views are null, so SelectedView becomes
                // null and the hooks are skipped.
                applicationView?.OnAppearingFunc();
                myPassView?.OnDisappearingFunc();
            }
            else
            {
                SelectedView = myPassView;
                myPassView?.OnAppearingFunc();
            }
        }
    }
}

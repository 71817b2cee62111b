/*
 * Lets the user pick a phone number from their contacts and passes the contact's name and number
 * to the callback given to the constructor. The contact list is bound to the shared contacts
 * model, and the header search box sets its FilterKey. Tapping a contact with one phone reports it
 * at once, while a contact with several phones switches to a number list. sContact records the
 * tapped contact and decides whether back returns to the contact list or leaves the page.
 */
using System;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Converters;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using EvmeZa.Constant;
using FFImageLoading.Forms;
using System.ComponentModel;
using EvmeZa.Model;

namespace EvmeZa.Pages {
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class SelectContactPage : ContentPage {
		//ViewModels
		UserContactsModel contactsModel;

		//Parameters
		private Action<string, string> OnPhoneSelected;
		public bool IsEmptyView { get; set; } = false;

		/// <summary>
		/// Non-null while the number list is shown, so back restores the contact list instead of
		/// navigating away.
		/// </summary>
		Contact sContact;
		
		public SelectContactPage(Action<string, string> action)
		{
			OnPhoneSelected = action;
			InitializeComponent ();
			GridMain.InitLoader();
			contactsModel = UserContactsModel.Instance;

			SetupControl();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			GridMain.IsLoading = true;
			// Contacts load off the UI thread, so the loader flag is cleared back on the main
			// thread once loading ends.
			Task.Run(async ()=>
			{
				await contactsModel.LoadContactAsync();
				Device.BeginInvokeOnMainThread(() => GridMain.IsLoading = false);
			});
		}
		protected override bool OnBackButtonPressed()
		{
			HeaderBar_OnLeftBtnTapped(null, EventArgs.Empty);
			// Returning true suppresses the platform's default back navigation, leaving it to the
			// header handler.
			return true;
		}

		private void SetupControl()
		{
			HeaderBar.EntrySearch.TextChanged += EntFilterContact_TextChanged;
			HeaderBar.OnSearchBarDismiss += HeaderBar_OnSearchBarDismiss;

			lvUserContacts.BindingContext = contactsModel;
			GridEmptyView.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsFilteredEmpty", mode: BindingMode.OneWay, source: contactsModel));
			GridContentView.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsFilteredEmpty", mode: BindingMode.OneWay, converter: new InvertedBoolConverter() , source: contactsModel));
		}

		void HeaderBar_OnSearchBarDismiss(object sender, EventArgs e)
		{
			contactsModel.FilterKey = "";
		}

		void EntFilterContact_TextChanged(object sender, TextChangedEventArgs e)
		{
			contactsModel.FilterKey = HeaderBar.EntrySearch.Text;
		}

		void HeaderBar_OnLeftBtnTapped(object sender, EventArgs e)
		{
			if (sContact == null) {
				// The page pops only when the stack holds more than three pages; otherwise back
				// does nothing here.
				if (Navigation.NavigationStack.Count > 3) {
					Navigation.PopAsync();
				}
			}
			else {
				HeaderBar.RightButtonType = HeaderButtonEnum.SearchIcon;
				lvContactNumber.ItemsSource = null;
				GridContactList.IsVisible = true;
				GridSelectNumber.IsVisible = false;
				sContact = null;
			}
		}

		void lvUserContacts_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			sContact = (Contact)e.Item;
			// A contact with no phones matches neither branch, and nothing is reported.
			if (sContact.Phones.Count > 1)
			{
				HeaderBar.DismissSearchBar();
				ShowSelectNumberView();
			}
			else if (sContact.Phones.Count == 1)
			{
				OnPhoneSelected?.Invoke(sContact.DisplayName, sContact.Phones[0].PhoneNumber);
				if (Navigation.NavigationStack.Count > 3) {
					Navigation.PopAsync();
				}
			}
			// Clearing the selection lets the same row be tapped again.
			lvUserContacts.SelectedItem = null;
		}

		void ShowSelectNumberView(){
			HeaderBar.RightButtonType = HeaderButtonEnum.None;
			lblsContactName.Text = sContact.DisplayName;
			lvContactNumber.ItemsSource = sContact.Phones;
			GridContactList.IsVisible = false;
			GridSelectNumber.IsVisible = true;
		}

		void lvContactNumber_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			ContactPhone sPhone = (ContactPhone)e.Item;
			OnPhoneSelected?.Invoke(sContact.DisplayName, sPhone.PhoneNumber);
			if (Navigation.NavigationStack.Count > 3) {
				Navigation.PopAsync();
			}
			lvContactNumber.SelectedItem = null;
		}
	}
}

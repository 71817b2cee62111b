/*
 * Shows a list of items in a popup page and hands the chosen item back through a callback. The
 * constructor stores the callback and binds the list. Show pushes the page only when no other
 * popup is open. Tapping a clickable item closes the popup first and then calls the callback once.
 */
using System;
using System.Collections.Generic;

using Xamarin.Essentials;
using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

using EvmeZa.Effect;
using EvmeZa.General;
using EvmeZa.Object;
using EvmeZa.Utils;

namespace EvmeZa
{
	public partial class ListViewPopup : PopupPage
	{		
		/// <summary>
		/// Cleared after its first call, so a later selection cannot invoke it a second time.
		/// </summary>
		private Action<Item> completionHandler;

		public ListViewPopup(List<Item> data, Action<Item> completion)
		{
			completionHandler = completion;

			InitializeComponent();

			Content.BackgroundColor = Color.Transparent;
			
			PopupListView.ItemsSource = data;
			PopupListView.ItemTemplate = new CommonItemTemplateSelector();
			PopupListView.ItemSelected += PopupListView_ItemSelected;
		}

		async void PopupListView_ItemSelected(object sender, SelectedItemChangedEventArgs e) 
		{
			var selectedItem = e.SelectedItem as Item;
			if (selectedItem == null)
				return;
			// A non-clickable item has its selection reset, so the row does not stay highlighted;
			// ItemSelected fires only when the selection changes, so the same row can then be
			// tapped again.
			if(selectedItem.isItemClickable){
				await PopupNavigation.Instance.PopAsync();

				this.completionHandler?.Invoke(selectedItem);
				this.completionHandler = null;

			}else{
				PopupListView.SelectedItem = null;
			}
		}

		// Invoke this method to show this popup
		public async void Show()
		{
			var popupStack = PopupNavigation.Instance.PopupStack;

			if(popupStack.Count == 0)
				await PopupNavigation.Instance.PushAsync(this);
		}
	}
}

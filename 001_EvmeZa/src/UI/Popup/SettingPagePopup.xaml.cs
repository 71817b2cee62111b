/*
 * Shows a popup list of choices for one setting and saves the one the user taps. The header string
 * picks the list: time formats, sample dates in three formats, language names under two
 * non-clickable section headers, or strings the caller passes in. The parameterless constructor
 * sets up the list view and an empty item list; the other constructors chain to it, fill the items
 * and bind them. Tapping a row maps it back to a setting value by comparing the title again,
 * stores all settings and closes the popup.
 */
using System;
using System.Collections.Generic;
using Rg.Plugins.Popup.Pages;
using EvmeZa.Constant;
using EvmeZa.General;
using EvmeZa.Object;
using EvmeZa.SystemService;
using Xamarin.Forms;
using Rg.Plugins.Popup.Services;
using System.Linq;

namespace EvmeZa.UI.Popup
{
    public partial class SettingPagePopup : PopupPage
    {
        #region Variables
        private string title;
        public List<Item> items { get; set; }
        public string selectedYear;
        public TextAlignment textAlignment = TextAlignment.Center;
        #endregion

        #region Constructor
        public SettingPagePopup()
        {
            InitializeComponent();

            // With no animation object, the popup opens and closes without a transition.
            Animation = null;

            lvSettingItems1.ItemTemplate = new General.CommonItemTemplateSelector();
            // The list height is a fraction of the screen, e.g. a screen height of 900 gives a
            // 200-unit list.
            lvSettingItems1.HeightRequest = CommonService.GetScreenHeight() / 4.5;
            this.HasSystemPadding = true;
            // The handler is attached here so every constructor shares the same selection logic.
            lvSettingItems1.ItemSelected += lvSettingOnItemSelected;
            items = new List<Item>();
        }

        public SettingPagePopup(string header, List<string> itemList) : this()
        {
            title = header;
            lblTitle.Text = title;

            for (int i = 0; i < itemList.Count; i++)
            {
                // Items keep the caller's order, so a row's list index matches its position in
                // itemList.
                items.Add(new Item(itemList[i]));
            }
            lvSettingItems1.ItemsSource = items;
        }

        public SettingPagePopup(string header) : this()
        {
            title = header;
            lblTitle.Text = title;

            // The title is compared to localized strings, ignoring case in the current culture;
            // the selection handler repeats the same comparisons, so the header decides both what
            // is listed and which setting is written.
            if (string.Equals(title, ResourceLoader.Instance.GetString("timeformat"), StringComparison.CurrentCultureIgnoreCase))
            {
                // The row index becomes TimeFormat, so 0 means the 12-hour entry and 1 the 24-hour
                // entry.
                items.Add(new Item(ResourceLoader.Instance.GetString("hour12")));
                items.Add(new Item(ResourceLoader.Instance.GetString("hour24")));
                lvSettingItems1.ItemsSource = items;
            }
            else if (string.Equals(title, ResourceLoader.Instance.GetString("dateformat"), StringComparison.CurrentCultureIgnoreCase))
            {
                // The current date is shown in three formats, and the tapped row's index is saved
                // as DateFormat, e.g. tapping the first sample (dateFormat1) stores 0.
                String currentDateTimeInString = SettingInfo.currentDateTime.ToString();
                items.Add(new Item(TTDateTime.getFormattedDateTime(currentDateTimeInString, ResourceLoader.Instance.GetString("dateFormat1"))));
                items.Add(new Item(TTDateTime.getFormattedDateTime(currentDateTimeInString, ResourceLoader.Instance.GetString("dateFormat0"))));
                items.Add(new Item(TTDateTime.getFormattedDateTime(currentDateTimeInString, ResourceLoader.Instance.GetString("dateFormat2"))));
                lvSettingItems1.ItemsSource = items;
            }

            else if (string.Equals(title, ResourceLoader.Instance.GetString("language"), StringComparison.CurrentCultureIgnoreCase))
            {
                // This header row has an image source and is not clickable; the selection handler
                // returns early for such rows, so it never changes a setting.
                items.Add(new Item(null, LanguageConstant.humanTranslation, ImageExt.Icon_Human)
                {
                    bgColor = ColorExt.lvDefaultColor,
                    isItemClickable = false
                });
                items.Add(new Item(LanguageConstant.english));
                items.Add(new Item(LanguageConstant.spanish));
                items.Add(new Item(LanguageConstant.indonesian));
                items.Add(new Item(LanguageConstant.malay));
                items.Add(new Item(LanguageConstant.traChinese));
                items.Add(new Item(LanguageConstant.simChinese));
                items.Add(new Item(LanguageConstant.thai));
                items.Add(new Item(LanguageConstant.arabic));
                items.Add(new Item(LanguageConstant.vietnamese));
                items.Add(new Item(LanguageConstant.german));
                items.Add(new Item(LanguageConstant.portuguese));
                items.Add(new Item(LanguageConstant.hindi));
                items.Add(new Item(LanguageConstant.japanese));
                items.Add(new Item(LanguageConstant.turkish));
                items.Add(new Item(null, LanguageConstant.machineTranslation, ImageExt.Icon_Machine)
                {
                    bgColor = ColorExt.lvDefaultColor,
                    isItemClickable = false
                });
                items.Add(new Item(LanguageConstant.bengali));
                items.Add(new Item(LanguageConstant.bulgarian));
                items.Add(new Item(LanguageConstant.dutch));
                items.Add(new Item(LanguageConstant.french));
                items.Add(new Item(LanguageConstant.italian));
                items.Add(new Item(LanguageConstant.korean));
                items.Add(new Item(LanguageConstant.kurmanji));
                items.Add(new Item(LanguageConstant.nepali));
                items.Add(new Item(LanguageConstant.persian));
                items.Add(new Item(LanguageConstant.russian));
                lvSettingItems1.ItemsSource = items;

                // First throws if no row's name equals the name of the stored language code.
                Item selectedLang = lvSettingItems1.ItemsSource.OfType<Item>().Where(b => b.name == LanguageHelper.getLanguageName(SettingInfo.Language)).First();
                // The current language is centered in view without animation so it is visible when
                // the popup opens.
                lvSettingItems1.ScrollTo(selectedLang, ScrollToPosition.Center, false);
            }
        }

        private async void lvSettingOnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            Item item = e.SelectedItem as Item;
            // Clearing the selection lets the same row be tapped again; this raises the event once
            // more with a null item, which the null check ignores.
            lvSettingItems1.SelectedItem = null;
            if (item != null)
            {
                if(!String.IsNullOrWhiteSpace(item.imageSource))
                {
                    return;
                }
                // The cast requires ItemsSource to be the List bound by a constructor.
                var selectedItemIndex = ((List<Item>)lvSettingItems1.ItemsSource).IndexOf(e.SelectedItem as Item);
                if (string.Equals(title, ResourceLoader.Instance.GetString("timeformat"), StringComparison.CurrentCultureIgnoreCase))
                {
                    SettingInfo.TimeFormat = selectedItemIndex;
                }
                else if (string.Equals(title, ResourceLoader.Instance.GetString("dateformat"), StringComparison.CurrentCultureIgnoreCase))
                {
                    SettingInfo.DateFormat = selectedItemIndex;
                }
                else if (string.Equals(title, ResourceLoader.Instance.GetString("language"), StringComparison.CurrentCultureIgnoreCase))
                {
                    // The language is stored as a code looked up from the display name, not as an
                    // index, so the header rows do not shift it.
                    SettingInfo.Language = LanguageHelper.getLanguageCode(item.name);
                }
                // Settings are stored even when the title matches none of the three branches.
                SettingInfo.StoreCurrentSetting();
                // The popup is removed only when the popup stack holds at least one page.
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    await PopupNavigation.Instance.PopAsync(false);
                }
            }
        }

        protected override bool OnBackgroundClicked()
        {
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                PopupNavigation.Instance.PopAsync(false);
            }
            // Returning true marks the background tap as handled; closing is done by the explicit
            // pop above, which is not awaited.
            return true;
        }
        #endregion
    }
}

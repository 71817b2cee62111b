/*
 * A CustomEntryView for a phone number behind a fixed country code (EntryHat, for example "+60").
 * TitleText is its caption and FullText the code followed by the typed number. With
 * AlwaysShowTitle the input row stays open; otherwise the caption stands in for the empty field.
 * UpdateContent re-applies that look after the page fills EntryContent from code.
 */
using Xamarin.Forms;

namespace EvmeZa
{
    public class CustomPhoneEntry : CustomEntryView
    {
        public static readonly BindableProperty TitleTextProperty =
            BindableProperty.Create(nameof(TitleText), typeof(string), typeof(CustomPhoneEntry), null,
                propertyChanged: (bindable, oldValue, newValue) => ((CustomPhoneEntry)bindable).LabelText = (string)newValue);
        public string TitleText
        {
            get { return (string)GetValue(TitleTextProperty); }
            set { SetValue(TitleTextProperty, value); }
        }

        public bool AlwaysShowTitle
        {
            get => AlwaysDisplayEntry;
            set => AlwaysDisplayEntry = value;
        }

        public EntryBorderless EntryContent => EntryText;

        public string FullText => EntryHat + Text;

        public CustomPhoneEntry()
        {
            EntryText.Keyboard = Keyboard.Telephone;
            EntryText.Behaviors.Add(new NumericEntryBehavior());
        }

        public void UpdateContent()
        {
            IsEntryFocused = EntryText.IsFocused;
        }
    }
}

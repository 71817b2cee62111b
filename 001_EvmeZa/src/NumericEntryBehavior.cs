/*
 * Lets an Entry hold digits only: a change that brings in any other character is undone.
 */
using System.Linq;
using Xamarin.Forms;

namespace EvmeZa
{
    public class NumericEntryBehavior : Behavior<Entry>
    {
        protected override void OnAttachedTo(Entry bindable)
        {
            bindable.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(bindable);
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(bindable);
        }

        private static void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.NewTextValue) || e.NewTextValue.All(char.IsDigit))
                return;

            // Undoing the change raises TextChanged again with the old text, which passes.
            ((Entry)sender).Text = e.OldTextValue;
        }
    }
}

/*
 * Keeps an Editor's text at most MaxLength characters long by cutting off what goes beyond.
 */
using Xamarin.Forms;

namespace EvmeZa
{
    /// <summary>
    /// Attaching hooks the Editor's TextChanged and detaching unhooks it; in between, any change
    /// longer than MaxLength is cut back by writing Text, and the follow-up change that this raises
    /// then fits, so it passes untouched.
    /// </summary>
    public class EditorLengthValidatorBehavior : Behavior<Editor>
    {
        public int MaxLength { get; set; }

        protected override void OnAttachedTo(Editor bindable)
        {
            bindable.TextChanged += OnEditorTextChanged;
            base.OnAttachedTo(bindable);
        }

        protected override void OnDetachingFrom(Editor bindable)
        {
            bindable.TextChanged -= OnEditorTextChanged;
            base.OnDetachingFrom(bindable);
        }

        private void OnEditorTextChanged(object sender, TextChangedEventArgs e)
        {
            // A MaxLength of zero or below leaves text uncut. With MaxLength 3, typing "abcd" sets
            // the text to "abc".
            if (MaxLength > 0 && e.NewTextValue != null && e.NewTextValue.Length > MaxLength)
                ((Editor)sender).Text = e.NewTextValue.Substring(0, MaxLength);
        }
    }
}

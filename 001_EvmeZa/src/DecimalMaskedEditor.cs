/*
 * Restricts an Editor's text to a number with at most digit whole digits and decimalplace
 * fractional digits. Attaching subscribes the TextChanged handler and detaching removes it. Each
 * change is checked against length rules and a regex built from both properties, and rejected
 * edits restore the previous text. A whole part that is too long but still parses as a number is
 * reshaped by moving the decimal point.
 */
using Xamarin.Forms;
using System;
using System.Text.RegularExpressions;
using Behavior = Xamarin.Forms.Behavior;

namespace EvmeZa
{
    public class DecimalMaskedEditor : Behavior<Editor>
    {
        /// <summary>
        /// Maximum count of whole digits; below 1 the handler accepts every change unchecked.
        /// </summary>
        public int digit { get; set; }

        /// <summary>
        /// Maximum count of fractional digits; with 0, any text containing a decimal point is
        /// undone.
        /// </summary>
        public int decimalplace { get; set; }
        protected override void OnAttachedTo(Editor bindable)
        {
            bindable.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(bindable);
        }

        protected override void OnDetachingFrom(Editor bindable)
        {
            bindable.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(bindable);
        }

        private void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            var editor = sender as Editor;
            // Empty or whitespace text passes, so the field can be cleared.
            if (string.IsNullOrWhiteSpace(e.NewTextValue) || digit < 1)
                return;

            if (e.NewTextValue.Contains("."))
            {
                string[] values = e.NewTextValue.Split('.');

                // Two or more points split into three or more parts, so the edit is undone. The
                // handler is detached around each Text assignment so that restoring the text does
                // not re-enter this method.
                if (values.Length > 2)
                {
                    editor.TextChanged -= OnEntryTextChanged;
                    editor.Text = e.OldTextValue;
                    editor.TextChanged += OnEntryTextChanged;
                    return;
                }

                // Rejects a fractional part longer than decimalplace, whatever the length of the
                // whole part.
                if ((values[0].Length >= digit && values[1].Length > decimalplace) ||
                    (values[1].Length > decimalplace))
                {
                    editor.TextChanged -= OnEntryTextChanged;
                    editor.Text = e.OldTextValue;
                    editor.TextChanged += OnEntryTextChanged;
                    return;
                }
            }

            // With digit 3 and decimalplace 2 the pattern is ^[0-9]{0,3}(?:\.[0-9]{0,2})?$, so
            // 123.45 and .5 match but 1234 does not.
            string pattern = @"^[0-9]{0," + digit.ToString();
            if (decimalplace > 0)
            {
                pattern += @"}(?:\.[0-9]{0," + decimalplace.ToString() + @"})?$";
            }
            else
            {
                pattern += "}$";
            }

            if (!Regex.IsMatch(e.NewTextValue.Trim(), pattern, RegexOptions.CultureInvariant))
            {
                // Text that fails the pattern but still parses as a number gets a second chance
                // below; anything else is undone.
                bool result = double.TryParse(e.NewTextValue, out double num);
                if (!result)
                {
                    editor.TextChanged -= OnEntryTextChanged;
                    editor.Text = e.OldTextValue;
                    editor.TextChanged += OnEntryTextChanged;
                    return;
                }
                else if (decimalplace > 0)
                {
                    string newValue = e.NewTextValue;

                    if (newValue.Contains("."))
                    {
                        // Points are removed and one is put back after the first digit characters.
                        // For example, with digit 3, 1234.5 becomes 12345 and then 123.45, which
                        // is kept only if it matches the pattern.
                        newValue = newValue.Replace(".", "");
                    }

                    if (newValue.Length >= digit && newValue.Substring(digit - 1, 1) != ".")
                    {
                        newValue = newValue.Insert(digit, ".");
                    }

                    if (!Regex.IsMatch(newValue.Trim(), pattern, RegexOptions.CultureInvariant))
                    {
                        editor.TextChanged -= OnEntryTextChanged;
                        editor.Text = e.OldTextValue;
                        editor.TextChanged += OnEntryTextChanged;
                        return;
                    }
                    else
                    {
                        editor.TextChanged -= OnEntryTextChanged;
                        editor.Text = newValue;
                        editor.TextChanged += OnEntryTextChanged;
                        return;
                    }


                }
                else
                {
                    // With no decimal places allowed there is nothing to reshape, so the old text
                    // is restored.
                    editor.TextChanged -= OnEntryTextChanged;
                    editor.Text = e.OldTextValue;
                    editor.TextChanged += OnEntryTextChanged;
                }
            }
        }
    }
}

/*
 * Checks the Xamarin.Forms behaviors and value converters used by the pages. The length and
 * numeric behaviors cut an Entry's or Editor's Text, or roll it back, as it is set. ButtonBorder's
 * IsSetDisabled switches both tap-through and dimming. The converters map a bool or a string to a
 * font attribute, an opacity, a colour or a grid length. Each converter is called directly with a
 * null target type and parameter, so every result checked depends only on the value passed in.
 */
using System.Globalization;
using EvmeZa.Constant;
using EvmeZa.Pages;
using Xamarin.Forms;
using Xunit;

namespace EvmeZa.Tests
{
    public class UiRuleTests
    {
        /// <summary>
        /// Shared by every converter call so that no result depends on the machine's region.
        /// </summary>
        static readonly CultureInfo Culture = CultureInfo.InvariantCulture;

        [Fact]
        public void Entry_length_behavior_cuts_the_text_to_MaxLength()
        {
            var entry = new Entry();
            // The behavior is attached before any Text is set, so it sees every change that
            // follows.
            entry.Behaviors.Add(new EntryLengthValidatorBehavior { MaxLength = 4 });

            entry.Text = "1234";
            Assert.Equal("1234", entry.Text);
            entry.Text = "123456";
            // Text that is too long is cut to its first four characters rather than refused.
            Assert.Equal("1234", entry.Text);
        }

        [Fact]
        public void Numeric_behavior_undoes_a_change_with_other_characters()
        {
            var entry = new Entry();
            entry.Behaviors.Add(new NumericEntryBehavior());

            entry.Text = "12";
            Assert.Equal("12", entry.Text);
            entry.Text = "12a";
            // "12a" holds a letter, so Text goes back to its previous value, "12".
            Assert.Equal("12", entry.Text);
            entry.Text = "";
            // An empty string is accepted, so the field can still be cleared.
            Assert.Equal("", entry.Text);
        }

        [Fact]
        public void Editor_length_behavior_cuts_the_text_to_MaxLength()
        {
            var editor = new Editor();
            editor.Behaviors.Add(new EditorLengthValidatorBehavior { MaxLength = 5 });

            editor.Text = "hello world";
            // "hello world" is cut to its first five characters.
            Assert.Equal("hello", editor.Text);
        }

        [Fact]
        public void A_disabled_button_lets_taps_through_and_is_dimmed()
        {
            // Setting IsSetDisabled alone updates both InputTransparent and Opacity. Setting it
            // back to false restores full opacity.
            var button = new ButtonBorder { IsSetDisabled = true };
            Assert.True(button.InputTransparent);
            Assert.Equal(ButtonBorder.DisabledOpacity, button.Opacity);

            button.IsSetDisabled = false;
            Assert.False(button.InputTransparent);
            Assert.Equal(1d, button.Opacity);
        }

        [Fact]
        public void Font_attribute_converters_bold_the_flag_and_its_inverse()
        {
            var bold = new BoolToFontAttributeConverter();
            Assert.Equal(FontAttributes.Bold, bold.Convert(true, null, null, Culture));
            Assert.Equal(FontAttributes.None, bold.Convert(false, null, null, Culture));
            // A null value is treated like false.
            Assert.Equal(FontAttributes.None, bold.Convert(null, null, null, Culture));

            var inverted = new InvertedBoolToFontAttributeConverter();
            Assert.Equal(FontAttributes.None, inverted.Convert(true, null, null, Culture));
            // This is the mirror of the converter above: false gives bold.
            Assert.Equal(FontAttributes.Bold, inverted.Convert(false, null, null, Culture));
        }

        [Fact]
        public void Disabled_converter_dims_false_and_null()
        {
            var converter = new DisabledIfNullConverter();
            Assert.Equal(1d, converter.Convert(true, null, null, Culture));
            Assert.Equal(ButtonBorder.DisabledOpacity, converter.Convert(false, null, null, Culture));
            // Null counts as disabled and uses the same opacity constant as a disabled
            // ButtonBorder.
            Assert.Equal(ButtonBorder.DisabledOpacity, converter.Convert(null, null, null, Culture));
        }

        [Fact]
        public void Text_colour_converter_greys_read_only_text()
        {
            var converter = new BoolToTextColorConverter();
            Assert.Equal(Color.Black, converter.Convert(true, null, null, Culture));
            // Editable (true) text is black. Read-only text takes the editor default colour.
            Assert.Equal(ColorExt.EditorDefaultColor, converter.Convert(false, null, null, Culture));
        }

        [Fact]
        public void Bay_column_fits_a_name_and_takes_no_space_without_one()
        {
            var converter = new ManagePassGridLength();
            // A non-empty bay name sizes the column to fit. An empty or null name gives the column
            // zero width so that it collapses.
            Assert.Equal(GridLength.Auto, converter.Convert("B-12", null, null, Culture));
            Assert.Equal(new GridLength(0), converter.Convert("", null, null, Culture));
            Assert.Equal(new GridLength(0), converter.Convert(null, null, null, Culture));
        }
    }
}

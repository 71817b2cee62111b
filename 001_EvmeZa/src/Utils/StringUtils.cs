/*
 * A fluent wrapper that swaps markers in a string for HTML anchor tags and returns the result from
 * Build.
 */
namespace EvmeZa.Utils
{
    public class StringUtils
    {
        private string OriginalText { get; set; }

        public StringUtils(string originalText)
        {
            OriginalText = originalText;
        }

        public string Build()
        {
            return OriginalText;
        }

        public StringUtils AddHyperlink(string symbol, string toReplace, string url)
        {
            // Replaces every occurrence of symbol: "Go {0}" with symbol "{0}" becomes "Go <a
            // href='url'>text</a>".
            OriginalText = OriginalText.Replace(symbol, "<a href='" + url + "'>" + toReplace + "</a>");
            return this;
        }
    }
}

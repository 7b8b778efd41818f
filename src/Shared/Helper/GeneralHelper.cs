/*
 * Upper-cases a string's first character and keeps the rest; null or empty input comes back
 * unchanged.
 */
namespace Shared.Helper
{
    public static class GeneralHelper
    {
        public static string CapitalizeFirstLetter(string text)
        {
            return string.IsNullOrEmpty(text) ? text : char.ToUpper(text[0]) + text[1..];
        }
    }
}

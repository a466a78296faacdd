using System.Globalization;

namespace TORBENIA.GeneralExtensions
{
    /// <summary>
    /// Helpers for numbers shown to the player.
    /// </summary>
    public static class NumberHelpers
    {
        /// <summary>
        /// The number written the way the player's culture writes whole numbers, for example
        /// 1234 gives "1,234" in English and "1.234" in German.
        /// </summary>
        public static string Localise(this int value)
        {
            return value.ToString("N0", CultureInfo.CurrentCulture);
        }
    }
}

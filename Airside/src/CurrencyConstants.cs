/*
 * Maps the Currency enum to and from short currency code strings, logging an error for any value
 * it cannot map.
 */
using UnityEngine;

	public class CurrencyConstants
	{
		public const string CURRENCY_COINS				= "cn";
		public const string CURRENCY_AIPORTPOINTS		= "AP";
		public const string CURRENCY_RM					= "RM";

        public enum Currency
        {
            Coins,
            AirportPoints,
        }

		/// <summary>
		/// Returns the code for the given value; a value with no case, such as an integer cast to
		/// Currency, logs an error and yields an empty string.
		/// </summary>
		public static string CurrencyToString(Currency currency)
        {
           switch(currency)
            {
                case Currency.AirportPoints:
                    {
                        return CURRENCY_AIPORTPOINTS;
                    }
                case Currency.Coins:
                    {
                        return CURRENCY_COINS;
                    }
            }

            TORBENIADebug.LogError("CurrencyConstants.CurrencyToString: Invalid currency, please handle!");

            return string.Empty;
        }

        /// <summary>
        /// Matching is ordinal and ignores case, so "CN" gives Coins and "ap" gives AirportPoints.
        /// On no match, including "RM", it logs an error, returns false and leaves currency as
        /// Coins, so callers must test the result.
        /// </summary>
        public static bool StringToCurrency(string currencyStr, out Currency currency)
        {

            currency = Currency.Coins;

            if (string.Compare(currencyStr, CURRENCY_COINS, System.StringComparison.OrdinalIgnoreCase) == 0)
            {
                return true;
            }

            if (string.Compare(currencyStr, CURRENCY_AIPORTPOINTS, System.StringComparison.OrdinalIgnoreCase) == 0)
            {
                currency = Currency.AirportPoints;
                return true;
            }

            TORBENIADebug.LogError("CurrencyConstants.StringToCurrency: Invalid currency string, please check!");

            return false;
        }


	}

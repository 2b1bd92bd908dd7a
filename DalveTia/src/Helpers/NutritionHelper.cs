/*
 * Formats ounce and cup amounts as text, writing a trailing half as the ½ sign and leaving other
 * values as their default text.
 */
using System;

namespace DalveTia.Helpers
{
    public static class NutritionHelper
    {
        /// <summary>
        /// Decides by the formatted text: 2.5 gives "2½ oz", 0.5 gives "½ oz", and 3 or 2.25 are
        /// printed as they are followed by " oz".
        /// </summary>
        public static string GetDisplayValueToOz(double currentValue)
        {
            string result = string.Empty;
            if (currentValue.ToString().EndsWith(".5"))
            {
                if (currentValue.ToString().Equals("0.5"))
                {
                    result = "½ oz";
                }
                else
                {
                    result = Math.Floor(currentValue) + "½ oz";
                }
            }
            else
            {
                result = currentValue.ToString() + " oz";
            }
            return result;
        }

        /// <summary>
        /// Same rule for cups, with singular "½ cup" only for 0.5; 1.5 gives "1½ cups".
        /// </summary>
        public static string GetDisplayValueToC(double currentValue)
        {
            string result = string.Empty;
            if (currentValue.ToString().EndsWith(".5"))
            {
                if (currentValue.ToString().Equals("0.5"))
                {
                    result = "½ cup";
                }
                else
                {
                    result = Math.Floor(currentValue) + "½ cups";
                }
            }
            else
            {
                result = currentValue.ToString() + " cups";
            }
            return result;
        }
    }
}

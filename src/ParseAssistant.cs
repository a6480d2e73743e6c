/*
 * Converts strings to numeric, Boolean and Guid values using the invariant culture, so results do
 * not depend on the machine's regional settings. Each Parse method rejects null or empty input
 * with a general Exception before calling the framework parser, which may throw its own format or
 * overflow exceptions. Each TryParse method instead returns false and sets the out value to zero,
 * false or the default Guid. All methods are static and keep no state.
 */
using System;
using System.Globalization;

namespace VALMEBEX
{
    public class ParseAssistant
    {
        /// <summary>
        /// NumberStyles.Any accepts surrounding whitespace, a sign, thousands separators and
        /// parentheses, so " 12 " gives 12 while "1,000" parses as 1000 and then overflows a byte,
        /// whose limit is 255.
        /// </summary>
        public static byte ParseByte(string s)
        {
            if (String.IsNullOrEmpty(s))
            {
                throw new Exception("String is empty.");
            }
            return byte.Parse(s, NumberStyles.Any, CultureInfo.InvariantCulture);
        }

        public static short ParseShort(string s)
        {
            if (String.IsNullOrEmpty(s))
            {
                throw new Exception("String is empty.");
            }
            return short.Parse(s, NumberStyles.Any, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// With NumberStyles.Any, "(5)" parses as -5 and "1,000" as 1000, since the invariant
        /// culture uses the comma as its group separator.
        /// </summary>
        public static int ParseInteger(string s)
        {
            if (String.IsNullOrEmpty(s))
            {
                throw new Exception("String is empty.");
            }
            return int.Parse(s, NumberStyles.Any, CultureInfo.InvariantCulture);
        }

        public static long ParseLong(string s)
        {
            if (String.IsNullOrEmpty(s))
            {
                throw new Exception("String is empty.");
            }
            return long.Parse(s, NumberStyles.Any, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Float and double parsing also accept exponent notation, so "1e3" yields 1000.
        /// </summary>
        public static float ParseFloat(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                throw new Exception("String is empty.");
            }
            return float.Parse(s, NumberStyles.Any, CultureInfo.InvariantCulture);
        }

        public static double ParseDouble(string s)
        {
            if (String.IsNullOrEmpty(s))
            {
                throw new Exception("String is empty.");
            }
            return Double.Parse(s, NumberStyles.Any, CultureInfo.InvariantCulture);
        }

        public static decimal ParseDecimal(string s)
        {
            if (String.IsNullOrEmpty(s))
            {
                throw new Exception("String is empty.");
            }
            return decimal.Parse(s, NumberStyles.Any, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Boolean.Parse takes no culture or style; it accepts only "True" or "False", ignoring
        /// case and surrounding whitespace.
        /// </summary>
        public static bool ParseBoolean(string s)
        {
            if (String.IsNullOrEmpty(s))
            {
                throw new Exception("String is empty.");
            }
            return Boolean.Parse(s);
        }

        /// <summary>
        /// The Guid constructor accepts its standard textual formats and throws for anything else,
        /// so only the empty check here is custom.
        /// </summary>
        public static Guid ParseGuid(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                throw new Exception("String is empty.");
            }
            return new Guid(s);
        }

        /// <summary>
        /// Null and empty input return false here with a zero result; other input is judged by
        /// byte.TryParse with the same styles and culture as ParseByte.
        /// </summary>
        public static bool TryParseByte(string s, out byte byteResult)
        {
            if (String.IsNullOrEmpty(s))
            {
                byteResult = 0;
                return false;
            }

            return byte.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out byteResult);
        }

        public static bool TryParseShort(string s, out short shortResult)
        {
            if (String.IsNullOrEmpty(s))
            {
                shortResult = 0;
                return false;
            }

            return short.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out shortResult);
        }

        public static bool TryParseInteger(string s, out int intResult)
        {
            if (String.IsNullOrEmpty(s))
            {
                intResult = 0;
                return false;
            }

            return int.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out intResult);
        }

        public static bool TryParseLong(string s, out long longResult)
        {
            if (String.IsNullOrEmpty(s))
            {
                longResult = 0;
                return false;
            }

            return long.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out longResult);
        }

        public static bool TryParseFloat(string s, out float floatResult)
        {
            if (string.IsNullOrEmpty(s))
            {
                floatResult = 0;
                return false;
            }

            return float.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out floatResult);
        }

        public static bool TryParseDouble(string s, out double doubleResult)
        {
            if (String.IsNullOrEmpty(s))
            {
                doubleResult = 0;
                return false;
            }

            return double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out doubleResult);
        }

        public static bool TryParseDecimal(string s, out decimal decimalResult)
        {
            if (String.IsNullOrEmpty(s))
            {
                decimalResult = 0;
                return false;
            }

            return decimal.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out decimalResult);
        }

        public static bool TryParseBoolean(string s, out bool boolResult)
        {
            if (String.IsNullOrEmpty(s))
            {
                boolResult = false;
                return false;
            }
            return Boolean.TryParse(s, out boolResult);
        }

        /// <summary>
        /// Unlike the other TryParse methods, this one calls the throwing Guid constructor and
        /// turns any exception into a false return, so a malformed string costs an exception catch.
        /// </summary>
        public static bool TryParseGuid(string s, out Guid guidResult)
        {
            if (!string.IsNullOrEmpty(s))
            {
                try
                {
                    guidResult = new Guid(s);
                    return true;
                }
                catch (Exception)
                { }
            }
            // Reached for null or empty input and whenever the constructor threw; the out value is
            // then the default Guid.
            guidResult = new Guid();
            return false;
        }
    }
}

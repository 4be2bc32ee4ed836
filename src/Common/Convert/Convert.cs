using System;
using System.Globalization;

namespace DRAVEVIO.Robotics.Paint.Convert
{
    /// <summary>
    /// Number text as RAPID writes it: invariant culture, '.' as decimal point, optional exponent
    /// ("9E9", "-1.5E-3").
    /// </summary>
    public static class Convert
    {
        /// <summary>
        /// The number in a RAPID numeric literal. Null or blank text gives 0; anything that is not a
        /// plain number (an expression, a name) throws FormatException.
        /// </summary>
        public static double ToDouble(string text)
        {
            if (text == null)
            {
                return 0.0;
            }
            string trimmed = text.Trim();
            if (trimmed.Length == 0)
            {
                return 0.0;
            }
            double value;
            if (!double.TryParse(trimmed, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                throw new FormatException("Not a number: '" + text + "'");
            }
            return value;
        }

        /// <summary>
        /// The RAPID text of a number: up to nine significant digits, no trailing zeros, exponent
        /// form only for very large or small values, never a signed zero.
        /// </summary>
        public static string ToString(double value)
        {
            if (value == 0.0)
            {
                return "0";
            }
            return value.ToString("G9", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The number with a fixed count of decimals (invariant culture), for display:
        /// 12.345.ToString(1) gives "12.3". A value that rounds to zero is written without a sign.
        /// </summary>
        public static string ToString(this double value, int decimals)
        {
            if (decimals < 0)
            {
                decimals = 0;
            }
            if (decimals > 15)
            {
                decimals = 15;
            }
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                return value.ToString(CultureInfo.InvariantCulture);
            }
            double rounded = System.Math.Round(value, decimals, MidpointRounding.AwayFromZero);
            if (rounded == 0.0)
            {
                rounded = 0.0;
            }
            return rounded.ToString("F" + decimals.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }
    }
}

/*
 * Computes a difference and a sign comparison for numbers that use a sentinel for "no value": NaN
 * for double and MinValue for the integer types. CalDiff returns value minus refVal, or the
 * sentinel if either side is missing. CompareFlag returns 1, -1 or 0 when value is above, below or
 * equal to refVal, and returns Int16.MinValue if either side is missing.
 */
using System;

namespace NortaRen.ObjectExtra
{
    public static class NumericExtension
    {
        public static double CalDiff(this double value, double refVal)
        {
            if (double.IsNaN(value) || double.IsNaN(refVal))
            {
                return double.NaN;
            }
            else
            {
                // For example, 5.5 CalDiff 2.0 gives 3.5.
                return (value - refVal);
            }
        }
        public static Int64 CalDiff(this Int64 value, Int64 refVal)
        {
            if (value == Int64.MinValue || refVal == Int64.MinValue)
            {
                return Int64.MinValue;
            }
            else
            {
                // Subtraction is unchecked by default, so results outside the range wrap:
                // Int64.MaxValue minus -1 gives Int64.MinValue, which equals the missing-value
                // sentinel.
                return (value - refVal);
            }
        }
        public static Int32 CalDiff(this Int32 value, Int32 refVal)
        {
            if (value == Int32.MinValue || refVal == Int32.MinValue)
            {
                return Int32.MinValue;
            }
            else
            {
                return (value - refVal);
            }
        }
        public static Int16 CalDiff(this Int16 value, Int16 refVal)
        {
            if (value == Int16.MinValue || refVal == Int16.MinValue)
            {
                return Int16.MinValue;
            }
            else
            {
                // The operands are widened to int before the subtraction and the result is cast
                // back, so 30000 minus -10000 gives 40000, which wraps to -25536.
                return (Int16)(value - refVal);
            }
        }

        public static Int16 CompareFlag(this double value, double refVal)
        {
            // NaN on either side is the missing case. Infinities compare normally, so +Infinity
            // against 5 gives 1.
            if(double.IsNaN(refVal) || double.IsNaN(value))
            {
                return Int16.MinValue;
            }
            Int16 result = 0;
            if (value > refVal)
            {
                result = 1;
            }
            else if (value < refVal)
            {
                result = -1;
            }
            return result;
        }
        public static Int16 CompareFlag(this Int64 value, Int64 refVal)
        {
            if (value == Int64.MinValue || refVal == Int64.MinValue)
            {
                return Int16.MinValue;
            }
            else
            {
                // No subtraction is done, so even extreme pairs such as Int64.MaxValue against
                // -Int64.MaxValue give a plain 1 without overflow.
                Int16 result = 0;
                if (value > refVal)
                {
                    result = 1;
                }
                else if (value < refVal)
                {
                    result = -1;
                }
                return result;
            }
        }
        public static Int16 CompareFlag(this Int32 value, Int32 refVal)
        {
            if (value == Int32.MinValue || refVal == Int32.MinValue)
            {
                return Int16.MinValue;
            }
            else
            {
                Int16 result = 0;
                if (value > refVal)
                {
                    result = 1;
                }
                else if (value < refVal)
                {
                    result = -1;
                }
                return result;
            }
        }
        public static Int16 CompareFlag(this Int16 value, Int16 refVal)
        {
            if (value == Int16.MinValue || refVal == Int16.MinValue)
            {
                return Int16.MinValue;
            }
            else
            {
                Int16 result = 0;
                if (value > refVal)
                {
                    result = 1;
                }
                else if (value < refVal)
                {
                    result = -1;
                }
                return result;
            }
        }
    }
}

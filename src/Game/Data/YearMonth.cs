/*
 * Holds a year and month as a value that cannot change after construction. A single number,
 * year*12+month, drives equality, hashing and ordering. As a result, two instances with the same
 * fields count as equal and work as dictionary keys.
 */
using System;
using UnityEngine;

// 年月
namespace Game.Data {
    [Serializable]
    public class YearMonth : IEquatable<YearMonth>
    {
        /// <summary>
        /// A shared value with year 9999, which orders after any YearMonth with a smaller year.
        /// </summary>
        public static YearMonth INFINITE = new YearMonth(9999, 1);
        private int _year;
        private int _month;

        public YearMonth(int year, int month)
        {
            _year = year;
            _month = month;
        }

        public int Year {
            get { return _year; }
        }

        public int Month {
            get { return _month; }
        }

        public override int GetHashCode() {
            return ToValue();
        }

        public override bool Equals(object obj)  {
            return (obj is YearMonth) && Equals((YearMonth)obj);
        }

        public bool Equals(YearMonth other)  {
            if (other == null) {
                return false;
            }

            return ((ToValue() == other.ToValue()));
        }

        /// <summary>
        /// Checks identity and nulls first, so two nulls are equal, a null never equals an
        /// instance, and Equals is never called on null.
        /// </summary>
        public static bool operator ==(YearMonth lhs, YearMonth rhs) {
            if (object.ReferenceEquals(lhs, rhs)) {
                return true;
            }

            if (object.ReferenceEquals(lhs, null) || object.ReferenceEquals(rhs, null)) {
                return false;
            }

            return lhs.Equals(rhs);
        }

        public static bool operator !=(YearMonth lhs, YearMonth rhs) {
            return !(lhs == rhs);
        }

        /// <summary>
        /// Unlike ==, the ordering operators call ToValue on both sides, so neither operand may be
        /// null.
        /// </summary>
        public static bool operator >(YearMonth lhs, YearMonth rhs)
        {
            return lhs.ToValue() > rhs.ToValue();
        }

        public static bool operator <(YearMonth lhs, YearMonth rhs)
        {
            return lhs.ToValue() < rhs.ToValue();
        }

        public static bool operator >=(YearMonth lhs, YearMonth rhs)
        {
            return lhs.ToValue() >= rhs.ToValue();
        }

        public static bool operator <=(YearMonth lhs, YearMonth rhs)
        {
            return lhs.ToValue() <= rhs.ToValue();
        }

        public static YearMonth operator +(YearMonth lhs, int add)
        {
            // Works with zero-based months so the overflow carries into the year: (2023, 11) + 3
            // gives a total of 13, so the year becomes 2024 and the month 13 % 12 + 1 = 2.
            var total = add + lhs.Month - 1;
            return new YearMonth(lhs.Year + total / 12, total % 12 + 1);
        }

        public override String ToString()
        {
            return Year + "年" + Month + "月";
        }

        public int ToValue()
        {
            // Counts months from year zero, so 2023 month 3 gives 24279, and that number serves as
            // the hash and the comparison key.
            return _year * 12 + _month;
        }
    }
}

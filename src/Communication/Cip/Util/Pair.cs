/*
 * Holds two values and compares them by value, so a pair can serve as a dictionary or grouping
 * key. Two pairs with the same type arguments are equal when both members are equal under the
 * default comparers.
 */
namespace Zallanex.CIPLibrary.Communication.Cip.Util
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Two values, equal to any other pair of equal values (a grouping key).
    /// </summary>
    public sealed class Pair<TFirst, TSecond>
    {
        private readonly TFirst _first;
        private readonly TSecond _second;

        public Pair(TFirst first, TSecond second)
        {
            _first = first;
            _second = second;
        }

        public override bool Equals(object obj)
        {
            var other = obj as Pair<TFirst, TSecond>;
            // Null, or any object that is not a pair with the same type arguments, is never equal.
            return other != null
                   && EqualityComparer<TFirst>.Default.Equals(_first, other._first)
                   && EqualityComparer<TSecond>.Default.Equals(_second, other._second);
        }

        public override int GetHashCode()
        {
            // Hashes the same two members that Equals compares, so equal pairs always hash alike.
            return HashCode.Combine(_first, _second);
        }
    }
}

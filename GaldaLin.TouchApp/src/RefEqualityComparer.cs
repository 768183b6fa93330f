using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace GaldaLin.TouchApp
{
    /// <summary>
    /// Generic reference equality comparer.
    /// </summary>
    public class RefEqualityComparer<T> : EqualityComparer<T>
    {
        /// <summary>
        /// Determines if an object is equal to another by checking just object references.
        /// </summary>
        public override bool Equals(T x, T y)
        {
            // Casting to object forces reference comparison even when T overloads ==.
            return (object)x == (object)y;
        }

        /// <summary>Calculates the hashcode of an object based on the reference hashcode only.</summary>
        public override int GetHashCode(T obj)
        {
            // This uses the identity hash, so it agrees with reference equality even when T
            // overrides GetHashCode.
            return RuntimeHelpers.GetHashCode(obj);
        }
    }

    /// <summary>
    /// Non-generic reference equality comparer
    /// </summary>
    public class RefEqualityComparer : IEqualityComparer
    {
        bool IEqualityComparer.Equals(object x, object y)
        {
            // Both operands are object, so this is a reference comparison.
            return (x == y);
        }

        /// <summary>Calculates the hashcode of an object based on the reference hashcode only.</summary>
        int IEqualityComparer.GetHashCode(object obj)
        {
            return RuntimeHelpers.GetHashCode(obj);
        }
    }
}

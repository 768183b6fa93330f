using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace GaldaLin.TouchApp.Viewer.Utils
{
    /// <summary>
    /// Random numbers that any thread may ask for.
    /// </summary>
    internal class ThreadSafeRandom
    {
        /// <summary>
        /// count numbers from min up to, but not including, maxExclusive.
        /// </summary>
        public IEnumerable<int> NextSequence(int count, int min, int maxExclusive)
        {
            var values = new int[count];
            for (int i = 0; i < count; i++)
            {
                values[i] = RandomNumberGenerator.GetInt32(min, maxExclusive);
            }
            return values;
        }
    }
}

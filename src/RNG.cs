/*
 * Wraps one shared Random for the whole program, including a Fisher-Yates shuffle. The instance is
 * seeded from the current millisecond, so there are at most 1000 distinct seeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace thaums
{
    static class RNG
    {
        static Random random;
        static RNG()
        {
            random = new Random(DateTime.UtcNow.Millisecond);
        }

        public static int NextInt()
        {
            return random.Next();
        }

        public static int NextInt(int maxValue)
        {
            return random.Next(maxValue);
        }

        public static float NextFloat()
        {
            return (float)random.NextDouble();
        }

        public static double NextDouble()
        {
            return random.NextDouble();
        }

        /// <summary>
        /// Walks n down from the end, swapping each slot with a random index in 0..n.
        /// </summary>
        public static void Shuffle<T>(List<T> source) // Fisher-Yates. Modifies the list passed into it.
        {
            var n = source.Count;
            while (n > 1)
            {
                n--;
                var k = NextInt(n + 1);
                T temp = source[k];
                source[k] = source[n];
                source[n] = temp;
            }
        }

        /// <summary>
        /// Shuffles a copy, leaving the source sequence untouched.
        /// </summary>
        public static IList<T> Shuffle<T>(IEnumerable<T> source)
        {
            var list = source.ToList();
            Shuffle(list);
            return list;
        }
    }
}

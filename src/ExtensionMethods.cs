using System.Collections.Generic;

namespace ExtensionMethods
{
    public static class ListExtensions
    {
        private static System.Random random = new System.Random();

        /// <summary>
        /// Shuffles the list in place: each position swaps with a random one at or before it.
        /// </summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                T value = list[i];
                list[i] = list[j];
                list[j] = value;
            }
        }
    }
}

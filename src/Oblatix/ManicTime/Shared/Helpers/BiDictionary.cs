using System.Collections.Generic;

namespace Oblatix.ManicTime.Shared.Helpers
{
    /// <summary>
    /// Pairs of values, each unique on its side, so a pair can be found from either value.
    /// </summary>
    public class BiDictionary<TFirst, TSecond>
    {
        private readonly Dictionary<TFirst, TSecond> firstToSecond = new Dictionary<TFirst, TSecond>();
        private readonly Dictionary<TSecond, TFirst> secondToFirst = new Dictionary<TSecond, TFirst>();

        /// <summary>
        /// A value already present on either side throws.
        /// </summary>
        public void Add(TFirst first, TSecond second)
        {
            firstToSecond.Add(first, second);
            secondToFirst.Add(second, first);
        }

        /// <summary>
        /// The first value paired with the second one; a second value not added throws.
        /// </summary>
        public TFirst GetBySecond(TSecond second)
        {
            return secondToFirst[second];
        }
    }
}

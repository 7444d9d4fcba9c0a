/*
 * A ForEach extension for any sequence; a null source throws ArgumentException.
 */
using System;
using System.Collections.Generic;

namespace VRHands
{
    public static class Utils
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            if (source == null)
            {
                throw new ArgumentException("Argument cannot be null.", "source");
            }

            foreach (var item in source)
                action(item);
        }
    }
}

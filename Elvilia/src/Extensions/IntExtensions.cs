/*
 * Runs an action count times; zero or a negative count runs nothing, and the Action<int> form
 * receives indexes 0 to count-1.
 */
using System;

namespace Elvilia.Extensions
{
    public static class IntExtensions
    {
        public static void Times(this int count, Action action)
        {
            for(var counter = 0; counter < count; counter++)
                action();
        }

        public static void Times(this int count, Action<int> action)
        {
            for (var counter = 0; counter < count; counter++)
                action(counter);
        }
    }
}

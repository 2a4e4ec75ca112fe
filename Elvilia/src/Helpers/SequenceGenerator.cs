using System.Collections.Generic;

namespace Elvilia.Helpers {
    public static class SequenceGenerator {
        public static IEnumerable<int> Fibonacci(int first, int second, int max) {
            // Pre-Initializing with base values
            yield return first;
            yield return second;
            var current = second;
            var previous = first;
            // The sequence is endless, so callers must limit it, for example with Take.
            while (true) {
                // Once a value exceeds max, every later element is max; with max 10 the tail reads
                // 8, 13 once, then 10 repeatedly, so the first value above max is still returned
                // once. A sum past int.MaxValue stops there instead of wrapping to a negative.
                if (current >= max) {
                    current = max;
                } else {
                    //Adding previous value with current to get next element of sequence                
                    int next = (int)System.Math.Min((long)current + previous, int.MaxValue);
                    //Replacing previous with current value
                    previous = current;
                    //Replacing current with next value
                    current = next;
                }

                yield return current;
            }
        }
        public static IEnumerable<int> Fibonacci(int max) {
            return SequenceGenerator.Fibonacci(0, 1, max);
        }

        public static IEnumerable<int> Fibonacci() {
            return SequenceGenerator.Fibonacci(0, 1, int.MaxValue);
        }

    }
}

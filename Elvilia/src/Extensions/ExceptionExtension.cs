/*
 * Guard helpers called on the value being checked, throwing ArgumentNullException or
 * InvalidOperationException; the null form of the InvalidOperation check is built from the general
 * predicate form.
 */
using System;

namespace Elvilia.Extensions {
    public static class ExceptionExtension {
        public static void ThrowArgumentNullIfNull<T>(this T argument, string name) where T: class {
            if (argument == null) {
                // name is used as the exception's parameter name.
                throw new ArgumentNullException(name);
            }
        }

        public static void ThrowInvalidOperationIf<T>(this T argument, Func<T, bool> func, string message) {
            if (func(argument)) {
                throw new InvalidOperationException(message);
            }
        }

        public static void ThrowInvalidOperationIfNull<T>(this T argument, string message) where T : class {
            argument.ThrowInvalidOperationIf(arg => arg == null, message);
        }
    }
}

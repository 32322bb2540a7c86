/*
 * Base-library members that net48 / Mono's framework lack, added as C# 14 extension members so
 * the call sites stay as written.
 */
using System.Runtime.CompilerServices;

namespace TalteVik.Domain;

internal static class Polyfills
{
    extension(ArgumentNullException)
    {
        public static void ThrowIfNull(object? argument, [CallerArgumentExpression(nameof(argument))] string? paramName = null)
        {
            if (argument is null)
                throw new ArgumentNullException(paramName);
        }
    }

    extension(Array)
    {
        public static void Clear(Array array) => Array.Clear(array, 0, array.Length);
    }
}

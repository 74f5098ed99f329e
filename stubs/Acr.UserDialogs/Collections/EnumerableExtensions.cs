// Stand-in for Acr.Collections (shipped with Acr.UserDialogs): the IsEmpty extension the app calls.
using System.Collections.Generic;
using System.Linq;

namespace Acr.Collections
{
    public static class EnumerableExtensions
    {
        public static bool IsEmpty<T>(this IEnumerable<T> source) => !source.Any();
    }
}

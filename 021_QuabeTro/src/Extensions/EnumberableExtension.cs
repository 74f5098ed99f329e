using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace QuabeTro.Extensions
{
    /// <summary>
    /// The items are copied once, so later changes to the source do not show in the collection.
    /// </summary>
    public static class EnumberableExtension
    {
        /// <summary>
        /// Convert <see cref="IEnumerable" /> to <see cref="ObservableCollection" />
        /// </summary>
        /// <typeparam name="T">The type of objects to enumerate.</typeparam>
        /// <param name="source">A sequence of values to convert.</param>
        /// <returns>An <see cref="ObservableCollection" /> created from the <paramref name="source" />.</returns>
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source)
        {
            ObservableCollection<T> observableCollection = new ObservableCollection<T>();
            foreach (var item in source)
            {
                observableCollection.Add(item);
            }
            return observableCollection;
        }
    }
}

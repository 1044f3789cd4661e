using System.Reflection;

namespace SyroNo
{
    public static class Extensions
    {
        /// <summary>
        /// Two nulls count as equal. Otherwise the counts must match and every item of the first
        /// must occur in the second as often as in the first.
        /// </summary>
        public static bool UnorderedEquals<T>(this IEnumerable<T>? data1, IEnumerable<T>? data2) => (data1, data2) switch
        {
            (null, null) => true,
            (null, not null) => false,
            (not null, null) => false,

            (not null, not null) => (data1.Count() == data2.Count()
                && data1.All(d1 => data1.Count(d => Equals(d, d1)) == data2.Count(d => Equals(d, d1))))
        };

        public static IEnumerable<T> SortByPropertyName<T>(this IEnumerable<T> collection, string name, bool descending = false)
        {
            PropertyInfo? prop = typeof(T).GetProperty(name);

            if (prop is null)
            {
                throw new InvalidOperationException($"Could not find property \"{name}\" for type {typeof(T)}.");
            }

            // This check runs before sorting, so an unsortable property fails at once rather than
            // when the result is enumerated.
            if (!typeof(IComparable).IsAssignableFrom(prop.PropertyType))
            {
                throw new InvalidOperationException($"The type for the property \"{name}\" ({prop.PropertyType}) does not implement IComparable!");
            }

            return descending switch
            {
                false => collection.OrderBy(e => prop.GetValue(e)),
                true => collection.OrderByDescending(e => prop.GetValue(e))
            };
        }
    }
}

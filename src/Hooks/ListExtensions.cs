using System.Collections.Generic;

namespace TheCosmospectre.Hooks
{
    internal static class ListExtensions
    {
        /// <summary>
        /// Removes and returns the last item, so the event lists work as stacks; callers check
        /// Count first, an empty list throws.
        /// </summary>
        public static T Pop<T>(this List<T> list)
        {
            var item = list[list.Count - 1];
            list.RemoveAt(list.Count - 1);
            return item;
        }
    }
}

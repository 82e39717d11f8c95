namespace HarmonyCommon.Extensions;

public static class CollectionExtensions
{
    /// <summary>
    /// Adds the item only when the collection does not already contain it.
    /// </summary>
    public static void AddIfNotExists<T>(this ICollection<T> collection, T item)
    {
        if (!collection.Contains(item))
        {
            collection.Add(item);
        }
    }
}

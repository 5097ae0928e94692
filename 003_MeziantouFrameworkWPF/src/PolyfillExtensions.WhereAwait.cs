internal static partial class PolyfillExtensions
{
    /// <summary>
    /// Filters lazily, one item at a time; the attribute merges a token given to the result's
    /// WithCancellation into this parameter.
    /// </summary>
    public static async System.Collections.Generic.IAsyncEnumerable<TSource> WhereAwait<TSource>(this System.Collections.Generic.IAsyncEnumerable<TSource> source, System.Func<TSource, System.Threading.CancellationToken, System.Threading.Tasks.ValueTask<bool>> predicate, [System.Runtime.CompilerServices.EnumeratorCancellation] System.Threading.CancellationToken cancellationToken = default)
    {
        // Passing the token to the source lets it stop its own enumeration.
        await foreach (TSource item in source.WithCancellation(cancellationToken))
        {
            if (await predicate(item, cancellationToken)) // Already the overload with cancellation token
            {
                // Kept items stay in source order.
                yield return item;
            }
        }
    }
}

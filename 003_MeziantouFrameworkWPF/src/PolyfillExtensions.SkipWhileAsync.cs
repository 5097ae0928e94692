internal static partial class PolyfillExtensions
{
    /// <summary>
    /// Skips leading items while the awaited predicate returns true, passing each item's zero-based
    /// position; the first item that fails it and every later item are yielded with no further
    /// predicate calls.
    /// </summary>
    public static async System.Collections.Generic.IAsyncEnumerable<TSource> SkipWhileAsync<TSource>(this System.Collections.Generic.IAsyncEnumerable<TSource> source, System.Func<TSource, int, System.Threading.CancellationToken, System.Threading.Tasks.ValueTask<bool>> predicate, [System.Runtime.CompilerServices.EnumeratorCancellation] System.Threading.CancellationToken cancellationToken = default)
    {
        await using var enumerator = source.GetAsyncEnumerator(cancellationToken);
        // Starts at -1 so the pre-increment gives the first item index 0.
        var index = -1;
        while (await enumerator.MoveNextAsync())
        {
            var item = enumerator.Current;
            // checked throws OverflowException rather than wrapping negative after int.MaxValue
            // items.
            if (await predicate(item, checked(++index), cancellationToken))
            {
                continue;
            }

            yield return item;

            // Drains the rest of the same enumerator without consulting the predicate.
            while (await enumerator.MoveNextAsync())
            {
                yield return enumerator.Current;
            }

            // Leaves the outer loop, whose next MoveNextAsync would only return false again.
            yield break;
        }
    }

    /// <summary>
    /// Same skipping behaviour, but the predicate receives no index.
    /// </summary>
    public static async System.Collections.Generic.IAsyncEnumerable<TSource> SkipWhileAsync<TSource>(this System.Collections.Generic.IAsyncEnumerable<TSource> source, System.Func<TSource, System.Threading.CancellationToken, System.Threading.Tasks.ValueTask<bool>> predicate, [System.Runtime.CompilerServices.EnumeratorCancellation] System.Threading.CancellationToken cancellationToken = default)
    {
        await using var enumerator = source.GetAsyncEnumerator(cancellationToken);
        while (await enumerator.MoveNextAsync())
        {
            var item = enumerator.Current;
            if (await predicate(item, cancellationToken))
            {
                continue;
            }

            yield return item;

            while (await enumerator.MoveNextAsync())
            {
                yield return enumerator.Current;
            }

            yield break;
        }
    }
}

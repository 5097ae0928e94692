internal static partial class PolyfillExtensions
{
    public static async System.Collections.Generic.IAsyncEnumerable<TSource> WhereAwait<TSource>(this System.Collections.Generic.IAsyncEnumerable<TSource> source, System.Func<TSource, System.Threading.CancellationToken, System.Threading.Tasks.ValueTask<bool>> predicate, [System.Runtime.CompilerServices.EnumeratorCancellation] System.Threading.CancellationToken cancellationToken = default)
    {
        await foreach (TSource item in source.WithCancellation(cancellationToken))
        {
            if (await predicate(item, cancellationToken)) // Already the overload with cancellation token
            {
                yield return item;
            }
        }
    }

    public static async System.Collections.Generic.IAsyncEnumerable<(TFirst First, TSecond Second)> Zip<TFirst, TSecond>(this System.Collections.Generic.IAsyncEnumerable<TFirst> first, System.Collections.Generic.IAsyncEnumerable<TSecond> second, [System.Runtime.CompilerServices.EnumeratorCancellation] System.Threading.CancellationToken cancellationToken = default)
    {
        await using System.Collections.Generic.IAsyncEnumerator<TFirst> enumerator1 = first.GetAsyncEnumerator(cancellationToken);
        await using System.Collections.Generic.IAsyncEnumerator<TSecond> enumerator2 = second.GetAsyncEnumerator(cancellationToken);

        while (await enumerator1.MoveNextAsync() && await enumerator2.MoveNextAsync())
        {
            yield return (enumerator1.Current, enumerator2.Current);
        }
    }

    public static async System.Collections.Generic.IAsyncEnumerable<(TFirst First, TSecond Second, TThird Third)> Zip<TFirst, TSecond, TThird>(this System.Collections.Generic.IAsyncEnumerable<TFirst> first, System.Collections.Generic.IAsyncEnumerable<TSecond> second, System.Collections.Generic.IAsyncEnumerable<TThird> third, [System.Runtime.CompilerServices.EnumeratorCancellation] System.Threading.CancellationToken cancellationToken = default)
    {
        await using System.Collections.Generic.IAsyncEnumerator<TFirst> enumerator1 = first.GetAsyncEnumerator(cancellationToken);
        await using System.Collections.Generic.IAsyncEnumerator<TSecond> enumerator2 = second.GetAsyncEnumerator(cancellationToken);
        await using System.Collections.Generic.IAsyncEnumerator<TThird> enumerator3 = third.GetAsyncEnumerator(cancellationToken);

        while (await enumerator1.MoveNextAsync() && await enumerator2.MoveNextAsync() && await enumerator3.MoveNextAsync())
        {
            yield return (enumerator1.Current, enumerator2.Current, enumerator3.Current);
        }
    }
}

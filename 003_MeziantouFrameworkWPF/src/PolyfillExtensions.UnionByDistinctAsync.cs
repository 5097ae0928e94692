/*
 * Lazily merges two async sequences into one that keeps only the first item for each key, and
 * filters an async sequence by a predicate. Both UnionBy overloads build one HashSet of keys from
 * the optional comparer. They fill it while reading the first source to its end and then the
 * second, so the second source is not read until the first completes. Keys come from either an
 * awaited selector that also gets the cancellation token or a plain synchronous one.
 */
#pragma warning disable
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

#region Extensions
internal static partial class PolyfillExtensions
{
    public static async System.Collections.Generic.IAsyncEnumerable<TSource> UnionBy<TSource, TKey>(this System.Collections.Generic.IAsyncEnumerable<TSource> first, System.Collections.Generic.IAsyncEnumerable<TSource> second, Func<TSource, System.Threading.CancellationToken, ValueTask<TKey>> keySelector, IEqualityComparer<TKey>? comparer = null, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // A null comparer makes the HashSet use the default equality comparer for TKey. The set is
        // created per enumeration, so each enumeration of the result starts with no keys.
        var hashSet = new System.Collections.Generic.HashSet<TKey>(comparer);

        await using (var enumerator = first.WithCancellation(cancellationToken).GetAsyncEnumerator())
        {
            while (await enumerator.MoveNextAsync())
            {
                var t = enumerator.Current;
                var key = await keySelector(t, cancellationToken);
                // Add returns false for a key already seen in either source. With keys 1,2 in the
                // first source and 2,3 in the second, the output is the items for keys 1, 2 and 3,
                // and the second source's key-2 item is dropped.
                if (hashSet.Add(key))
                {
                    yield return t;
                }
            }
        }

        await using (var enumerator = second.WithCancellation(cancellationToken).GetAsyncEnumerator())
        {
            while (await enumerator.MoveNextAsync())
            {
                var t = enumerator.Current;
                var key = await keySelector(t, cancellationToken);
                if (hashSet.Add(key))
                {
                    yield return t;
                }
            }
        }
    }

    public static async System.Collections.Generic.IAsyncEnumerable<TSource> UnionBy<TSource, TKey>(this System.Collections.Generic.IAsyncEnumerable<TSource> first, System.Collections.Generic.IAsyncEnumerable<TSource> second, Func<TSource, TKey> keySelector, IEqualityComparer<TKey>? comparer = null, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var hashSet = new System.Collections.Generic.HashSet<TKey>(comparer);

        await using (var enumerator = first.WithCancellation(cancellationToken).GetAsyncEnumerator())
        {
            while (await enumerator.MoveNextAsync())
            {
                var t = enumerator.Current;
                // Same rule as the awaited overload, but the selector is called synchronously and
                // gets no token.
                if (hashSet.Add(keySelector(t)))
                {
                    yield return t;
                }
            }
        }

        await using (var enumerator = second.WithCancellation(cancellationToken).GetAsyncEnumerator())
        {
            while (await enumerator.MoveNextAsync())
            {
                var t = enumerator.Current;
                if (hashSet.Add(keySelector(t)))
                {
                    yield return t;
                }
            }
        }
    }

    public static async System.Collections.Generic.IAsyncEnumerable<TSource> DistinctAsync<TSource>(this System.Collections.Generic.IAsyncEnumerable<TSource> source, Func<TSource, bool> predicate, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        await using (var enumerator = source.WithCancellation(cancellationToken).GetAsyncEnumerator())
        {
            while (await enumerator.MoveNextAsync())
            {
                // An item is kept only when the predicate returns true. No keys are tracked, so
                // repeated items pass through.
                if (predicate(enumerator.Current))
                {
                    yield return enumerator.Current;
                }
            }
        }
    }

}
#endregion

/*
 * Adds LINQ-style async operators to IAsyncEnumerable: an indexed Where, Where overloads with
 * awaited predicates, Zip for pairs, triples and selector results, and AggregateBy, which folds
 * elements into one accumulator per key. Each method is a lazy async iterator, so nothing runs
 * until the result is enumerated. The EnumeratorCancellation token is passed to every source
 * enumerator and to every awaited callback.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

internal static partial class PolyfillExtensions
{
    internal static async IAsyncEnumerable<TSource> Where<TSource>(this IAsyncEnumerable<TSource> source, Func<TSource, int, bool> predicate, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // Starting at -1 and incrementing before the predicate runs gives the first element index
        // 0, the second index 1, and so on, counting skipped elements too.
        var index = -1;
        // WithCancellation hands the combined token to the source enumerator, so cancelling either
        // the argument or the consumer's token stops the source.
        await foreach (var value in source.WithCancellation(cancellationToken).ConfigureAwait(false))
        {
            // After int.MaxValue elements, the increment throws OverflowException instead of
            // wrapping to a negative index.
            checked
            {
                index++;
            }

            if (predicate(value, index))
            {
                yield return value;
            }
        }
    }

    internal static async IAsyncEnumerable<TSource> Where<TSource>(this IAsyncEnumerable<TSource> source, Func<TSource, int, CancellationToken, ValueTask<bool>> predicate, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var index = -1;
        await foreach (var value in source.WithCancellation(cancellationToken).ConfigureAwait(false))
        {
            checked
            {
                index++;
            }

            // The predicate is awaited for each element before the next one is pulled, so
            // predicate calls never overlap.
            if (await predicate.Invoke(value, index, cancellationToken).ConfigureAwait(false))
            {
                yield return value;
            }
        }
    }

    internal static async IAsyncEnumerable<TSource> Where<TSource>(this IAsyncEnumerable<TSource> source, Func<TSource, CancellationToken, ValueTask<bool>> predicate, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        await foreach (var value in source.WithCancellation(cancellationToken).ConfigureAwait(false))
        {
            // Elements are tested in source order, and only those whose awaited predicate returns
            // true are passed on.
            if (await predicate.Invoke(value, cancellationToken).ConfigureAwait(false))
            {
                yield return value;
            }
        }
    }

    internal static async IAsyncEnumerable<(TFirst First, TSecond Second)> Zip<TFirst, TSecond>(this IAsyncEnumerable<TFirst> first, IAsyncEnumerable<TSecond> second, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // Both enumerators get the same token, and the await using lines dispose them when
        // iteration ends, breaks or throws.
        var firstAsyncEnumerator = first.GetAsyncEnumerator(cancellationToken);
        var secondAsyncEnumerator = second.GetAsyncEnumerator(cancellationToken);
        await using var firstAsyncEnumeratorDispose = firstAsyncEnumerator.ConfigureAwait(false);
        await using var secondAsyncEnumeratorDispose = secondAsyncEnumerator.ConfigureAwait(false);
        // The first sequence is advanced before the second, so when the first runs out, the second
        // is not advanced again and its remaining items are never read.
        while (await firstAsyncEnumerator.MoveNextAsync().ConfigureAwait(false))
        {
            if (await secondAsyncEnumerator.MoveNextAsync().ConfigureAwait(false))
            {
                yield return (firstAsyncEnumerator.Current, secondAsyncEnumerator.Current);
            }
            else
            {
                // When the second sequence ends first, output stops there, so the result is as
                // long as the shorter input. For example, 3 and 5 items give 3 pairs.
                yield break;
            }
        }
    }

    internal static async IAsyncEnumerable<(TFirst First, TSecond Second, TThird Third)> Zip<TFirst, TSecond, TThird>(this IAsyncEnumerable<TFirst> first, IAsyncEnumerable<TSecond> second, IAsyncEnumerable<TThird> third, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var firstAsyncEnumerator = first.GetAsyncEnumerator(cancellationToken);
        var secondAsyncEnumerator = second.GetAsyncEnumerator(cancellationToken);
        var thirdAsyncEnumerator = third.GetAsyncEnumerator(cancellationToken);
        await using var firstAsyncEnumeratorDispose = firstAsyncEnumerator.ConfigureAwait(false);
        await using var secondAsyncEnumeratorDispose = secondAsyncEnumerator.ConfigureAwait(false);
        await using var thirdAsyncEnumeratorDispose = thirdAsyncEnumerator.ConfigureAwait(false);
        while (await firstAsyncEnumerator.MoveNextAsync().ConfigureAwait(false))
        {
            // The && short-circuits. If the second sequence is exhausted, the third is not
            // advanced, and iteration stops as soon as any sequence ends.
            if (await secondAsyncEnumerator.MoveNextAsync().ConfigureAwait(false) && await thirdAsyncEnumerator.MoveNextAsync().ConfigureAwait(false))
            {
                yield return (firstAsyncEnumerator.Current, secondAsyncEnumerator.Current, thirdAsyncEnumerator.Current);
            }
            else
            {
                yield break;
            }
        }

    }

    internal static async IAsyncEnumerable<TResult> Zip<TFirst, TSecond, TResult>(this IAsyncEnumerable<TFirst> first, IAsyncEnumerable<TSecond> second, Func<TFirst, TSecond, CancellationToken, ValueTask<TResult>> resultSelector, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var firstAsyncEnumerator = first.GetAsyncEnumerator(cancellationToken);
        var secondAsyncEnumerator = second.GetAsyncEnumerator(cancellationToken);
        await using var firstAsyncEnumeratorDispose = firstAsyncEnumerator.ConfigureAwait(false);
        await using var secondAsyncEnumeratorDispose = secondAsyncEnumerator.ConfigureAwait(false);
        while (await firstAsyncEnumerator.MoveNextAsync().ConfigureAwait(false))
        {
            if (await secondAsyncEnumerator.MoveNextAsync().ConfigureAwait(false))
            {
                // The selector is awaited for each pair before it is yielded, so the next items
                // are not pulled until the current result is ready.
                yield return await resultSelector.Invoke(firstAsyncEnumerator.Current, secondAsyncEnumerator.Current, cancellationToken).ConfigureAwait(false);
            }
            else
            {
                yield break;
            }
        }
    }

    internal static async IAsyncEnumerable<TResult> Zip<TFirst, TSecond, TResult>(this IAsyncEnumerable<TFirst> first, IAsyncEnumerable<TSecond> second, Func<TFirst, TSecond, TResult> resultSelector, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var firstAsyncEnumerator = first.GetAsyncEnumerator(cancellationToken);
        var secondAsyncEnumerator = second.GetAsyncEnumerator(cancellationToken);
        await using var firstAsyncEnumeratorDispose = firstAsyncEnumerator.ConfigureAwait(false);
        await using var secondAsyncEnumeratorDispose = secondAsyncEnumerator.ConfigureAwait(false);
        while (await firstAsyncEnumerator.MoveNextAsync().ConfigureAwait(false))
        {
            if (await secondAsyncEnumerator.MoveNextAsync().ConfigureAwait(false))
            {
                // Same pairing rule as the tuple Zip, but the synchronous selector projects each
                // pair directly.
                yield return resultSelector(firstAsyncEnumerator.Current, secondAsyncEnumerator.Current);
            }
            else
            {
                yield break;
            }
        }
    }

    internal static async IAsyncEnumerable<KeyValuePair<TKey, TAccumulate>> AggregateBy<TSource, TKey, TAccumulate>(
        this IAsyncEnumerable<TSource> source,
        Func<TSource, CancellationToken, ValueTask<TKey>> keySelector,
        Func<TKey, CancellationToken, ValueTask<TAccumulate>> seedSelector,
        Func<TAccumulate, TSource, CancellationToken, ValueTask<TAccumulate>> func,
        IEqualityComparer<TKey>? keyComparer,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // A null keyComparer makes the dictionary use the default equality comparer for TKey. A
        // null key makes the dictionary throw.
        var dictionary = new Dictionary<TKey, TAccumulate>(keyComparer);

        // The whole source is consumed here before anything is yielded, so the first result
        // appears only after the source ends.
        await foreach (var element in source.WithCancellation(cancellationToken))
        {
            var key = await keySelector(element, cancellationToken);

            // The seed selector runs once per distinct key, on its first occurrence only.
            if (!dictionary.TryGetValue(key, out var accumulator))
            {
                accumulator = await seedSelector(key, cancellationToken);
            }

            // Worked example: for 1, 2, 3, 4 with key x % 2, seed 0 and func acc + x, key 1
            // accumulates 0+1+3 = 4 and key 0 accumulates 0+2+4 = 6.
            dictionary[key] = await func(accumulator!, element, cancellationToken);
        }

        // One pair per distinct key is yielded, in the dictionary's enumeration order.
        foreach (var item in dictionary)
        {
            yield return item;
        }
    }
}

/*
 * Adds Chunk, Concat, DefaultIfEmpty and Distinct as extension methods on async streams. Each
 * public method passes its arguments to a static local async iterator, so nothing runs and no
 * exception surfaces until the caller starts enumerating. The EnumeratorCancellation attribute
 * merges the token given here with any token the caller later applies through WithCancellation.
 * Only Chunk buffers items, one chunk at a time, and only Distinct remembers earlier items.
 */
using System.Collections.Immutable;

internal static partial class PolyfillExtensions
{
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Reliability", "CA2007:Consider calling ConfigureAwait on the awaited task", Justification = "task is awaited")]
    public static global::System.Collections.Generic.IAsyncEnumerable<TSource[]> Chunk<TSource>(
        this global::System.Collections.Generic.IAsyncEnumerable<TSource> source,
        int size,
        global::System.Threading.CancellationToken cancellationToken = default)
    {
        return Core(source, size, cancellationToken);

        static async global::System.Collections.Generic.IAsyncEnumerable<TSource[]> Core(
            global::System.Collections.Generic.IAsyncEnumerable<TSource> source,
            int size,
            [global::System.Runtime.CompilerServices.EnumeratorCancellation] global::System.Threading.CancellationToken cancellationToken)
        {
            // A zero size makes the first item's store throw IndexOutOfRangeException, though an
            // empty source then yields nothing.
            var chunk = new TSource[size];

            var i = 0;
            await foreach (var item in source.WithCancellation(cancellationToken))
            {
                chunk[i] = item;
                i++;

                // With seven items and a size of 3, this yields [a,b,c] and [d,e,f] and leaves g
                // for the tail below.
                if (i == size)
                {
                    yield return chunk;

                    // A new array is needed because the yielded one now belongs to the consumer,
                    // and refilling it would overwrite a chunk the caller may still hold.
                    chunk = new TSource[size];
                    i = 0;
                }
            }

            if (i > 0)
            {
                // The range copies only the filled slots, so the seven-item example ends with [g]
                // rather than [g, default, default].
                yield return chunk[..i];
            }
        }
    }

    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Reliability", "CA2007:Consider calling ConfigureAwait on the awaited task", Justification = "task is awaited")]
    public static global::System.Collections.Generic.IAsyncEnumerable<TSource> Concat<TSource>(
        this global::System.Collections.Generic.IAsyncEnumerable<TSource> first,
        global::System.Collections.Generic.IAsyncEnumerable<TSource> second,
        global::System.Threading.CancellationToken cancellationToken = default)
    {
        return Core(first, second, cancellationToken);

        static async global::System.Collections.Generic.IAsyncEnumerable<TSource> Core(
            global::System.Collections.Generic.IAsyncEnumerable<TSource> first,
            global::System.Collections.Generic.IAsyncEnumerable<TSource> second,
            [global::System.Runtime.CompilerServices.EnumeratorCancellation] global::System.Threading.CancellationToken cancellationToken)
        {
            // The second sequence is not enumerated until the first finishes, and an exception
            // from the first ends enumeration before the second is touched.
            await foreach (var item in first.WithCancellation(cancellationToken))
            {
                yield return item;
            }

            await foreach (var item in second.WithCancellation(cancellationToken))
            {
                yield return item;
            }
        }
    }

    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Reliability", "CA2007:Consider calling ConfigureAwait on the awaited task", Justification = "task is awaited")]
    public static global::System.Collections.Generic.IAsyncEnumerable<TSource> DefaultIfEmpty<TSource>(
        this global::System.Collections.Generic.IAsyncEnumerable<TSource> source,
        TSource defaultValue,
        global::System.Threading.CancellationToken cancellationToken = default)
    {
        return Core(source, defaultValue, cancellationToken);

        static async global::System.Collections.Generic.IAsyncEnumerable<TSource> Core(
            global::System.Collections.Generic.IAsyncEnumerable<TSource> source,
            TSource defaultValue,
            [global::System.Runtime.CompilerServices.EnumeratorCancellation] global::System.Threading.CancellationToken cancellationToken)
        {
            // The enumerator is driven by hand so an empty source can be detected before anything
            // is yielded, and await using disposes it even when the consumer stops early.
            await using var enumerator = source.GetAsyncEnumerator(cancellationToken);
            if (!await enumerator.MoveNextAsync())
            {
                yield return defaultValue;
                yield break;
            }

            // A do-while is used because the first MoveNextAsync already moved to an item that
            // must not be skipped.
            do
            {
                yield return enumerator.Current;
            }
            while (await enumerator.MoveNextAsync());
        }
    }

    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Reliability", "CA2007:Consider calling ConfigureAwait on the awaited task", Justification = "task is awaited")]
    public static global::System.Collections.Generic.IAsyncEnumerable<TSource> Distinct<TSource>(
        this global::System.Collections.Generic.IAsyncEnumerable<TSource> source,
        global::System.Collections.Generic.IEqualityComparer<TSource>? comparer = null,
        global::System.Threading.CancellationToken cancellationToken = default)
    {
        return Core(source, comparer, cancellationToken);

        static async global::System.Collections.Generic.IAsyncEnumerable<TSource> Core(
            global::System.Collections.Generic.IAsyncEnumerable<TSource> source,
            global::System.Collections.Generic.IEqualityComparer<TSource>? comparer,
            [global::System.Runtime.CompilerServices.EnumeratorCancellation] global::System.Threading.CancellationToken cancellationToken)
        {
            await using var enumerator = source.GetAsyncEnumerator(cancellationToken);
            // A null comparer makes the set fall back to the default equality comparer for
            // TSource.
            var set = new global::System.Collections.Generic.HashSet<TSource>(comparer);
            while (await enumerator.MoveNextAsync())
            {
                var item = enumerator.Current;
                // Add returns false for an item equal to one already seen, so only first
                // occurrences are yielded, in source order, and every distinct item stays in
                // memory until enumeration ends.
                if (set.Add(item))
                {
                    yield return item;
                }
            }
        }
    }
}

/*
 * Provides score and interval value types, time helpers that work in seconds, and read-only
 * collections that compare by content and read and write JSON. DateExtensions turns second counts
 * into DateTimeOffset ticks, and DateInterval builds on it for its durations and end times. Each
 * collection copies its input when built and exposes no way to change it. List and set collection
 * expressions go through the static Create methods. The JsonConverter attribute on each collection
 * sends serialization to the factory, which builds the matching converter by reflection. Each
 * converter reads through a plain List or Dictionary, then wraps the result.
 */
namespace RalneTec.Core;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;

public sealed record Meters
{
    public const double MinimumScore = 0.0;
    public const double MaximumScore = 10.0;

    /// <summary>
    /// A shared instance with all four values at MinimumScore.
    /// </summary>
    public static Meters Floor { get; } = new Meters(MinimumScore, MinimumScore, MinimumScore, MinimumScore);

    public double LockedIn { get; init; }
    public double Productivity { get; init; }
    public double DeepInThought { get; init; }
    public double Chaos { get; init; }

    /// <summary>
    /// Stores the four values as given, with no check against the score constants.
    /// </summary>
    public Meters(double lockedIn, double productivity, double deepInThought, double chaos)
    {
        this.LockedIn = lockedIn;
        this.Productivity = productivity;
        this.DeepInThought = deepInThought;
        this.Chaos = chaos;
    }
}

public readonly record struct ClosedRange<T> where T: IComparable<T>
{
    public T LowerBound { get; }
    public T UpperBound { get; }

    public ClosedRange(T lowerBound, T upperBound)
    {
        // Equal bounds are allowed and give a range holding a single value, so only a strictly
        // lower upper bound is rejected.
        if (upperBound.CompareTo(lowerBound) < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(upperBound), "upperBound must not be below lowerBound");
        }

        this.LowerBound = lowerBound;
        this.UpperBound = upperBound;
    }

    /// <summary>
    /// True when the value lies between the bounds, both included.
    /// </summary>
    public bool Contains(T value) => value.CompareTo(this.LowerBound) >= 0 && value.CompareTo(this.UpperBound) <= 0;
}

public static class DateExtensions
{
    /// <summary>
    /// Converts seconds to 100-nanosecond ticks and rounds to the nearest tick, so 1.5 seconds adds
    /// 15,000,000 ticks. Math.Round's default rounds midpoints to even, so a 0.5-tick remainder
    /// goes to the even neighbour.
    /// </summary>
    public static DateTimeOffset AddingTimeInterval(this DateTimeOffset value, double timeInterval)
        => value.AddTicks((long)Math.Round(timeInterval * TimeSpan.TicksPerSecond));

    /// <summary>
    /// Whole ticks divided by ticks per second gives fractional seconds. For example, 90 minutes
    /// after date gives 5400.0, and the result is negative when value comes before date.
    /// </summary>
    public static double TimeIntervalSince(this DateTimeOffset value, DateTimeOffset date)
        => (value - date).Ticks / (double)(TimeSpan.TicksPerSecond);

    /// <summary>
    /// Seconds since the Unix epoch, with a fractional part; FromTimeIntervalSince1970 reverses it,
    /// up to tick rounding.
    /// </summary>
    public static double TimeIntervalSince1970(this DateTimeOffset value)
        => value.TimeIntervalSince(DateTimeOffset.UnixEpoch);

    public static DateTimeOffset FromTimeIntervalSince1970(double timeInterval)
        => DateTimeOffset.UnixEpoch.AddingTimeInterval(timeInterval);
}

/// <summary>
/// A date interval starting at <see cref="DateInterval.Start"/> and ending at <see cref="DateInterval.End"/>.
/// </summary>
public readonly record struct DateInterval : IComparable<DateInterval>
{
    public DateTimeOffset Start { get; }
    public DateTimeOffset End { get; }

    /// <summary>
    /// Seconds between End and Start; the constructors keep End at or after Start, so this is never
    /// negative.
    /// </summary>
    public double Duration => this.End.TimeIntervalSince(this.Start);

    /// <summary>
    /// A zero-length interval at the current UTC time. The `default` keyword skips this constructor
    /// and gives both ends as DateTimeOffset's zero value.
    /// </summary>
    public DateInterval() : this(DateTimeOffset.UtcNow, 0) { }

    public DateInterval(DateTimeOffset start, DateTimeOffset end)
    {
        // End equal to start is accepted and gives a zero-length interval.
        if (end < start)
        {
            throw new ArgumentOutOfRangeException(nameof(end), "end must not precede start");
        }

        this.Start = start;
        this.End = end;
    }

    public DateInterval(DateTimeOffset start, double duration)
    {
        // Written as a negated `>=` so NaN is rejected too, because every comparison with NaN is
        // false.
        if (!(duration >= 0))
        {
            throw new ArgumentOutOfRangeException(nameof(duration), "duration must not be negative");
        }

        this.Start = start;
        // The end is rounded to whole ticks by AddingTimeInterval.
        this.End = start.AddingTimeInterval(duration);
    }

    /// <summary>
    /// <c>true</c> if and only if <paramref name="date"/> lies between <see cref="DateInterval.Start"/> and <see cref="DateInterval.End"/>, inclusive.
    /// </summary>
    public bool Contains(DateTimeOffset date) => this.Start <= date && date <= this.End;

    /// <summary>
    /// <c>true</c> if and only if <c>this</c> and <paramref name="other"/> share at least one point in common.
    /// </summary>
    public bool Intersects(DateInterval other) => this.Contains(other.Start) || this.Contains(other.End) || other.Contains(this.Start) || other.Contains(this.End);

    /// <summary>
    /// Keeps the later start and the earlier end. For example, 10:00–11:00 with 10:30–12:00 gives
    /// 10:30–11:00. Intersects has already ensured the later start is not after the earlier end, so
    /// the constructor does not throw. Intervals that only touch (one ends as the other starts)
    /// give a zero-length interval instead of null.
    /// </summary>
    public DateInterval? Intersection(DateInterval with)
        => this.Intersects(with)
            ? new DateInterval(this.Start > with.Start ? this.Start : with.Start, this.End < with.End ? this.End : with.End)
            : null;

    /// <summary>
    /// Orders by start, and for equal starts puts the shorter interval first. The operators below
    /// all go through this method.
    /// </summary>
    public int CompareTo(DateInterval other)
    {
        int compareStart = this.Start.CompareTo(other.Start);

        if (compareStart == 0)
        {
            return this.Duration.CompareTo(other.Duration);
        }

        return compareStart;
    }

    public static bool operator <(DateInterval left, DateInterval right) => left.CompareTo(right) < 0;

    public static bool operator >(DateInterval left, DateInterval right) => left.CompareTo(right) > 0;

    public static bool operator <=(DateInterval left, DateInterval right) => left.CompareTo(right) <= 0;

    public static bool operator >=(DateInterval left, DateInterval right) => left.CompareTo(right) >= 0;
}


#region Collections

/// <summary>
/// The CollectionBuilder attribute makes a collection expression such as `[1, 2]` typed as
/// EquatableList&lt;int&gt; call EquatableList.Create.
/// </summary>
[CollectionBuilder(typeof(EquatableList), nameof(EquatableList.Create))]
[JsonConverter(typeof(EquatableCollectionJsonConverterFactory))]
public sealed class EquatableList<T>: IReadOnlyList<T>, IEquatable<EquatableList<T>>
{
    /// <summary>
    /// A private copy made in the constructor; no member writes to it afterwards, so the contents
    /// stay fixed after construction.
    /// </summary>
    private readonly T[] items;

    public static EquatableList<T> Empty { get; } = new EquatableList<T>();

    public int Count => this.items.Length;

    public EquatableList()
    {
        this.items = [];
    }

    public EquatableList(IEnumerable<T> items)
    {
        this.items = items.ToArray();
    }

    public T this[int index] => this.items[index];

    IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)this.items).GetEnumerator();

    /// <summary>
    /// Element-by-element equality, in order, using the default comparer for T. A null other gives
    /// false.
    /// </summary>
    public bool Equals(EquatableList<T>? other)
    {
        return other is not null && this.items.SequenceEqual(other.items);
    }

    public override bool Equals(object? obj) => this.Equals(obj as EquatableList<T>);

    /// <summary>
    /// Adds elements in order, so the same items in a different order usually hash differently,
    /// which matches the order-sensitive Equals.
    /// </summary>
    public override int GetHashCode()
    {
        var hash = new HashCode();

        foreach (var item in this.items)
        {
            hash.Add(item);
        }

        return hash.ToHashCode();
    }

    public override string ToString() => $"[{string.Join(", ", this.items)}]";

    /// <summary>
    /// Two nulls are equal; a null and a non-null list are not.
    /// </summary>
    public static bool operator ==(EquatableList<T>? left, EquatableList<T>? right) =>
        left is not null ? left.Equals(right) : right is null;

    public static bool operator !=(EquatableList<T>? left, EquatableList<T>? right) =>
        !(left == right);

    /// <summary>
    /// Copies the array, so later changes to the source array do not show in the list.
    /// </summary>
    public static implicit operator EquatableList<T>(T[] items) => new EquatableList<T>(items);

    public static implicit operator EquatableList<T>(List<T> items) => new EquatableList<T>(items);
}

public static class EquatableList
{
    /// <summary>
    /// The span is copied to an array and then copied again by the constructor.
    /// </summary>
    public static EquatableList<T> Create<T>(ReadOnlySpan<T> items) => new EquatableList<T>(items.ToArray());

    public static EquatableList<T> ToEquatableList<T>(this IEnumerable<T> items) => new(items);
}

[CollectionBuilder(typeof(EquatableSet), nameof(EquatableSet.Create))]
[JsonConverter(typeof(EquatableCollectionJsonConverterFactory))]
public sealed class EquatableSet<T>: IReadOnlySet<T>, IEquatable<EquatableSet<T>>
{
    private readonly HashSet<T> items;

    public static EquatableSet<T> Empty { get; } = new EquatableSet<T>();

    public int Count => this.items.Count;

    public EquatableSet()
    {
        this.items = [];
    }

    /// <summary>
    /// Duplicate items collapse under the default equality comparer for T, so {1, 1, 2} holds two
    /// items.
    /// </summary>
    public EquatableSet(IEnumerable<T> items)
    {
        var set = new HashSet<T>();

        foreach (var item in items)
        {
            set.Add(item);
        }

        this.items = set;
    }

    public bool Contains(T item) => this.items.Contains(item);

    public bool IsProperSubsetOf(IEnumerable<T> other) => this.items.IsProperSubsetOf(other);

    public bool IsProperSupersetOf(IEnumerable<T> other) => this.items.IsProperSupersetOf(other);

    public bool IsSubsetOf(IEnumerable<T> other) => this.items.IsSubsetOf(other);

    public bool IsSupersetOf(IEnumerable<T> other) => this.items.IsSupersetOf(other);

    public bool Overlaps(IEnumerable<T> other) => this.items.Overlaps(other);

    public bool SetEquals(IEnumerable<T> other) => this.items.SetEquals(other);

    IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    public IEnumerator<T> GetEnumerator() => this.items.GetEnumerator();

    public bool Equals(EquatableSet<T>? other)
    {
        // The count check is a fast early exit before the full SetEquals comparison.
        return other is not null && this.items.Count == other.items.Count && this.items.SetEquals(other.items);
    }

    public override bool Equals(object? obj) => this.Equals(obj as EquatableSet<T>);

    /// <summary>
    /// Sums the item hashes, so the result does not depend on HashSet's unspecified enumeration
    /// order. {a, b} and {b, a} give the same value, as Equals requires. Null items add 0, and the
    /// sum wraps on overflow in C#'s default unchecked context.
    /// </summary>
    public override int GetHashCode()
    {
        int hash = 0;

        foreach (var item in items)
        {
            hash += item is null ? 0 : EqualityComparer<T>.Default.GetHashCode(item);
        }

        return hash;
    }

    public override string ToString() => $"[{string.Join(", ", this.items)}]";

    public static bool operator ==(EquatableSet<T>? left, EquatableSet<T>? right) =>
        left is not null ? left.Equals(right) : right is null;

    public static bool operator !=(EquatableSet<T>? left, EquatableSet<T>? right) =>
        !(left == right);

    public static implicit operator EquatableSet<T>(T[] items) => new EquatableSet<T>(items);

    /// <summary>
    /// Copies into a new HashSet that uses the default comparer for T.
    /// </summary>
    public static implicit operator EquatableSet<T>(HashSet<T> items) => new EquatableSet<T>(items);
}

public static class EquatableSet
{
    public static EquatableSet<T> Create<T>(ReadOnlySpan<T> items) => new EquatableSet<T>(items.ToArray());

    public static EquatableSet<T> ToEquatableSet<T>(this IEnumerable<T> items) => new(items);
}

[JsonConverter(typeof(EquatableCollectionJsonConverterFactory))]
public sealed class EquatableDictionary<TKey, TValue>: IReadOnlyDictionary<TKey, TValue>, IEquatable<EquatableDictionary<TKey, TValue>> where TKey: notnull
{
    private readonly Dictionary<TKey, TValue> items;

    public static EquatableDictionary<TKey, TValue> Empty { get; } = new EquatableDictionary<TKey, TValue>();

    public int Count => this.items.Count;
    public TValue this[TKey key] => this.items[key];
    public IEnumerable<TKey> Keys => this.items.Keys;
    public IEnumerable<TValue> Values => this.items.Values;

    public EquatableDictionary()
    {
        this.items = [];
    }

    /// <summary>
    /// Assigns by indexer rather than Add, so for a repeated key the later value replaces the
    /// earlier one instead of throwing.
    /// </summary>
    public EquatableDictionary(IEnumerable<KeyValuePair<TKey, TValue>> items)
    {
        this.items = new Dictionary<TKey, TValue>();

        foreach (var (key, value) in items)
        {
            this.items[key] = value;
        }
    }

    public bool ContainsKey(TKey key) => this.items.ContainsKey(key);

    public bool TryGetValue(TKey key, [MaybeNullWhen(false)] out TValue value) => this.items.TryGetValue(key, out value);

    IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => this.items.GetEnumerator();

    /// <summary>
    /// Equal counts plus every key of this being found in other means the key sets match. Values
    /// are then compared with the default comparer for TValue.
    /// </summary>
    public bool Equals(EquatableDictionary<TKey, TValue>? other)
    {
        if (other is null || other.items.Count != this.items.Count)
        {
            return false;
        }

        foreach (var (key, value) in items)
        {
            if (!other.items.TryGetValue(key, out var otherValue))
            {
                return false;
            }

            if (!EqualityComparer<TValue>.Default.Equals(value, otherValue))
            {
                return false;
            }
        }

        return true;
    }

    public override bool Equals(object? obj) => this.Equals(obj as EquatableDictionary<TKey, TValue>);

    /// <summary>
    /// Sums one combined hash per pair, so insertion order does not affect it.
    /// </summary>
    public override int GetHashCode()
    {
        int hash = 0;

        foreach (var (key, value) in items)
        {
            hash += HashCode.Combine(key!, value);
        }

        return hash;
    }

    public override string ToString() =>
        $"[{string.Join(", ", this.items.Select((item) => $"{item.Key}: {item.Value}"))}]";

    public static bool operator ==(EquatableDictionary<TKey, TValue>? left, EquatableDictionary<TKey, TValue>? right) =>
        left is not null ? left.Equals(right) : right is null;

    public static bool operator !=(EquatableDictionary<TKey, TValue>? left, EquatableDictionary<TKey, TValue>? right) =>
        !(left == right);

    public static implicit operator EquatableDictionary<TKey, TValue>(Dictionary<TKey, TValue> items) => new EquatableDictionary<TKey, TValue>(items);
}

public static class EquatableDictionary
{
    public static EquatableDictionary<TKey, TValue> ToEquatableDictionary<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> items) where TKey: notnull => new EquatableDictionary<TKey, TValue>(items);
    /// <summary>
    /// Projects each source item to a pair. Two items giving the same key keep the later item's
    /// value, because the constructor assigns by key.
    /// </summary>
    public static EquatableDictionary<TKey, TValue> ToEquatableDictionary<TSource, TKey, TValue>(this IEnumerable<TSource> items, Func<TSource, TKey> keySelector, Func<TSource, TValue> valueSelector) where TKey: notnull => new EquatableDictionary<TKey, TValue>(items.Select((item) => KeyValuePair.Create(keySelector(item), valueSelector(item))));
}

#endregion


#region JSON Serialization

public sealed class EquatableCollectionJsonConverterFactory : JsonConverterFactory
{
    /// <summary>
    /// Accepts only constructed generic types built from the three collection definitions.
    /// EquatableList&lt;int&gt; passes; a non-generic type returns false before
    /// GetGenericTypeDefinition can be called on it.
    /// </summary>
    public override bool CanConvert(Type typeToConvert)
    {
        if (!typeToConvert.IsGenericType) return false;
        var definition = typeToConvert.GetGenericTypeDefinition();
        return definition == typeof(EquatableList<>) || definition == typeof(EquatableSet<>) || definition == typeof(EquatableDictionary<,>);
    }

    /// <summary>
    /// Picks the converter that matches the definition, passing on the type arguments. CanConvert
    /// has already limited the input to three definitions, so the final branch is reached only for
    /// dictionaries. Activator uses each converter's parameterless constructor.
    /// </summary>
    public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options)
    {
        var definition = typeToConvert.GetGenericTypeDefinition();
        var args = typeToConvert.GetGenericArguments();
        var converterType = definition == typeof(EquatableList<>)
            ? typeof(EquatableListJsonConverter<>).MakeGenericType(args)
            : definition == typeof(EquatableSet<>) ? typeof(EquatableSetJsonConverter<>).MakeGenericType(args)
            : typeof(EquatableDictionaryJsonConverter<,>).MakeGenericType(args);
        return (JsonConverter)Activator.CreateInstance(converterType)!;
    }
}

sealed class EquatableListJsonConverter<T>: JsonConverter<EquatableList<T>>
{
    public override EquatableList<T> Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // Reads the JSON array into a List<T> using the same options, then wraps it. A null
        // deserialization result becomes a JsonException.
        var items = JsonSerializer.Deserialize<List<T>>(ref reader, options) ?? throw new JsonException("Expected an array");
        return new EquatableList<T>(items);
    }

    public override void Write(Utf8JsonWriter writer, EquatableList<T> value, JsonSerializerOptions options)
    {
        // Serializing as IEnumerable<T> writes a plain JSON array through the built-in handling.
        // Passing value as EquatableList<T> would send the call back to this converter.
        JsonSerializer.Serialize(writer, value.AsEnumerable(), options);
    }
}

sealed class EquatableSetJsonConverter<T>: JsonConverter<EquatableSet<T>>
{
    public override EquatableSet<T> Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // Repeated values in the JSON array collapse to one item in the resulting set.
        var items = JsonSerializer.Deserialize<List<T>>(ref reader, options) ?? throw new JsonException("Expected an array");
        return new EquatableSet<T>(items);
    }

    public override void Write(Utf8JsonWriter writer, EquatableSet<T> value, JsonSerializerOptions options)
    {
        // Writes the items as a JSON array in the set's enumeration order, which is not defined.
        JsonSerializer.Serialize(writer, value.AsEnumerable(), options);
    }
}

sealed class EquatableDictionaryJsonConverter<TKey, TValue>: JsonConverter<EquatableDictionary<TKey, TValue>> where TKey: notnull
{
    public override EquatableDictionary<TKey, TValue> Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // Reads a JSON object into a Dictionary first, so TKey must be a key type that
        // System.Text.Json can read from property names.
        var items = JsonSerializer.Deserialize<Dictionary<TKey, TValue>>(ref reader, options) ?? throw new JsonException("Expected an object");
        return new EquatableDictionary<TKey, TValue>(items);
    }

    public override void Write(Utf8JsonWriter writer, EquatableDictionary<TKey, TValue> value, JsonSerializerOptions options)
    {
        // Giving IReadOnlyDictionary as the type argument writes a JSON object through the
        // built-in dictionary handling rather than calling this converter again.
        JsonSerializer.Serialize<IReadOnlyDictionary<TKey, TValue>>(writer, value, options);
    }
}

#endregion

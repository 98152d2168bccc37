/*
 * Small LINQ-style and collection helpers used by the other files. ToStringV2 is the most visible
 * of them: logging, assertions and the test screens use it to print argument lists and sequences.
 * The dictionary, set and delegate helpers fold common check-then-act patterns into one call. The
 * Substring overloads cut a string at the last occurrence of a marker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Object = System.Object;

public static class CollectionExtensions {
    /// <summary>
    /// Calls Aggregate without a seed, so an empty source throws; ToStringV2 checks for empty
    /// before calling it.
    /// </summary>
    public static T ReduceFold<T>(this IEnumerable<T> source, Func<T, T, T> func) => source.Aggregate(func);

    public static IEnumerable<TResult> Map<TSource, TResult>(
        this IEnumerable<TSource> source,
        Func<TSource, TResult> selector
        ) => source.Select(selector);

    public static IEnumerable<T> Filter<T>(
        this IEnumerable<T> source,
        Func<T, bool> predicate
        ) => source.Where(predicate);

    /// <summary>
    /// Enumerates the whole sequence to count it; a collection resolves to the ICollection overload
    /// below, which reads Count directly.
    /// </summary>
    public static bool isNullOrEmpty<T>(this IEnumerable<T> self) => self == null || self.Count() == 0;

    /// <summary>
    /// Creates the list the first time a key is seen, so callers can append without checking for
    /// the key first.
    /// </summary>
    public static void AddV2<K, V>(this Dictionary<K, List<V>> self, K key, V value) {
        if (!self.ContainsKey(key)) {
            self.Add(key, new List<V>());
        }

        self[key].Add(value);
    }

    /// <summary>
    /// A null or empty source does nothing instead of throwing.
    /// </summary>
    public static void ForEach<T>(this IEnumerable<T> l, Action<T> a) {
        if (!l.isNullOrEmpty()) {
            foreach (var v in l) {
                a.Invoke(v);
            }
        }
    }

    /// <summary>
    /// Returns true only if every item was new. The &amp;= doesn't short-circuit, so every item is
    /// still added: set {1} plus [1, 2] adds 2 and returns false. An empty input returns true.
    /// </summary>
    public static bool AddRange<T>(this ISet<T> self, IEnumerable<T> enumerable) {
        var allAdded = true;
        foreach (var item in enumerable) {
            allAdded &= self.Add(item);
        }

        return allAdded;
    }

    public static bool InvokeIfNotNull(this Action self) {
        if (self == null) {
            return false;
        }

        self();
        return true;
    }

    public static bool InvokeIfNotNull<T>(this Action<T> self, T t) {
        if (self == null) {
            return false;
        }

        self(t);
        return true;
    }

    public static bool InvokeIfNotNull<T, V>(this Action<T, V> self, T t, V v) {
        if (self == null) {
            return false;
        }

        self(t, v);
        return true;
    }

    public static bool InvokeIfNotNull<T, V, U>(this Action<T, V, U> self, T t, V v, U u) {
        if (self == null) {
            return false;
        }

        self(t, v, u);
        return true;
    }

    public static string Substring(this string self, string end, bool includeEnd = true) {
        return self.Substring(0, end, includeEnd);
    }

    /// <summary>
    /// Cuts at the last match of end. For "a/b/c" with end "/", the match is at index 3, so
    /// includeEnd gives length 3+1-0=4 and "a/b/", while false gives "a/b". With no match the
    /// string comes back unchanged.
    /// </summary>
    public static string Substring(this string self, int startIndex, string end, bool includeEnd = true) {
        var endIndex = self.LastIndexOf(end);
        if (endIndex < 0) {
            return self;
        }

        var toAdd = includeEnd ? end.Length : 0;
        return self.Substring(startIndex, endIndex + toAdd - startIndex);
    }

    public static bool isNullOrEmpty<T>(this ICollection<T> self) {
        return self == null || self.Count == 0;
    }

    public static void AddOrReplace<T, V>(this IDictionary<T, V> self, T key, V value) {
        if (!self.ContainsKey(key)) {
            self.Add(key, value);
        } else {
            self[key] = value;
        }
    }

    /// <summary>
    /// Yields default(V) for a missing key, so a null or zero result can't tell a missing key from
    /// a stored default.
    /// </summary>
    public static V TryGetValue<K, V>(this IDictionary<K, V> target, K key) {
        V result;
        target.TryGetValue(key, out result);
        return result;
    }

    public static bool AddAll<T>(this HashSet<T> self, IEnumerable<T> enumerable) {
        var allAdded = true;
        foreach (var item in enumerable) {
            allAdded &= self.Add(item);
        }

        return allAdded;
    }
    #region ToStringV2

    public static string ToStringV2<T>(this IEnumerable<T> args) {
        return args.ToStringV2(toString);
    }

    /// <summary>
    /// Strings print as they are rather than as lists of characters, and nested sequences recurse,
    /// so [1, [2, 3], null] prints "[1, [2, 3], ]".
    /// </summary>
    static string toString<T>(T arg) {
        if (arg is string s) {
            return s;
        } else if (arg is System.Collections.IEnumerable list) {
            return list.Cast<Object>().ToStringV2();
        }
        
        return arg?.ToString() ?? "";
    }

    /// <summary>
    /// The caller's toString may return null; that item then prints as an empty string between its
    /// separators.
    /// </summary>
    public static string ToStringV2<T>(this IEnumerable<T> args, Func<T, string> toString) {
        if (args == null) {
            return "null";
        }

        if (args.isNullOrEmpty()) {
            return "[]";
        }

        return "[" +
               args.Map(x => toString(x) ?? "")
                   .ReduceFold((x, y) => x + ", " + y) + "]";
    }

    #endregion
}

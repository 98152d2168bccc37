/*
 * Checks the collection, delegate, string and reflection helpers by their results, null and empty
 * inputs included.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

// Windows, the flag UnitTestsInProgress and Console.Out are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests {
    public class CollectionExtensionsTests {
        [Fact]
        public void sequenceHelpersMapFilterFoldAndTreatNullAsEmpty() {
            // [1, 2, 3] keeps the odd 1 and 3, doubles them to 2 and 6, and folds them to 8.
            Assert.Equal(8, new[] {1, 2, 3}.Filter(x => x % 2 == 1).Map(x => x * 2).ReduceFold((a, b) => a + b));
            // A null sequence counts as empty rather than throwing.
            Assert.True(((IEnumerable<int>) null).isNullOrEmpty());
            Assert.False(Enumerable.Range(0, 1).isNullOrEmpty());
            Assert.True(new List<int>().isNullOrEmpty());
            var seen = new List<int>();
            // ForEach on a null array does nothing, so seen holds only 1 and 2.
            new[] {1, 2}.ForEach(seen.Add);
            ((int[]) null).ForEach(seen.Add);
            Assert.Equal(new[] {1, 2}, seen);
            // Folding has no seed, so an empty sequence throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => new int[0].ReduceFold((a, b) => a + b));
        }

        [Fact]
        public void dictionaryAndSetHelpers() {
            var lists = new Dictionary<string, List<int>>();
            // AddV2 appends to the list under the key and creates that list on first use.
            lists.AddV2("a", 1);
            lists.AddV2("a", 2);
            Assert.Equal(new[] {1, 2}, lists["a"]);

            var d = new Dictionary<string, int>();
            d.AddOrReplace("k", 1);
            d.AddOrReplace("k", 2);
            // TryGetValue returns the stored value, or the default 0 for an absent key.
            Assert.Equal(2, d.TryGetValue("k"));
            Assert.Equal(0, d.TryGetValue("missing"));

            ISet<int> set = new HashSet<int> {1};
            // AddRange returns true only when every element was new; {1, 3} gives false because 1
            // is present, yet 3 is still added, as the final order check shows.
            Assert.True(set.AddRange(new[] {2}));
            Assert.False(set.AddRange(new[] {1, 3}));
            var hashSet = new HashSet<int> {1};
            // AddAll on a HashSet acts alike: 1 is present, 4 is added, and false comes back.
            Assert.False(hashSet.AddAll(new[] {1, 4}));
            Assert.Equal(new[] {1, 2, 3}, set.OrderBy(x => x));
            Assert.Equal(new[] {1, 4}, hashSet.OrderBy(x => x));
        }

        [Fact]
        public void invokeIfNotNullCallsWithEveryArgumentCount() {
            var calls = new List<string>();
            // InvokeIfNotNull calls the delegate and returns true, for zero to three arguments; a
            // null delegate is not called and gives false.
            Assert.True(((Action) (() => calls.Add("0"))).InvokeIfNotNull());
            Assert.True(((Action<int>) (a => calls.Add("" + a))).InvokeIfNotNull(1));
            Assert.True(((Action<int, int>) ((a, b) => calls.Add("" + a + b))).InvokeIfNotNull(1, 2));
            Assert.True(((Action<int, int, int>) ((a, b, c) => calls.Add("" + a + b + c))).InvokeIfNotNull(1, 2, 3));
            Assert.Equal(new[] {"0", "1", "12", "123"}, calls);
            Assert.False(((Action<int>) null).InvokeIfNotNull(1));
        }

        [Fact]
        public void substringCutsAtTheLastMarker() {
            // The cut comes after the last marker, and the marker is kept by default. With false
            // it is dropped, giving "a/b"; a start index of 2 gives "b/"; without a marker the
            // whole string comes back.
            Assert.Equal("a/b/", "a/b/c".Substring("/"));
            Assert.Equal("a/b", "a/b/c".Substring("/", false));
            Assert.Equal("b/", "a/b/c".Substring(2, "/"));
            Assert.Equal("abc", "abc".Substring("/"));
        }

        [Fact]
        public void toStringV2PrintsNullEmptyAndNestedCollections() {
            // Elements are bracketed and joined with ", ", and a null collection prints as "null".
            Assert.Equal("[1, 2]", new[] {1, 2}.ToStringV2());
            Assert.Equal("null", ((int[]) null).ToStringV2());
            Assert.Equal("[]", new List<int>().ToStringV2());
            var nested = new List<List<string>> {new List<string> {"ab", "c"}, new List<string>()};
            // Nested collections are printed recursively, an empty one as "[]".
            Assert.Equal("[[ab, c], []]", nested.ToStringV2());
            // The formatter maps each element, and null becomes "x" because "x" + null is "x".
            Assert.Equal("[x1, x]", new int?[] {1, null}.ToStringV2(i => "x" + i));
        }

        [Fact]
        public void logPrintsTheMethodNameAndItsArguments() {
            var method = MethodBase.GetCurrentMethod();
            // NameV2 joins the declaring type's name and the method's name.
            Assert.Equal("CollectionExtensionsTests.logPrintsTheMethodNameAndItsArguments", method.NameV2());
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            // Console.Out is restored in finally, so a failure can't leave later tests writing
            // into the StringWriter.
            try {
                method.log(1, "a", null);
            } finally {
                Console.SetOut(console);
            }

            // log prints the name, then its arguments in brackets, with null printed as nothing.
            Assert.Equal(method.NameV2() + " [1, a, ]" + Environment.NewLine, output.ToString());
        }
    }
}

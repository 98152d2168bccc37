/*
 * Tests the runner UnitTest.RunAllTestsFoundInClassV2 and the assertion helpers through small
 * nested classes. It checks the results the runner records, its return value, the results window
 * it opens and its UnitTestsInProgress flag. Check names System.Diagnostics.Assert and Assert
 * names xUnit's, so the two don't clash. Windows are read and closed through ModalWindow.drive.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Xunit;
using Assert = Xunit.Assert;
using Check = System.Diagnostics.Assert;

namespace Tests {
    public class AssertTests {
        /// <summary>
        /// The runner is expected to pick up all four methods: two by their test prefix, the
        /// private one by its [Test] attribute, and the one taking a parameter, whose run ends in
        /// TargetParameterCountException.
        /// </summary>
        class Sample {
            public void testPasses() {
            }

            public void testFails() {
                Check.IsTrue(false, "sample failure");
            }

            [Test]
            void marked() {
            }

            public void testWithParameter(int x) {
            }
        }

        /// <summary>
        /// Has no failing test, so a run returns true and opens no window.
        /// </summary>
        class Passing {
            public void testPasses() {
            }
        }

        /// <summary>
        /// Each test passes a right value, then fails on a wrong one.
        /// </summary>
        class FilledAsserts {
            void testIsNotNull() {
                Check.IsNotNull(1, "right");
                Check.IsNotNull(null, "nothing");
            }

            void testAreEqual() {
                Check.AreEqual(1, 1, "right");
                Check.AreEqual(1, 2, "count");
            }

            void testAreNotEqual() {
                Check.AreNotEqual("a", "b", "right");
                Check.AreNotEqual("a", "a", "name");
            }

            void testAreNotEqualLists() {
                Check.AreNotEqualLists(new[] {1}, new[] {2}, "right");
                Check.AreNotEqualLists(new[] {1}, new[] {1}, "list");
            }

            void testFail() {
                Check.Fail("failed on purpose");
            }
        }

        /// <summary>
        /// When errorResult wraps the thrown exception, that exception's message is used; otherwise
        /// the type name of errorResult is used, as for testWithParameter.
        /// </summary>
        static string failureOf(UnitTest test) => test.errorResult.InnerException?.Message ?? test.errorResult.GetType().Name;

        [Fact]
        public void runnerRecordsEveryTestOfTheClass() {
            ISet<UnitTest> results = null;
            // False comes back because testFails and testWithParameter fail; the callback hands
            // over the set of results.
            Assert.False(UnitTest.RunAllTestsFoundInClassV2(new Sample(), r => results = r));
            // The names are sorted because a set has no order.
            Assert.Equal(
                new[] {"marked: passed", "testFails: sample failure", "testPasses: passed", "testWithParameter: TargetParameterCountException"},
                results.Select(r => r.methodToTest.Name + ": " + (r.isFailedTest ? failureOf(r) : "passed")).OrderBy(x => x)
            );
            // The flag must be cleared once the run ends.
            Assert.False(UnitTest.UnitTestsInProgress);
        }

        [Fact]
        public void resultsWindowOpensOnlyWhenATestFails() {
            // Sample has failing tests, so the results window opens: 4 tests run, 2 failed and 2
            // passed, each with a time in ms.
            var shown = ModalWindow.drive(() => UnitTest.RunAllTestsFoundInClassV2(new Sample()));
            Assert.Contains("4 Tests executed in class " + typeof(Sample), shown);
            Assert.Contains("2 test(s) FAILED!\n(FAILED) testFails [", shown);
            Assert.Contains("2 test(s) passed", shown);
            Assert.Matches(@"\(Ok\) testPasses \[\d+ms\]", shown);
            // A run without failures opens no window, so drive returns null.
            Assert.Null(ModalWindow.drive(() => Assert.True(UnitTest.RunAllTestsFoundInClassV2(new Passing()))));
        }

        [Fact]
        public void flagIsResetAfterACallbackThatThrows() {
            // An exception from the callback leaves the runner, yet the flag is still cleared
            // after it.
            Assert.Throws<InvalidOperationException>(
                () => UnitTest.RunAllTestsFoundInClassV2(new Passing(), r => throw new InvalidOperationException())
            );
            Assert.False(UnitTest.UnitTestsInProgress);
        }

        [Fact]
        public void failedAssertionOutsideARunOpensTheErrorWindow() {
            // Outside a run, a failed assertion opens an error window; Stop Execution throws an
            // exception that carries the assertion's message.
            var stopped = Assert.Throws<Exception>(() => ModalWindow.drive(() => Check.IsTrue(false, "stop here"), "Stop Execution"));
            Assert.Equal("stop here", stopped.Message);
            // Ignore lets execution go on, and the window's texts include the message.
            Assert.Contains("go on", ModalWindow.drive(() => Check.IsTrue(false, "go on"), "Ignore"));
        }

        [Fact]
        public void filledAssertsPassOnRightValuesAndFailOnWrongOnes() {
            ISet<UnitTest> results = null;
            UnitTest.RunAllTestsFoundInClassV2(new FilledAsserts(), r => results = r);
            // Only the second call in each test fails, so each message names the wrong value; for
            // example, AreEqual(1, 2, "count") reads "count is 2, expected 1".
            Assert.Equal(
                new[] {
                    "testAreEqual: count is 2, expected 1",
                    "testAreNotEqual: name is a, expected another value",
                    "testAreNotEqualLists: list is [1], expected another list",
                    "testFail: failed on purpose",
                    "testIsNotNull: nothing is null"
                },
                results.Select(r => r.methodToTest.Name + ": " + failureOf(r)).OrderBy(x => x)
            );
        }
    }
}

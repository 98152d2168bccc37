/*
 * Debug-only assertions plus a small reflection-based test runner, joined by one flag.
 * RunAllTestsFoundInClassV2 sets UnitTestsInProgress, invokes each test method, and clears the
 * flag in a finally once results are reported. While the flag is set, a failed assertion throws,
 * and the runner records that as the test's failure. Outside a run, a failed assertion opens a
 * modal error window where Stop throws and Ignore returns so execution continues. Results go to
 * the caller's callback or, when any test failed, to a default results window.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using com.zenterio;

namespace System.Diagnostics {
    public static class Assert {
        /// <summary>
        /// Check if condition is true, otherwise throw exception or crash with error screen.
        /// </summary>
        /// <param name="message">Exception message</param>
        /// <param name="condition">If condition is false</param>
        [Conditional("DEBUG")]
        public static void IsTrue(bool condition, string message) {
            if (!condition) {
                // Throwing during a test run lets RunTest catch the failure instead of blocking
                // the run on an error window.
                if (UnitTest.UnitTestsInProgress) {
                    throw new Exception(message);
                } else {
                    showErrorScreen(message);
                }
            }
        }

        [Conditional("DEBUG")]
        public static void IsNotNull(object o, string varName) {
            IsTrue(o != null, varName + " is null");
        }

        [Conditional("DEBUG")]
        public static void AreEqual<T>(IEquatable<T> expected, IEquatable<T> actual, string varName = "") {
            // object.Equals handles null on either side; the message string is built on every
            // call, whether the check passes or not.
            IsTrue(Equals(expected, actual), varName + " is " + actual + ", expected " + expected);
        }

        [Conditional("DEBUG")]
        public static void AreNotEqual<T>(IEquatable<T> expected, IEquatable<T> actual, string varName = "") {
            IsTrue(!Equals(expected, actual), varName + " is " + actual + ", expected another value");
        }

        [Conditional("DEBUG")]
        public static void AreNotEqualLists<T>(
            System.Collections.Generic.IEnumerable<T> expected,
            System.Collections.Generic.IEnumerable<T> actual,
            string varName = ""
        ) {
            IsTrue(!expected.SequenceEqual(actual), varName + " is " + actual.ToStringV2() + ", expected another list");
        }

        [Conditional("DEBUG")]
        public static void Fail(string msg = "Failed") {
            IsTrue(false, msg);
        }

        /// <summary>
        /// The exception is created here but not thrown yet, so its ToString shows only type and
        /// message. It is thrown only if the user pressed Stop Execution.
        /// </summary>
        static void showErrorScreen(string message) {
            var exception = new Exception(message);
            var form = new Form();
            var panel = form.addVerticalPanel();
            panel.addHorizontalPanel().addLabel(exception.ToString());
            var buttons = panel.addHorizontalPanel();
            var result = new ErrorScreenResult();
            buttons.addButton("Stop Execution", a => {
                result.stopExecution = true;
                form.Close();
            });
            buttons.addButton("Ignore", a => { form.Close(); });
            // showInNewWindow blocks until the form closes, so result is read only after the user
            // has chosen. Closing the window any other way counts as Ignore.
            form.showInNewWindow();
            form.Dispose();
            if (result.stopExecution) {
                throw exception;
            }
        }

        /// <summary>
        /// Shared by the Stop button handler and showErrorScreen; stopExecution stays false unless
        /// that button was pressed.
        /// </summary>
        class ErrorScreenResult {
            internal bool stopExecution;
        }
    }

    public class UnitTest {
        public static bool UnitTestsInProgress { get; private set; }

        public System.Reflection.MethodInfo methodToTest;
        public Stopwatch duration;
        public Exception errorResult;

        [Obsolete("Use V2 instead!", true)]
        public static bool RunAllTestsFoundInClass<T>(
            T classWithTests,
            Action<System.Collections.Generic.ISet<UnitTest>> onResultsReady = null
        ) {
            DebugBuild.checkThatDllWasJustBuilt(System.Reflection.Assembly.GetExecutingAssembly(), 4d);
            return RunAllTestsFoundInClassV2(classWithTests, onResultsReady);
        }

        public static bool RunAllTestsFoundInClassV2<T>(
            T classWithTests,
            Action<System.Collections.Generic.ISet<UnitTest>> onResultsReady = null
        ) {
            // Non-debug builds run no tests and report success.
            if (!DebugBuild.isDebugBuild) {
                return true;
            }

            // Set before any test runs, so failed assertions inside tests throw rather than open
            // the error window.
            UnitTestsInProgress = true;

            // Picks public and non-public, instance and static methods whose lowercased name
            // starts with "test", such as TestParse or testing, or that carry [Test]. Invoke
            // passes no arguments, so a method that takes parameters ends up recorded as a
            // failure.
            var methods = typeof(T).GetMethods(
                                       System.Reflection.BindingFlags.Public | 
                                       System.Reflection.BindingFlags.NonPublic |
                                       System.Reflection.BindingFlags.Instance |
                                       System.Reflection.BindingFlags.Static
                                       )
                                   .Filter(m => m.Name.ToLower().StartsWith("test") || m.GetCustomAttribute<TestAttribute>() != null);
            // UnitTest doesn't override equality, so every result is kept; the set's iteration
            // order need not match the order the tests ran in.
            var results = new System.Collections.Generic.HashSet<UnitTest>();
            foreach (var m in methods) {
                results.Add(new UnitTest().RunTest(classWithTests, m));
            }

            // True when no test failed, including when no tests were found.
            var allTestsSucceeded = results.FirstOrDefault(x => x.isFailedTest) == null;

            try {
                // A callback replaces the default window entirely, even when tests failed.
                if (onResultsReady != null) {
                    onResultsReady(results);
                } else if (!allTestsSucceeded) {
                    showDefaultResultsScreen<T>(results);
                }
            } finally {
                // Cleared even if reporting throws, so later assertions go back to showing the
                // error window.
                UnitTestsInProgress = false;
            }

            return allTestsSucceeded;
        }

        public static void showDefaultResultsScreen<T>(
            System.Collections.Generic.ISet<UnitTest> testResults
        ) {
            var form = new Form();
            var panel = form.addVerticalPanel();
            var labelPanel = panel.addHorizontalPanel();
            labelPanel.addLabel(testResults.Count + " Tests executed in class " + typeof(T), 2f);

            // Both filters are lazy and are re-evaluated on each Count and loop below.
            var failedTests = testResults.Filter(x => x.isFailedTest);
            var passedTests = testResults.Filter(x => !x.isFailedTest);
            if (failedTests.Count() > 0) {
                var errorLabelPanel = panel.addHorizontalPanel();
                errorLabelPanel.addLabel(failedTests.Count() + " test(s) FAILED!", 1.5f);
                foreach (var failedTest in failedTests) {
                    var p = panel.addHorizontalPanel();
                    // Clicking a failed test's button prints the exception that test threw to the
                    // log.
                    p.addButton("(FAILED) " + failedTest.methodToTest.Name + failedTest.durationInMs(), a => {
                        Log.printStacktrace(failedTest.errorResult);
                    });
                }
            }

            var okLabelPanel = panel.addHorizontalPanel();
            okLabelPanel.addLabel(passedTests.Count() + " test(s) passed", 1.5f);
            foreach (var passedTest in passedTests) {
                panel.addHorizontalPanel().addLabel("(Ok) " + passedTest.methodToTest.Name + passedTest.durationInMs(), 1f);
            }

            form.showInNewWindow(false);
            form.Dispose();
        }

        /// <summary>
        /// 12 elapsed milliseconds give " [12ms]", appended directly after the method name.
        /// </summary>
        public string durationInMs() => " [" + Math.Round((double) duration.ElapsedMilliseconds, 4) + "ms]";

        public bool isFailedTest => errorResult != null;


        public UnitTest RunTest<T>(T classWithTests, System.Reflection.MethodInfo m) {
            methodToTest = m;
            duration = Stopwatch.StartNew();
            try {
                // Exceptions thrown inside the test arrive wrapped in TargetInvocationException,
                // and that wrapper is what errorResult holds.
                methodToTest.Invoke(classWithTests, null);
            } catch (Exception e) {
                errorResult = e;
            }

            duration.Stop();

            // Returns itself so the runner can create, run and collect a result in one expression.
            return this;
        }
    }

    /// <summary>
    /// Marks a method as a test whatever its name.
    /// </summary>
    public class TestAttribute : Attribute {
    }
}

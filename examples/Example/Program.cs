using System;
using System.Diagnostics;
using System.Windows.Forms;
using com.zenterio;
using rollbar;

/// <summary>
/// A window built with the helpers: its buttons run a small test class (one test fails, so the
/// results window opens) and report a caught exception with Rollbar. The argument is the base
/// address of the Rollbar stand-in, such as http://127.0.0.1:8123/.
/// </summary>
static class Program {
    class ExampleTests {
        void testPasses() {
            Assert.AreEqual(4, 2 + 2, "sum");
        }

        void testFails() {
            Assert.AreEqual(5, 2 + 2, "sum");
        }
    }

    static void Main(string[] args) {
        Rollbar.externalIpUrl = args[0];
        Rollbar.itemApiUrl = args[0] + "api/1/item/";
        var rollbar = new Rollbar("example-token", "1.0");

        var form = new Form {Text = "Example"};
        var panel = form.addVerticalPanel();
        panel.addLabel("Program example", 1.5f);
        panel.addTextInput("Name", "World", name => name.Length > 0);
        var countRow = panel.addHorizontalPanel();
        countRow.addLabel("Count");
        countRow.addNumberInput(42, number => number >= 0);
        panel.addCheckBox("Verbose", false, (checkBox, isChecked) => Log.print("Verbose: " + isChecked));
        var buttons = panel.addHorizontalPanel();
        buttons.addButton("Run tests", b => UnitTest.RunAllTestsFoundInClassV2(new ExampleTests()));
        buttons.addButton("Report an error", b => {
            try {
                throw new InvalidOperationException("example failure");
            } catch (Exception e) {
                rollbar.TrackException(e);
            }
        });
        form.showInNewWindow();
    }
}

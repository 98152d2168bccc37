/*
 * Tests the form helpers by showing a form modally through ModalWindow.drive and checking its
 * layout, sizes and fonts, and how input reaches the handlers. Checks that need the open window
 * run inside act; the rest run after the window closes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Tests {
    public class WindowsFormsUiExtensionsTests {
        [Fact]
        public void panelsStackRowsAndShowInNewWindowBoundsTheSize() {
            var form = new Form();
            var column = form.addVerticalPanel();
            var row = column.addHorizontalPanel();
            var title = row.addLabel("Title", 2f);
            var plain = column.addHorizontalPanel().addLabel("Plain");
            // MaximumSize is 70% of the primary screen's working area, truncated; for example, a
            // 1920x1040 area gives 1344x728.
            var shown = ModalWindow.drive(() => form.showInNewWindow(), act: f => {
                var workingArea = Screen.PrimaryScreen.WorkingArea;
                Assert.Equal(new Size(300, 200), f.MinimumSize);
                Assert.Equal(new Size((int) (workingArea.Width * .7f), (int) (workingArea.Height * .7f)), f.MaximumSize);
            });
            // Only the labels carry text, and they are read in control order.
            Assert.Equal("Title\nPlain", shown);
            Assert.Equal(FlowDirection.TopDown, column.FlowDirection);
            Assert.Equal(FlowDirection.LeftToRight, row.FlowDirection);
            // A label given a size factor is unanchored, and rows are anchored top-left.
            Assert.Equal(AnchorStyles.None, title.Anchor);
            Assert.Equal(AnchorStyles.Top | AnchorStyles.Left, row.Anchor);
            // A factor of 2 doubles the plain label's font size.
            Assert.Equal(plain.Font.Size * 2f, title.Font.Size);
        }

        [Fact]
        public void inputsReachTheirHandlers() {
            var form = new Form();
            var panel = form.addVerticalPanel();
            var checks = "";
            var checkBox = panel.addCheckBox("Check", false, (c, isChecked) => checks += isChecked + ";");
            // The validator accepts at most three characters.
            var text = panel.addTextInput("Name", "old", t => t.Length <= 3);
            var numbers = "";
            var number = panel.addNumberInput(1.5, n => {
                numbers += n + ";";
                return true;
            });
            panel.addButton("Throw", b => throw new InvalidOperationException("handler failed"));
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try {
                ModalWindow.drive(() => form.showInNewWindow(), act: f => {
                    // OnClick is protected, so reflection raises a user click; it checks the box
                    // and fires the handler, and checks ends with only "True;", so setting Checked
                    // in code doesn't call it.
                    typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)
                                   .Invoke(checkBox, new object[] {EventArgs.Empty});
                    checkBox.Checked = false;
                    text.Text = "new";
                    // "too long" fails the validator, so the text stays "new".
                    text.Text = "too long";
                    // Text that doesn't parse never reaches the handler, while 2.25 does.
                    number.Text = "no number";
                    number.Text = "2.25";
                    // The handler's exception is printed on the console rather than thrown, and
                    // the form stays open.
                    ModalWindow.controls(f).OfType<Button>().Single().PerformClick();
                    Assert.True(f.Visible);
                });
            } finally {
                Console.SetOut(console);
            }

            Assert.Equal("True;", checks);
            Assert.Equal("new", text.Text);
            // The "Name" label sits in the same parent as the text box.
            Assert.Contains("Name", ModalWindow.controls(text.Parent).Select(c => c.Text));
            Assert.Equal("2.25;", numbers);
            Assert.Equal("2.25", number.Text);
            Assert.Contains("handler failed", output.ToString());
        }
    }
}

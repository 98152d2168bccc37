using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Tests {
    /// <summary>
    /// Drives a modal window: a timer made on the test's thread ticks inside ShowDialog's message
    /// loop, finds the open form, reads its texts, lets the test act on it and clicks a button by
    /// its text, or closes the form when no text is given.
    /// </summary>
    static class ModalWindow {
        /// <summary>
        /// Returns the texts of the window that show opened, one control with text a line, or null
        /// if none opened. An exception thrown by act is thrown again once show returns.
        /// </summary>
        public static string drive(Action show, string buttonText = null, Action<Form> act = null) {
            string shown = null;
            Exception failure = null;
            var timer = new Timer {Interval = 50};
            timer.Tick += (sender, args) => {
                var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
                if (form == null) {
                    return;
                }

                timer.Stop();
                shown = string.Join("\n", controls(form).Select(c => c.Text).Where(t => t != ""));
                try {
                    act?.Invoke(form);
                } catch (Exception e) {
                    failure = e;
                }

                if (buttonText == null || failure != null) {
                    form.Close();
                } else {
                    controls(form).OfType<Button>().First(b => b.Text == buttonText).PerformClick();
                }
            };
            timer.Start();
            try {
                show();
            } finally {
                timer.Dispose();
            }

            if (failure != null) {
                throw failure;
            }

            return shown;
        }

        public static IEnumerable<Control> controls(Control parent) {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] {c}.Concat(controls(c)));
        }
    }
}

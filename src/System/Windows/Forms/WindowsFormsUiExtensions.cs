/*
 * Fluent helpers that build Windows Forms screens. Each add method creates a control, attaches it
 * through AddChild and returns it, so layouts are built by nesting flow panels and chaining calls.
 * Text and number inputs take a callback whose false result reverts the box to its last accepted
 * text. showInNewWindow then sizes and shows the finished form.
 */
using System;
using System.Drawing;
using com.zenterio;

namespace System.Windows.Forms {
    public static class WindowsFormsUiExtensions {
        /// <summary>
        /// Modal: this blocks until the window closes. The size is capped at 70% of the primary
        /// screen in each direction.
        /// </summary>
        public static void showInNewWindow(this Form windowToShow, bool windowsShouldUseMinNeededSize = true) {
            windowToShow.AutoSize = true;
            var sizeFactor = .7f;
            windowToShow.AutoScroll = true;
            windowToShow.MinimumSize = new Size(300, 200);
            var workingArea = Screen.PrimaryScreen.WorkingArea;
            // A 1920×1040 working area caps the window at 1344×728; AutoScroll lets larger content
            // scroll inside that cap.
            windowToShow.MaximumSize = new Size((int) (workingArea.Width * sizeFactor), (int) (workingArea.Height * sizeFactor));
            windowToShow.TopMost = true;
            // Without GrowAndShrink the form keeps AutoSize's default of only growing.
            if (windowsShouldUseMinNeededSize) {
                windowToShow.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            }

            Application.EnableVisualStyles();
            windowToShow.ShowDialog();
        }

        /// <summary>
        /// Adds v to self and returns v, so callers can keep configuring or nesting into the child.
        /// </summary>
        public static T AddChild<T>(this Control self, T v) where T : Control {
            self.Controls.Add(v);
            setupChildAlignment(self, v);
            return v;
        }

        public static FlowLayoutPanel addHorizontalPanel(this Control self, int borderPadding = 4, int childrenMargin = 4, bool centerInParent = false) {
            return self.addPanel(FlowDirection.LeftToRight, borderPadding, childrenMargin);
        }

        public static FlowLayoutPanel addVerticalPanel(this Control self, int borderPadding = 4, int childrenMargin = 4) {
            return self.addPanel(FlowDirection.TopDown, borderPadding, childrenMargin);
        }

        /// <summary>
        /// WrapContents false keeps all children in one row or column, and GrowAndShrink fits each
        /// panel to its content.
        /// </summary>
        public static FlowLayoutPanel addPanel(this Control self, FlowDirection dir, int borderPadding, int childrenMargin) {
            return self.AddChild(new FlowLayoutPanel {
                FlowDirection = dir,
                AutoScroll = true,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                WrapContents = false,
                Padding = new Padding(borderPadding),
                Margin = new Padding(childrenMargin)
            });
        }

        public static CheckBox addCheckBox(this Control self, string text, bool isChecked, Action<CheckBox, bool> onChange) {
            var c = self.AddChild(new CheckBox {
                Text = text,
                Checked = isChecked,
                AutoSize = true,
            });

            // With the default AutoCheck, the box toggles before Click fires, so onChange sees the
            // new state.
            c.Click += (a, b) => { onChange(c, c.Checked); };
            return c;
        }

        public static RichTextBox addTextInput(this Control self, string caption, string value, Func<string, bool> onTextChanged) {
            var panel = self.addHorizontalPanel(centerInParent: false);
            panel.addLabel(caption);
            return panel.addTextInput(value, onTextChanged);
        }

        /// <summary>
        /// Text that double.TryParse rejects, an empty box included, makes the callback return
        /// false and is reverted. For example, 3 edited to "3a" fails to parse and the box returns
        /// to "3".
        /// </summary>
        public static RichTextBox addNumberInput(this Control self, double value, Func<double, bool> onNumberChanged) {
            return self.addTextInput(
                value.ToString() ?? "",
                newVal => {
                    if (double.TryParse(newVal, out var newNumber)) {
                        return onNumberChanged(newNumber);
                    } else {
                        return false;
                    }
                }
            );
        }

        public static RichTextBox addTextInput(this Control self, string value, Func<string, bool> onTextChanged) {
            var c = self.AddChild(new RichTextBox {
                Text = value,
                AutoSize = true,
                Height = 23,
                Width = 300
            });

            // value holds the last accepted text. Writing it back on rejection raises TextChanged
            // again, but then c.Text equals value, so the handler stops there.
            c.TextChanged += (a, b) => {
                if (c.Text != value) {
                    if (!onTextChanged(c.Text)) {
                        c.Text = value; //revert changes
                    } else {
                        value = c.Text;
                    }
                }
            };

            return c;
        }

        public static Button addButton(this Control self, string text, Action<Button> onClick) {
            var c = self.AddChild(new Button {Text = text, AutoSize = true});
            // Exceptions from onClick are logged with their stack trace instead of being passed on
            // to the form.
            c.Click += (a, b) => {
                try {
                    onClick(c);
                } catch (Exception e) {
                    Log.printStacktrace(e);
                }
            };
            return c;
        }

        public static Label addLabel(this Control self, string text, float scaleFactor = 1) {
            var l = self.AddChild(new Label {Text = text, AutoSize = true});
            // A factor of 1 keeps the default font; 1.5f makes it half again as large.
            if (scaleFactor != 1) {
                l.scaleFontSize(scaleFactor);
            }

            return l;
        }

        /// <summary>
        /// Children of a left-to-right flow panel get no anchors, so the panel centers them within
        /// the row's height.
        /// </summary>
        private static void setupChildAlignment(Control parent, Control child) {
            if (parent is FlowLayoutPanel panel &&
                panel.FlowDirection == FlowDirection.LeftToRight) {
                child.Anchor = AnchorStyles.None;
            }
        }

        public static void scaleFontSize(this Label l, float factor) {
            var current = l.Font;
            // Builds a new Font with the same family and style, because a Font's size can't be
            // changed in place.
            l.Font = new Font(current.FontFamily, current.Size * factor, current.Style);
        }
    }
}

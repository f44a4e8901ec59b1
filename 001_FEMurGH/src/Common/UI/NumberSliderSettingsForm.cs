/*
 * Builds a fixed-size dialog with four labelled text boxes, prefilled in invariant culture, and
 * exposes the validated values through read-only properties. The OK button closes the dialog with
 * DialogResult.OK and also runs OnOk. When a field fails validation, Fail shows a warning and
 * resets DialogResult to None, which keeps the dialog open for correction. The properties are
 * assigned only after every check passes, so callers should read them only when ShowDialog
 * returned OK.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace FEMurGH.Common.UI
{
    // Modal settings window for a viewer's slider, reached from its context-menu
    // "Slider Settings" item. Window title is "{pathway} - Slider Settings".
    // Edit Decimals / MaxValue / MinValue / CurrentValue; OK / Cancel.
    public class NumberSliderSettingsForm : Form
    {
        private readonly TextBox _decimalsBox;
        private readonly TextBox _maxBox;
        private readonly TextBox _minBox;
        private readonly TextBox _currentBox;

        /// <summary>
        /// Until OK succeeds these hold their defaults (0), not the values passed to the
        /// constructor.
        /// </summary>
        public int Decimals { get; private set; }
        public double MaxValue { get; private set; }
        public double MinValue { get; private set; }
        public double CurrentValue { get; private set; }

        public NumberSliderSettingsForm(string title, int decimals, double max, double min, double current)
        {
            Text = string.IsNullOrEmpty(title) ? "Slider Settings" : title + " - Slider Settings";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(220, 165);

            _decimalsBox = AddRow("Decimals", decimals.ToString(CultureInfo.InvariantCulture), 12);
            _maxBox = AddRow("MaxValue", max.ToString(CultureInfo.InvariantCulture), 40);
            _minBox = AddRow("MinValue", min.ToString(CultureInfo.InvariantCulture), 68);
            _currentBox = AddRow("CurrentValue", current.ToString(CultureInfo.InvariantCulture), 96);

            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(35, 130), Width = 75 };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(120, 130), Width = 75 };
            ok.Click += OnOk;
            Controls.Add(ok);
            Controls.Add(cancel);
            // Enter presses OK and Escape presses Cancel.
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// Rows are placed 28 units apart. Each label is moved 3 units down to line up with its
        /// text box's text.
        /// </summary>
        private TextBox AddRow(string label, string value, int y)
        {
            var lbl = new Label { Text = label, Location = new Point(10, y + 3), Width = 78 };
            var box = new TextBox { Text = value, Location = new Point(92, y), Width = 110 };
            Controls.Add(lbl);
            Controls.Add(box);
            return box;
        }

        private void OnOk(object? sender, EventArgs e)
        {
            // Decimals accepts only culture-plain integers of zero or more, unlike the number
            // fields, which go through TryParse.
            if (!int.TryParse(_decimalsBox.Text.Trim(), out int dec) || dec < 0)
            {
                Fail("Decimals must be a non-negative integer.");
                return;
            }
            if (!TryParse(_maxBox.Text, out double max)) { Fail("MaxValue is not a number."); return; }
            if (!TryParse(_minBox.Text, out double min)) { Fail("MinValue is not a number."); return; }
            if (!TryParse(_currentBox.Text, out double current)) { Fail("CurrentValue is not a number."); return; }

            // Equal bounds are accepted.
            if (min > max) { Fail("MinValue must be less than or equal to MaxValue."); return; }
            // CurrentValue is clamped rather than rejected: with min 0 and max 10, an entry of 15
            // becomes 10.
            current = Math.Max(min, Math.Min(max, current));

            Decimals = dec;
            MaxValue = max;
            MinValue = min;
            CurrentValue = current;
        }

        private void Fail(string message)
        {
            MessageBox.Show(this, message, "Invalid input", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            DialogResult = DialogResult.None;
        }

        /// <summary>
        /// Invariant parsing is tried first, then the current culture. NumberStyles.Float allows no
        /// thousands separator, so "1,5" fails the first pass; a culture whose decimal separator is
        /// a comma then reads it as 1.5.
        /// </summary>
        private static bool TryParse(string s, out double v)
        {
            s = s?.Trim();
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v)
                || double.TryParse(s, NumberStyles.Any, CultureInfo.CurrentCulture, out v);
        }
    }
}

/*
 * A settings page with three number boxes (X offset, Y offset, delay) and an auto-close check box.
 * On Load it fills them from RegistryController and only then starts tracking edits. Save writes
 * the values back only if something was edited since Load or the last Save. The delay and
 * auto-close values also go to the running UIController, but the offsets go only to the registry.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using NorreVio.Controller;

namespace NorreVio.SettingsWindow
{
    /// <summary>
    /// Settings page of the call balloon: its offset from the tray, the delay before it closes and
    /// whether it closes at once.
    /// </summary>
    public class ucBalloon : ucBase
    {
        private bool mfHasChanged;
        private NumericUpDown nudXOffset;
        private NumericUpDown nudYOffset;
        private NumericUpDown nudDelay;
        private CheckBox chkAutoClose;

        public ucBalloon()
        {
            nudXOffset = AddNumber("X offset", 20, 0, 2000);
            nudYOffset = AddNumber("Y offset", 50, 0, 2000);
            // The delay accepts whole seconds from 0 to 100. The two offsets accept 0 to 2000.
            nudDelay = AddNumber("Delay (s)", 80, 0, 100);
            chkAutoClose = new CheckBox { Text = "Close balloon automatically", Location = new Point(20, 110), AutoSize = true };
            Controls.Add(chkAutoClose);
            Load += UcBalloonLoad;
        }

        /// <summary>
        /// Places a label at x 20 and its box at x 160 on the same row, then returns the box. The
        /// label sits 2 pixels lower than the box so their text lines up.
        /// </summary>
        private NumericUpDown AddNumber(string label, int y, int min, int max)
        {
            Controls.Add(new Label { Text = label, Location = new Point(20, y + 2), AutoSize = true });
            var nud = new NumericUpDown { Location = new Point(160, y), Minimum = min, Maximum = max, Width = 80 };
            Controls.Add(nud);
            return nud;
        }

        /// <summary>
        /// True once any box or the check box has changed since Load. Save resets it to false.
        /// </summary>
        public bool Changed
        {
            get { return mfHasChanged; }
        }

        /// <summary>
        /// The vertical offset shown on the page.
        /// </summary>
        public decimal yOffset
        {
            get { return nudYOffset.Value; }
            // After Load, setting a different value here raises ValueChanged, so the page counts
            // as changed.
            set { nudYOffset.Value = value; }
        }

        private void UcBalloonLoad(object sender, EventArgs e)
        {
            // Math.Max lifts a negative stored value to the box's Minimum of 0. For example, -5 is
            // shown as 0.
            nudXOffset.Value = Math.Max(0, RegistryController.Instance.X_Offset);
            nudYOffset.Value = Math.Max(0, RegistryController.Instance.Y_Offset);
            nudDelay.Value = Math.Max(0, RegistryController.Instance.BalloonDelay);
            chkAutoClose.Checked = RegistryController.Instance.BalloonAutoClose;
            // Attached after the stored values are shown, so loading does not mark the page changed.
            nudXOffset.ValueChanged += ControlChanged;
            nudYOffset.ValueChanged += ControlChanged;
            nudDelay.ValueChanged += ControlChanged;
            chkAutoClose.CheckedChanged += ControlChanged;
        }

        private void ControlChanged(object sender, EventArgs e)
        {
            mfHasChanged = true;
        }

        public void Save()
        {
            // With no edits, Save writes nothing to the registry or to UIController.
            if (mfHasChanged)
            {
                // The boxes keep the default of no decimal places, so the int cast loses nothing.
                RegistryController.Instance.X_Offset = (int)nudXOffset.Value;
                RegistryController.Instance.Y_Offset = (int)nudYOffset.Value;
                RegistryController.Instance.BalloonDelay = (int)nudDelay.Value;
                RegistryController.Instance.BalloonAutoClose = chkAutoClose.Checked;
                UIController.Instance.BalloonDelay = (int)nudDelay.Value;
                UIController.Instance.AutoCloseBalloon = chkAutoClose.Checked;
            }
            // Cleared in both branches, so a second Save without new edits writes nothing.
            mfHasChanged = false;
        }
    }
}

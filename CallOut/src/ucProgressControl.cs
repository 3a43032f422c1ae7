using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// The wizard's steps along the bottom of the window, in step-number order; a step added again
/// under its number replaces the old text.
/// </summary>
public sealed class ucProgressControl : UserControl
{
    private readonly SortedList<int, string> steps = new SortedList<int, string>();
    private readonly Label lblSteps = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft };

    public ucProgressControl()
    {
        Controls.Add(lblSteps);
    }

    public void AddStep(string text, int number)
    {
        steps[number] = text;
        lblSteps.Text = string.Join("  >  ", steps.Values);
    }

    public void RemoveStep(int number)
    {
        steps.Remove(number);
        lblSteps.Text = string.Join("  >  ", steps.Values);
    }
}

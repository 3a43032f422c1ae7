using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

/// <summary>
/// A panel whose background runs from the start colour on the left to the end colour on the right.
/// </summary>
public sealed class GradientPanel : Panel
{
    private Color startColor = Color.White;
    private Color endColor = Color.White;

    public GradientPanel(IContainer container)
    {
        container.Add(this);
    }

    public void SetStartColor(Color color)
    {
        startColor = color;
        Invalidate();
    }

    public void SetEndColor(Color color)
    {
        endColor = color;
        Invalidate();
    }

    protected override void OnPaintBackground(PaintEventArgs e)
    {
        if (ClientRectangle.Width == 0 || ClientRectangle.Height == 0)
            return;
        using (LinearGradientBrush brush = new LinearGradientBrush(ClientRectangle, startColor, endColor, LinearGradientMode.Horizontal))
            e.Graphics.FillRectangle(brush, ClientRectangle);
    }
}

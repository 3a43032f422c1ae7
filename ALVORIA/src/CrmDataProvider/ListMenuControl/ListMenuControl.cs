/*
 * Builds a clickable vertical menu for Windows Forms. ListMenuControl hosts ListMenuItem controls
 * in a WorkingArea panel that fills it, and hooks each item's OnControlClicked as the item lands
 * in that panel. A click then runs from ListMenuItem.OnClick through that event into Select, which
 * sets IsSelected on the items. Each item repaints whenever IsSelected is assigned. ListMenuHeader
 * is a label docked at the top, whose Caption and BackGround map onto Text and BackColor.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ALVORIA.CrmDataProvider.ListMenuControl.Interfaces;

namespace ALVORIA.CrmDataProvider.ListMenuControl
{
    /// <summary>
    /// A vertical menu of items (ListMenuItem) under an optional header; clicking an item selects
    /// it and, unless MultiSelect, deselects the others.
    /// </summary>
    public class ListMenuControl : UserControl
    {
        public enum eBorder { None, Left, Right, Top, Bottom, All }

        public ListMenuControl()
        {
            WorkingArea = new Panel { Dock = DockStyle.Fill };
            Controls.Add(WorkingArea);
            // Hooking up on ControlAdded rather than in AddItem means items put straight into
            // WorkingArea.Controls are wired as well; controls that are not ListMenuItem are
            // ignored.
            WorkingArea.ControlAdded += (s, e) => { if (e.Control is ListMenuItem item) item.OnControlClicked += Select; };
        }

        public Panel WorkingArea { get; }
        public bool AlignTextWithImage { get; set; }
        public eBorder Border { get; set; }
        public Color BorderColor { get; set; } = Color.DimGray;
        public string Caption { get; set; } = string.Empty;
        public ContentAlignment CaptionAlignment { get; set; }
        public Color CaptionBackground { get; set; } = SystemColors.Control;
        public Color CaptionForeColor { get; set; } = SystemColors.ControlText;
        public bool DisableIcons { get; set; }
        public bool FullRowSelect { get; set; }
        public Color IndicatorColor { get; set; }
        public Color IndicatorTextColor { get; set; }
        public bool MultiSelect { get; set; }
        public int PreferredItemSize { get; set; } = 34;
        public bool RequiresValidation { get; set; }
        public Color SelectedColor { get; set; }
        public Color SelectedTextColor { get; set; }
        public bool SelectOnMouseUp { get; set; }

        public void AddItem(ListMenuItem item)
        {
            // An item still at its constructor height of 34, or at 0, takes PreferredItemSize; any
            // other height is kept. With PreferredItemSize 40, a fresh item becomes 40 high, one
            // set to 50 stays 50, and one set to exactly 34 is also changed to 40.
            if (item.Height == 0 || item.Height == item.DefaultHeight) item.Height = PreferredItemSize;
            WorkingArea.Controls.Add(item);
        }

        private void Select(IClickable clicked)
        {
            // Without MultiSelect every other item is cleared first; with it, earlier selections
            // stay. Clicking an item that is already selected leaves it selected, so a click never
            // deselects.
            if (!MultiSelect)
                foreach (var other in WorkingArea.Controls.OfType<ListMenuItem>().Where(i => !ReferenceEquals(i, clicked)))
                    other.IsSelected = false;
            clicked.IsSelected = true;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (Border == eBorder.None) return;
            using (var pen = new Pen(BorderColor))
            {
                var r = ClientRectangle;
                // Right and bottom lines are drawn one pixel in, at Right - 1 and Bottom - 1,
                // because the last visible pixel of a control 200 wide is x = 199; left and top
                // lines sit at 0.
                if (Border == eBorder.Right || Border == eBorder.All) e.Graphics.DrawLine(pen, r.Right - 1, 0, r.Right - 1, r.Bottom);
                if (Border == eBorder.Left || Border == eBorder.All) e.Graphics.DrawLine(pen, 0, 0, 0, r.Bottom);
                if (Border == eBorder.Top || Border == eBorder.All) e.Graphics.DrawLine(pen, 0, 0, r.Right, 0);
                if (Border == eBorder.Bottom || Border == eBorder.All) e.Graphics.DrawLine(pen, 0, r.Bottom - 1, r.Right, r.Bottom - 1);
            }
        }
    }

    /// <summary>
    /// One entry of a list menu: an image, a header and details text.
    /// </summary>
    public class ListMenuItem : Control, IClickable
    {
        public delegate void ClickEvent(IClickable sender);

        public event ClickEvent OnControlClicked;

        private readonly ToolTip toolTip = new ToolTip();
        private bool isSelected;
        private string toolTipText;

        public ListMenuItem()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            Dock = DockStyle.Top;
            Height = DefaultHeight;
        }

        internal int DefaultHeight => 34;

        public string HeaderText { get; set; } = string.Empty;
        public string DetailsText { get; set; } = string.Empty;
        public Font HeaderFont { get; set; } = Control.DefaultFont;
        public Font DetailsFont { get; set; } = Control.DefaultFont;
        public ContentAlignment HeaderAlignment { get; set; } = ContentAlignment.MiddleLeft;
        public ContentAlignment DetailsAlignment { get; set; } = ContentAlignment.TopLeft;
        public int HeaderIndent { get; set; }
        public Image Image { get; set; }
        public Color IndicatorColor { get; set; }
        public Color IndicatorTextColor { get; set; }
        public Color SelectedColor { get; set; } = SystemColors.Highlight;
        public Color SelectedTextColor { get; set; } = SystemColors.HighlightText;

        public string ToolTipText
        {
            get => toolTipText;
            // The text is handed to the ToolTip as soon as it is set, which is all that is needed
            // for it to show on hover.
            set { toolTipText = value; toolTip.SetToolTip(this, value); }
        }

        public bool IsSelected
        {
            get => isSelected;
            // Every assignment invalidates, even one that does not change the value, so the item
            // repaints with or without SelectedColor.
            set { isSelected = value; Invalidate(); }
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            OnControlClicked?.Invoke(this);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics;
            // Drawing happens inside the client area less Padding; the selection fill covers only
            // this inner rectangle.
            var area = new Rectangle(Padding.Left, Padding.Top, Width - Padding.Horizontal, Height - Padding.Vertical);
            if (isSelected)
                using (var b = new SolidBrush(SelectedColor)) g.FillRectangle(b, area);
            var x = area.Left + 4 + HeaderIndent;
            if (Image != null)
            {
                // The image is drawn at 16 by 16 and centred vertically: in an area 34 high with
                // Top 0 it lands at y = (34 - 16) / 2 = 9. The text then starts 20 pixels further
                // right.
                g.DrawImage(Image, x, area.Top + (area.Height - 16) / 2, 16, 16);
                x += 20;
            }
            var text = new Rectangle(x, area.Top, area.Right - x, area.Height);
            // The header is centred vertically and cut with an ellipsis when it is too wide;
            // selected items use SelectedTextColor, the others ForeColor.
            TextRenderer.DrawText(g, HeaderText, HeaderFont, text, isSelected ? SelectedTextColor : ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
        }
    }

    /// <summary>
    /// The caption above the items of a list menu.
    /// </summary>
    public class ListMenuHeader : Label
    {
        public ListMenuHeader()
        {
            Dock = DockStyle.Top;
            Height = 30;
        }

        public Color BackGround { get => BackColor; set => BackColor = value; }
        public string Caption { get => Text; set => Text = value; }
        public Color SeperatorColor { get; set; } = Color.Transparent;
    }
}

using System;
using System.Drawing;
using System.Windows.Forms;

namespace DraraRex
{
    /// <summary>
    /// A button painted as a rounded rectangle: NormalColor, or HoverColor while the pointer is over
    /// it, on ParentBgColor corners. A Color.Transparent fill shows ParentBgColor.
    /// </summary>
    public class ModernButton : Button
    {
        private bool hovering = false;

        public int CornerRadius { get; set; } = 8;
        public Color NormalColor { get; set; }
        public Color HoverColor { get; set; }
        public Color NormalTextColor { get; set; }
        public Color BorderColor { get; set; }
        public int BorderWidth { get; set; }
        public Color ParentBgColor { get; set; }

        public ModernButton()
        {
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            this.Cursor = Cursors.Hand;
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            hovering = true;
            Invalidate();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            hovering = false;
            Invalidate();
            base.OnMouseLeave(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // A button that sets no HoverColor keeps its NormalColor under the pointer.
            Color fill = hovering && !HoverColor.IsEmpty ? HoverColor : NormalColor;
            RoundedPanel.PaintRounded(e.Graphics, ClientSize, ParentBgColor, CornerRadius, fill, BorderColor, BorderWidth);
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, NormalTextColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
        }
    }
}

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Solveto.Windows.Forms
{
    /// <summary>
    /// A colour swatch; clicking it (or Space / Enter) lets the user choose the colour with a <see cref="ColorDialog"/>.
    /// </summary>
    public class ColorPicker : Control
    {
        private Color _Color = Color.Black;

        public ColorPicker()
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.Selectable | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
            TabStop = true;
        }

        protected override Size DefaultSize
        {
            get { return new Size(48, 23); }
        }

        /// <summary>
        /// The chosen colour.
        /// </summary>
        [Category("Appearance")]
        public Color Color
        {
            get { return _Color; }
            set
            {
                if (_Color == value)
                    return;
                _Color = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Shows the colour dialog; true if the user chose a colour.
        /// </summary>
        public bool ShowColorDialog()
        {
            using (var dlg = new ColorDialog())
            {
                dlg.Color = Color;
                dlg.FullOpen = true;
                if (dlg.ShowDialog(FindForm()) != DialogResult.OK)
                    return false;
                Color = dlg.Color;
                return true;
            }
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            Focus();
            ShowColorDialog();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (!e.Handled && (e.KeyCode == Keys.Space || e.KeyCode == Keys.Enter))
            {
                e.Handled = true;
                ShowColorDialog();
            }
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics;
            var rc = ClientRectangle;
            g.Clear(Enabled ? SystemColors.Control : SystemColors.ControlLight);
            rc.Inflate(-3, -3);
            if (rc.Width > 0 && rc.Height > 0)
            {
                using (var brush = new SolidBrush(Color))
                    g.FillRectangle(brush, rc);
                g.DrawRectangle(SystemPens.ControlDarkDark, rc.X, rc.Y, rc.Width - 1, rc.Height - 1);
            }
            ControlPaint.DrawBorder3D(g, ClientRectangle, Border3DStyle.Raised);
            if (Focused && ShowFocusCues)
            {
                var rcFocus = ClientRectangle;
                rcFocus.Inflate(-1, -1);
                ControlPaint.DrawFocusRectangle(g, rcFocus);
            }
            base.OnPaint(e);
        }
    }
}

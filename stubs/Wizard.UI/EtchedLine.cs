// Replacement for the Wizard.Controls library's etched line (no registry serves it): a sunken
// line drawn along the top or bottom edge of the control.
using System.Drawing;
using System.Windows.Forms;

namespace Wizard.Controls
{
    public enum EtchEdge
    {
        Top,
        Bottom
    }

    public class EtchedLine : Control
    {
        private EtchEdge _edge = EtchEdge.Top;

        public EtchEdge Edge
        {
            get { return _edge; }
            set { _edge = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int y = _edge == EtchEdge.Top ? 0 : Height - 2;
            e.Graphics.DrawLine(SystemPens.ControlDark, 0, y, Width, y);
            e.Graphics.DrawLine(SystemPens.ControlLightLight, 0, y + 1, Width, y + 1);
        }
    }
}

using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

public static class BrushFactory {
    /// <summary>
    /// A brush of the colour shaded from a lighter tone at the top of the rectangle down to the
    /// colour itself. The caller disposes it.
    /// </summary>
    public static Brush GetBrush(Color color, Rectangle rect) {
        Color light = Color.FromArgb(color.A, ControlPaint.Light(color));
        return new LinearGradientBrush(rect, light, color, LinearGradientMode.Vertical);
    }
}

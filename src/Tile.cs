using System.Drawing;

/// <summary>
/// A titled box of the report, with an image in its left square.
/// </summary>
public sealed class Tile {
    public Rectangle Bounds;
    public Brush OuterBrush;
    public Brush InnerBrush;
    public Image BackgroundImage;
    public string Title;

    public string GetTitle() {
        return this.Title;
    }
}

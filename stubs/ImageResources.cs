using System.Drawing;

// Stand-in for the program's hidden images: each is a blank placeholder bitmap, sized for where
// the view draws it, and the same bitmap is returned on every call.
public static class ImageResources {
    private static readonly Bitmap one = new Bitmap(30, 30);
    private static readonly Bitmap two = new Bitmap(30, 30);
    private static readonly Bitmap three = new Bitmap(30, 30);
    private static readonly Bitmap four = new Bitmap(30, 30);
    private static readonly Bitmap five = new Bitmap(30, 30);
    private static readonly Bitmap six = new Bitmap(40, 32);
    private static readonly Bitmap seven = new Bitmap(30, 30);
    private static readonly Bitmap eight = new Bitmap(30, 30);
    private static readonly Bitmap nine = new Bitmap(30, 30);
    private static readonly Bitmap ten = new Bitmap(90, 90);
    private static readonly Bitmap eleven = new Bitmap(30, 30);

    public static Bitmap GetBitmapOne() { return one; }
    public static Bitmap GetBitmapTwo() { return two; }
    public static Bitmap GetBitmapThree() { return three; }
    public static Bitmap GetBitmapFour() { return four; }
    public static Bitmap GetBitmapFive() { return five; }
    public static Bitmap GetBitmapSix() { return six; }
    public static Bitmap GetBitmapSeven() { return seven; }
    public static Bitmap GetBitmapEight() { return eight; }
    public static Bitmap GetBitmapNine() { return nine; }
    public static Bitmap GetBitmapTen() { return ten; }
    public static Bitmap GetBitmapEleven() { return eleven; }
}

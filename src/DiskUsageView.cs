/*
 * Renders a disk usage display into an offscreen bitmap on a background loop and copies it onto
 * the control, in one of two view modes: a row of pie-chart disks, one per drive, with icons
 * flying outward, or a scrollable list of bundles filtered by category and drive toggles.
 * RenderLoop calls RenderFrame under lock(this) and then drawControl, which takes the same lock to
 * copy graph to the screen. OnResize swaps graph under that lock too. The draw methods record what
 * lies under cursorPosition in the hovered fields. The mouse handlers then act on those values,
 * flip the dicGame and dicDriveHidden filters, or invoke the handlers registered through
 * AddRefreshHandler.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

/// <summary>
/// The render thread reads the state below, and the UI thread's resize, mouse and wheel handlers
/// write to it.
/// </summary>
public sealed class DiskUsageView : UserControl
{
    /// <summary>
    /// Centres text on both axes; used for the disk labels and the side panel's footer text.
    /// </summary>
    private StringFormat sfCenterCenter = new StringFormat{Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center};
    private StringFormat sfCenter = new StringFormat{Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Near};
    /// <summary>
    /// Left-aligned and vertically centred; used for tile titles in drawReport.
    /// </summary>
    private StringFormat sfLeft = new StringFormat{Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Center};
    /// <summary>
    /// All six fonts share one family name and differ only in size and weight. fnt labels disks and
    /// tiles, fnt2 the panel header, fnt3 bundle paths, fnt4 sizes and entry names, fnt5 drive
    /// roots and the footer, and fnt6 the stats overlay.
    /// </summary>
    private Font fnt = new Font(StringResolver.DecodeString(507003651), 24, FontStyle.Bold);
    private Font fnt2 = new Font(StringResolver.DecodeString(507003651), 20, FontStyle.Bold);
    private Font fnt3 = new Font(StringResolver.DecodeString(507003651), 16, FontStyle.Bold);
    private Font fnt4 = new Font(StringResolver.DecodeString(507003651), 12, FontStyle.Regular);
    private Font fnt5 = new Font(StringResolver.DecodeString(507003651), 12, FontStyle.Bold);
    private Font fnt6 = new Font(StringResolver.DecodeString(507003651), 10);
    /// <summary>
    /// Orange ring drawn around whichever category or drive icon is under the cursor.
    /// </summary>
    private Pen penHilite = new Pen(Brushes.Orange, 3);
    private Pen penReport = new Pen(new HatchBrush(HatchStyle.Percent25,Color.DarkBlue,Color.Transparent) ,8);
    private Pen penRoot = new Pen(new HatchBrush(HatchStyle.LargeConfetti,Color.DodgerBlue,Color.Transparent) ,8);
    /// <summary>
    /// Fills the centre hole of each disk in drawDisk.
    /// </summary>
    private Brush brush1 = Brushes.White;
    /// <summary>
    /// Translucent fills for drawDisk: bsh is the whole-disk background, bshBlue the scanned share
    /// and bshGreen the free-space share. bsh also fills the can in drawFillCan.
    /// </summary>
    private SolidBrush bsh = new SolidBrush(Color.FromArgb(200, Color.LightBlue));
    private SolidBrush bshGreen = new SolidBrush(Color.FromArgb(200, Color.Green));
    private SolidBrush bshBlue = new SolidBrush(Color.FromArgb(200, Color.DodgerBlue));

    /// <summary>
    /// Supplies the random launch angle, 0 to 359 degrees, for each flying icon.
    /// </summary>
    Random rnd = new Random();
    /// <summary>
    /// Icons launched from drives in drawGraph. drawFlyingIcons removes each one and disposes its
    /// picture once it leaves the bounds it checks.
    /// </summary>
    List<Thumbnail> lstIcons = new List<Thumbnail>();

    private Pen penCanOutline = new Pen(Color.DodgerBlue, 1);
    /// <summary>
    /// Offscreen frame buffer. It starts at 10x10, OnResize gives it the control's size,
    /// RenderFrame draws into it, and drawControl copies it to the screen.
    /// </summary>
    private Bitmap graph = new Bitmap(10, 10);
    /// <summary>
    /// Controls how drawControl maps graph onto the client area. At 100 it copies a client-sized
    /// window at the scroll position. At 0 the source rectangle is the whole bitmap, scaled down to
    /// fit.
    /// </summary>
    private int bitmapPercentageToDisplay = 100;
    /// <summary>
    /// Outer diameter of each disk in pixels. drawGraph spaces the disk centres 1.3 times this
    /// apart, which is 390 px at 300.
    /// </summary>
    private int intDiam = 300;

    /// <summary>
    /// Multicast handler list run when the refresh button is clicked. It is only changed through
    /// the compare-and-swap loops below.
    /// </summary>
    static ThreadStart refresher;

    /// <summary>
    /// Set by drawBundles on every eMisc frame to the row under the cursor, or null. OnMouseDown
    /// opens its path.
    /// </summary>
    private Bundle hoveredBundle;
    /// <summary>
    /// Content translation applied by RenderFrame. Both values reset to 0 when the view mode
    /// changes.
    /// </summary>
    public int offsetX;
    public int offsetY;
    /// <summary>
    /// Frames drawn in the last full second, copied from dd by drawStats.
    /// </summary>
    private int dr;
    /// <summary>
    /// When true, drawStats prints the frame rate in the top-left corner.
    /// </summary>
    private bool ztats;
    /// <summary>
    /// Start of the current one-second frame-counting window.
    /// </summary>
    private DateTime dt;
    /// <summary>
    /// Frames counted so far in the current window.
    /// </summary>
    private int dd;
    /// <summary>
    /// Optional second overlay line drawn by drawStats when not null.
    /// </summary>
    private string tstMdl;
    internal DriveEntry[] drives;
    /// <summary>
    /// A value of -1 makes drawGraph draw nothing. Otherwise it moves 0.1 per frame toward
    /// targetIndex, and the drive whose index equals it sits at the horizontal centre.
    /// </summary>
    internal decimal animatedIndex = -1m;
    internal decimal targetIndex;
    internal ViewMode viewMode;
    /// <summary>
    /// RenderFrame adopts this at the start of a frame, so a mode change takes effect on the next
    /// frame.
    /// </summary>
    internal ViewMode requestedViewMode;
    /// <summary>
    /// Tiles drawn by drawReport, each with its own bounds, brushes, image and title.
    /// </summary>
    public List<Tile> tiles = new List<Tile>();
    /// <summary>
    /// Rows for the eMisc view. drawBundles reads Entries[0] and Entries[1] of each bundle, so each
    /// needs at least two entries.
    /// </summary>
    public List<Bundle> bundles;
    /// <summary>
    /// Cursor in control coordinates. Every hover test in the draw methods compares against it.
    /// </summary>
    public Point cursorPosition;
    /// <summary>
    /// When true, holding the cursor in the top or bottom fifth of the view keeps speeding up the
    /// scroll in getScrollPos.
    /// </summary>
    public bool edgeScrollEnabled;
    /// <summary>
    /// Pixels added to offsetY per frame, rounded. It decays by 10% per frame when not pushed.
    /// </summary>
    private double scrollPosVelocity;
    private bool hoveredHeader;
    private string hoveredCategory;
    private bool hoveredLink;
    private bool hoveredRefresh;
    /// <summary>
    /// True between mouse down and mouse up. It switches the hovered bundle's fill from DodgerBlue
    /// to DeepSkyBlue.
    /// </summary>
    private bool mouseClick;
    private DriveEntry hoveredDrive;
    private IContainer components;
    /// <summary>
    /// Category name to icon. It has the same keys as dicGame, and the side panel draws its icons
    /// in enumeration order.
    /// </summary>
    private Dictionary<string, Image> dicGameImages = new Dictionary<string, Image>();
    /// <summary>
    /// Whether each category is shown. drawBundles indexes it by entry name, so every name it looks
    /// up must be a key here.
    /// </summary>
    private Dictionary<string, bool> dicGame = new Dictionary<string, bool>();
    /// <summary>
    /// Drives toggled off in the side panel. A drive with no entry counts as shown.
    /// </summary>
    private Dictionary<DriveEntry, bool> dicDriveHidden = new Dictionary<DriveEntry, bool>();

    /// <summary>
    /// Registers each category under the same key in both dictionaries and sets every category to
    /// shown at start.
    /// </summary>
    public DiskUsageView()
    {
        rnd.Next();
        initialiseComponent();

        dicGameImages[StringResolver.DecodeString(507003671)] = ImageResources.GetBitmapSeven();
        dicGameImages[StringResolver.DecodeString(507003748)] = ImageResources.GetBitmapEight();
        dicGameImages[StringResolver.DecodeString(507003752)] = ImageResources.GetBitmapNine();
        dicGameImages[StringResolver.DecodeString(507003775)] = ImageResources.GetBitmapEleven();
        dicGameImages[StringResolver.DecodeString(507003734)] = ImageResources.GetBitmapFour();
        dicGameImages[StringResolver.DecodeString(507003811)] = ImageResources.GetBitmapTwo();
        dicGameImages[StringResolver.DecodeString(507003833)] = ImageResources.GetBitmapThree();

        dicGame[StringResolver.DecodeString(507003671)] = true;
        dicGame[StringResolver.DecodeString(507003748)] = true;
        dicGame[StringResolver.DecodeString(507003752)] = true;
        dicGame[StringResolver.DecodeString(507003775)] = true;
        dicGame[StringResolver.DecodeString(507003734)] = true;
        dicGame[StringResolver.DecodeString(507003811)] = true;
        dicGame[StringResolver.DecodeString(507003833)] = true;
    }

    /// <summary>
    /// Adds a handler without a lock. It combines the handler with the current list and publishes
    /// the result only if refresher still holds the value it read. If another thread changed it in
    /// between, CompareExchange returns the newer list and the loop retries with that.
    /// </summary>
    public static void AddRefreshHandler(ThreadStart d)
    {
        ThreadStart comparand;
        ThreadStart source = refresher;
        do
        {
            comparand = source;
            ThreadStart value = (ThreadStart) Delegate.Combine(comparand, d);
            source = Interlocked.CompareExchange<ThreadStart>(ref refresher, value, comparand);
        }
        while (source != comparand);
    }

    /// <summary>
    /// Same retry loop as AddRefreshHandler. A handler that is not in the list leaves it unchanged,
    /// and removing the last one sets refresher to null.
    /// </summary>
    public static void RemoveRefreshHandler(ThreadStart d)
    {
        ThreadStart comparand;
        ThreadStart source = refresher;
        do
        {
            comparand = source;
            ThreadStart value = (ThreadStart)Delegate.Remove(comparand, d);
            source = Interlocked.CompareExchange<ThreadStart>(ref refresher, value, comparand);
        }
        while (source != comparand);
    }
    /// <summary>
    /// Replaces graph only when its size differs from the control's, disposing the old bitmap after
    /// the swap. If creating the new bitmap throws, for example for a zero width or height, the old
    /// one stays in place.
    /// </summary>
    protected override void OnResize(EventArgs e)
    {
        // Takes the same lock as RenderLoop and drawControl, so the bitmap is not swapped or
        // disposed while it is being drawn or copied to the screen.
        lock(this)
        {
            try
            {
                if(graph.Width != this.Width || graph.Height != this.Height)
                {
                    Bitmap old = graph;
                    graph = new Bitmap(this.Width,this.Height);
                    old.Dispose();
                }
            }
            catch{}
        }
        base.OnResize(e);
    }

    /// <summary>
    /// Runs until the control is disposed. It must run on its own thread, and every frame error
    /// is swallowed so that one bad frame cannot stop the loop.
    /// </summary>
    public void RenderLoop()
    {
        // Exits once the control is disposed. drawControl also returns early in that case.
        while(! IsDisposed)
        {
            try
            {
                lock(this)
                {
                    RenderFrame();
                }
                // Called outside this lock block, but drawControl takes the same lock itself.
                drawControl();
            }
            catch{}

            // Pauses 10 ms per frame, which caps the rate below 100 frames per second.
            Thread.Sleep(10);
        }
    }
    /// <summary>
    /// Redraws all of graph on each call. The caller holds lock(this), so graph can't be replaced
    /// mid-frame. Exceptions end the frame early, but the finally block still disposes the
    /// Graphics.
    /// </summary>
    public void RenderFrame()
    {
        Graphics g = null;
        try
        {
            Bitmap bmp = graph;
            g = Graphics.FromImage(bmp);
            g.Clear(Color.White);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // Init if screen mode changed  
            if(viewMode != requestedViewMode)
            {
                viewMode = requestedViewMode;
                offsetX = 0;
                offsetY = 0;
            }
            g.TranslateTransform(offsetX,offsetY);
            // Width of the side panel in pixels.
            var pnl = 160;
            if(viewMode == ViewMode.eDev)
            {
                drawGraph(g);
                drawFlyingIcons(g);
                g.ResetTransform();
                if(offsetY < 0)
                {
                    // Part of the panel slid into view grows with how far the content is scrolled
                    // up. With Height 600 and offsetY -300, soc = 300 * 160 / 600 = 80, which is
                    // half the panel.
                    int soc = -offsetY * pnl / this.Height;
                    drawSidePanel(g,soc,pnl);
                }
            }
            else if(viewMode == ViewMode.eMisc)
            {
                int wpd = 10;
                int hpd = 10;
                int pbx = 10;
                int pby = 10;
                // First row rectangle: 10 px inset and 70 px tall. Its width leaves room for the
                // panel, so a 1000 px bitmap gives rows 1000 - 20 - 160 = 820 px wide.
                Rectangle rct = new Rectangle (wpd ,hpd,bmp.Width - wpd * 2 - pnl,70);
                int offs = getScrollPos();
                // getScrollPos has just moved offsetY, so the rows are drawn at the offset that
                // the hover test in drawBundles uses.
                g.ResetTransform();
                g.TranslateTransform(offsetX,offs);
                rct = drawBundles(bmp,g,pbx,pby,rct,offs);
                g.ResetTransform();
                // In this mode the panel is always fully visible.
                drawSidePanel(g,pnl,pnl);

            }
            // Runs in every view mode, after the mode-specific drawing.
            drawStats(g);
     
          }
        catch(Exception e)
        {
            e.ToString();
        }
        finally
        {
            if(g != null)
            {
                g.Dispose();
            }
        }
    }
    /// <summary>
    /// Draws the side panel and records which item is under the cursor: hoveredCategory,
    /// hoveredDrive, hoveredRefresh, hoveredLink and hoveredHeader. OnMouseDown acts on these, so a
    /// click only hits what was hovered in the last frame.
    /// </summary>
    private void drawSidePanel(Graphics g, int soc, int pnl)
    {
        // Anchored to the right edge. When soc < pnl, the rest of the panel lies past the bitmap's
        // edge.
        Rectangle rct= new Rectangle(graph.Width - soc,0,pnl,graph.Height);
        g.FillRectangle(Brushes.BurlyWood, rct);
        Rectangle rctSub = new Rectangle(rct.Left,rct.Top,rct.Width,40);
        if(rctSub.Contains(cursorPosition))
        {
            hoveredHeader = true;
            using(Brush b = BrushFactory.GetBrush(Color.SaddleBrown,rctSub))
            {
                g.FillRectangle(b, rctSub);
            }
        }
        else
        {
            hoveredHeader = false;
        }
        g.DrawImage(ImageResources.GetBitmapOne(), rct.Left + 5, 5);
        g.DrawString(StringResolver.DecodeString(507003787), fnt2, Brushes.White, rct.Left + 37, 6);

        // The icon grid has three columns on a 50 px pitch.
        int iX = 3; 
        Rectangle rctImg = new Rectangle(rct.X + 8,50,40,40);
        int shl = 0;
        string sp = null;
        foreach(KeyValuePair<string, Image> kvp in dicGameImages)
        {
            if(dicGame[kvp.Key])
            {
                using(Brush b = BrushFactory.GetBrush(Color.FromArgb(100,Color.LimeGreen), rctImg))
                {
                    g.FillEllipse(b,rctImg);
                }
            }
            else
            {
                using(Brush b = BrushFactory.GetBrush(Color.FromArgb(100,Color.Red), rctImg))
                {
                    g.FillEllipse(b,rctImg);
                }
                using(Pen p = new Pen(Color.FromArgb(100,Color.Red),5))
                {
                    g.DrawLine(p,new Point(rctImg.Right + 2,rctImg.Top - 2),new Point(rctImg.Left - 2, rctImg.Bottom + 2));
                }
            }
            // If more than one icon is hovered, the last one in the loop wins; sp stays null when
            // none is.
            if(rctImg.Contains(cursorPosition))
            {
                g.DrawEllipse(penHilite,rctImg);
                sp = kvp.Key;
            }
            g.DrawImage(kvp.Value,rctImg.X + 5, rctImg.Y + 5);

            shl++;
            if(shl < iX)
            {
                rctImg.Offset(50,0);
            }
            else
            {
                shl = 0;
                // Wraps to the next row. After the third icon shl is 3, so the rectangle moves
                // back 100 px to the first column and down 50 px.
                rctImg.Offset(-(iX -1)* 50,50);
            }
        }
        hoveredCategory = sp;
        DriveEntry sss = null;

        // Starts the drives on a fresh row. With 7 categories the last one leaves the position
        // mid-row, so this lands on the next row. With 6 the position has already wrapped, so one
        // row is left blank.
        rctImg.Offset(0,50);
        rctImg.X = rct.X + 8;
        shl = 0;
        // drives must be set before the panel is drawn; a null array ends the frame at this point.
        foreach(DriveEntry sck in drives)
        {
            bool disabled;
            // A drive missing from dicDriveHidden reads as false, so every drive starts enabled.
            dicDriveHidden.TryGetValue(sck, out disabled);
            if(! disabled)
            {
                using(Brush b = BrushFactory.GetBrush(Color.FromArgb(100,Color.LimeGreen), rctImg))
                {
                    g.FillEllipse(b,rctImg);
                }
            }
            else
            {
                using(Brush b = BrushFactory.GetBrush(Color.FromArgb(100,Color.Red), rctImg))
                {
                    g.FillEllipse(b,rctImg);
                }
                using(Pen p = new Pen(Color.FromArgb(100,Color.Red),5))
                {
                    g.DrawLine(p,new Point(rctImg.Right + 2,rctImg.Top - 2),new Point(rctImg.Left - 2, rctImg.Bottom + 2));
                }
            }
            if(rctImg.Contains(cursorPosition))
            {
                sss = sck;
                g.DrawEllipse(penHilite,rctImg);
            }
            Image img = ImageResources.GetBitmapFive();
            g.DrawImage(img,rctImg.X + 5, rctImg.Y + 5);
            g.DrawString(sck.RootPath, fnt5, Brushes.Black, rctImg.X + 10, rctImg.Y + 8);

            shl++;
            if(shl < iX)
            {
                rctImg.Offset(50,0);
            }
            else
            {
                shl = 0;
                rctImg.Offset(-(iX -1)* 50,50);
            }
        }
        hoveredDrive = sss;

        bool useImg = false;
        Image imgAdd = ImageResources.GetBitmapTen();
        // The refresh button sits 50 px below the panel's vertical middle and is drawn at the
        // image's own size.
        Rectangle rctAddButt = new Rectangle(rct.Left + 35, rct.Height / 2 + 50, imgAdd.Width, imgAdd.Height);
        if(rctAddButt.Contains(cursorPosition))
        {
            Rectangle rctbgr = rctAddButt;
            rctbgr.Inflate(10,10);
            using(Brush b = BrushFactory.GetBrush(Color.SaddleBrown,rctbgr))
            {
                g.FillEllipse(b, rctbgr);
            }
            useImg = true;
        }
        g.DrawImage(ImageResources.GetBitmapTen(),rctAddButt);
        hoveredRefresh = useImg;

        int yh = 80;
        // Footer band of 80 px at the bottom of the panel.
        Rectangle rctm = new Rectangle(rct.Left, rct.Height - yh, rct.Width, yh);
        g.DrawString(StringResolver.DecodeString(507003800), fnt5, Brushes.White, rctm, sfCenterCenter);

        bool useAddImg = false;

        // Link button, 40x32, in the panel's bottom-right corner.
        Rectangle rctAddButtm = new Rectangle(rct.Right - 40,rct.Height - 32,40,32);
        g.DrawImage(ImageResources.GetBitmapSix(),rctAddButtm);

        if(rctAddButtm.Contains(cursorPosition))
        {
            useAddImg = true;
            Rectangle rctbgrAddButtm = rctAddButtm;
            rctbgrAddButtm.Offset(-1,0);
            rctbgrAddButtm.Inflate(-1,-1);
            using(SolidBrush b = new SolidBrush(Color.FromArgb(100,Color.LimeGreen)))
            {
                g.FillRectangle(b, rctbgrAddButtm);
            }
        }
        hoveredLink = useAddImg;
    }
    /// <summary>
    /// Moves offsetY by a velocity and returns the new value. With a 500 px bitmap, t = 100 and b =
    /// 400. A cursor below 400 subtracts 0.1 per frame, scrolling the content up, and one above 100
    /// adds 0.1. Elsewhere the velocity decays by 10% per frame. Because it is rounded, a velocity
    /// below 0.5 moves nothing.
    /// </summary>
    private int getScrollPos()
    {
        if(edgeScrollEnabled)
        {
            int t = (int)(graph.Height * 0.20);
            int b = graph.Height - t;
            if(cursorPosition.Y > b)
            {
                scrollPosVelocity -= 0.1 ;
            }
            else if(cursorPosition.Y < t)
            {
                scrollPosVelocity += 0.1 ;
            }
            else
            {
                scrollPosVelocity *= 0.9;
            }
        }
        else
        {
            scrollPosVelocity *= 0.9;
        }
        // offsetY is clamped so it never goes above 0, and the clamped value is returned, so the
        // hit-test shift in drawBundles stays with the drawn content at the top.
        int sp2 = offsetY + (int)System.Math.Round(scrollPosVelocity);
        if(sp2 > 0)
        {
            offsetY = 0;
        }
        else
        {
            offsetY = sp2;
        }
        return offsetY;
    }
    /// <summary>
    /// Draws one 70 px row, plus a 10 px gap, for each visible bundle and returns the rectangle
    /// where the next row would go. Bundles on a hidden drive, or whose displayed entries all
    /// belong to disabled categories, take up no row.
    /// </summary>
    private Rectangle drawBundles(Bitmap bmp, Graphics g, int pbx, int pby, Rectangle rct, int offs)
    {
        Bundle p1 = null; 
        // The second entry is shown, and counts toward visibility, only above 10% of the bundle's
        // total size.
        double min = 0.1D;
        foreach(Bundle pr in bundles)
        {
            // Stops once a row starts below the visible area in content coordinates. With a 600 px
            // bitmap and offsetY -200, rows up to y = 800 are drawn.
            if(rct.Top > bmp.Height - offsetY)
            {
                break;
            }
            var mer = pr.Node.Drive;

            bool hidden;
            dicDriveHidden.TryGetValue(mer, out hidden);
            if(! hidden)
            {
                UsageEntry p10 = pr.Entries[0];
                UsageEntry p11 = pr.Entries[1];
                // Fraction of the bundle held by the second entry; for example, Size 30 of
                // TotalSize 200 gives 0.15, which is shown. As a double division, a zero total
                // gives Infinity or NaN rather than an exception.
                var p11p = Convert.ToDouble(p11.Size) / Convert.ToDouble(pr.TotalSize);
                var p1true = dicGame[p10.Name];
                var p2true = false;
                if(p11p > min)
                {
                    p2true = dicGame[p11.Name];
                }
                if(p1true || p2true)
                {
                    RectangleF rctb = new RectangleF(rct.X + pbx, rct.Y + pbx, rct.Width - (pbx * 2), 30);
                    RectangleF rctPerc = new RectangleF(rctb.X, rctb.Bottom, rct.Width - (pbx * 2), 20);
                    // Moves the cursor into content coordinates with the same offset used for
                    // drawing. A cursor at y 150 with offs -200 tests against y 350.
                    Point pt = new Point(cursorPosition.X,cursorPosition.Y - offs);

                    bool bHov = false;
                    if(rct.Contains(pt))
                    {
                        var col = Color.DodgerBlue;
                        if(mouseClick)
                        {
                            col = Color.DeepSkyBlue;
                        }

                        using(Brush b = BrushFactory.GetBrush(col,rct))
                        {
                            bHov = true;
                            g.FillRectangle(b, rct);
                            // If more than one row is hovered, the last one drawn is kept.
                            p1 = pr;
                        }
                    }
                    string pct = SizeFormatter.Format(pr.TotalSize);
                    g.DrawString(pr.Path, fnt3, Brushes.Black, rctb);
                    if(bHov)
                    {
                        g.DrawString(pct, fnt4, Brushes.White, rctPerc);
                    }
                    else
                    {
                        g.DrawString(pct, fnt4, Brushes.Gray, rctPerc);
                    }
                    // Icons and names sit at fixed x offsets: 100 and 140 for the first entry, 300
                    // and 340 for the second.
                    g.DrawImage(dicGameImages[p10.Name],rctPerc.X + 100,rctPerc.Y - 5);
                    g.DrawString(p10.Name, fnt4, Brushes.Black, rctPerc.X + 140,rctPerc.Y);
                    if(p11p > min)
                    {
                        g.DrawImage(dicGameImages[p11.Name],rctPerc.X + 300,rctPerc.Y - 5);
                        g.DrawString(p11.Name, fnt4, Brushes.Black, rctPerc.X + 340,rctPerc.Y);
                    }
                    // Advances only for drawn bundles, so skipped bundles leave no gaps.
                    rct.Offset(0,rct.Height + pby);
                }
            }
        }
        hoveredBundle = p1;
        return rct;
    }
    /// <summary>
    /// Acts on the hover state recorded by the last frame. Every action whose hover field is set
    /// fires on the same click.
    /// </summary>
    protected override void OnMouseDown(MouseEventArgs e)
    {

        mouseClick = true;
        base.OnMouseDown(e);
        Bundle ift = hoveredBundle;
        if(ift != null)
        {
            System.Diagnostics.Process.Start(ift.Path);
        }
        if(hoveredHeader)
        {
            offsetY = 0;
        }
        var tst = hoveredCategory;
        if(tst != null)
        {
            // Flips the category; drawBundles and the side panel pick up the change on the next
            // frame.
            dicGame[tst] = ! dicGame[tst];
        }
        DriveEntry spt = hoveredDrive;
        if(spt != null)
        {
            Boolean sprt;
            // A drive with no entry reads as false, so the first click hides it.
            dicDriveHidden.TryGetValue(spt, out sprt);
            // RenderLoop draws under the same lock, so the render thread never reads dicDriveHidden
            // during an insert.
            lock(this)
            {
                dicDriveHidden[spt] = !sprt;
            }
        }
        // Copies the list first so that the value checked for null is the one invoked.
        ThreadStart rfr = refresher;
        if(hoveredRefresh && rfr != null)
        {
            rfr();
        }
        if(hoveredLink)
        {
            System.Diagnostics.Process.Start(StringResolver.DecodeString(507003901));
        }
    }
    protected override void OnMouseUp(MouseEventArgs e)
    {
        mouseClick = false;
        base.OnMouseUp(e);
    }
    /// <summary>
    /// One notch of 120 adds 12 to the velocity. A positive delta pushes offsetY toward 0,
    /// scrolling toward the top, and the push then decays in getScrollPos.
    /// </summary>
    protected override void OnMouseWheel(MouseEventArgs e)
    {
        scrollPosVelocity += e.Delta *0.1;
        base.OnMouseWheel(e);
    }
    /// <summary>
    /// Places a 20 px wide can 30 px from the top-left. Its height is the bitmap height minus 60,
    /// for example 540 px on a 600 px bitmap.
    /// </summary>
    private void drawDiskSpace(Graphics g)
    {
        int cW = 20;
        int sM = 30;
        int bl = 5;

        Rectangle rct = new Rectangle(sM,sM,cW, graph.Height - sM * 2);

        decimal b = (decimal)TreeNode.ScanStart / (decimal)TreeNode.ScanEnd;

        drawFillCan(g, penCanOutline, bsh, bl, rct);
    }
    /// <summary>
    /// Draws a cylinder, back to front: the bottom ellipse, the two sides, the body fill from
    /// BrushFactory, then the top ellipse. bl is the height of the end ellipses.
    /// </summary>
    void drawFillCan(Graphics g, Pen prn, SolidBrush sB, int bl, Rectangle rct)
    {
        Rectangle rctElli = new Rectangle(rct.Left, rct.Top - 2, rct.Width, bl);
        Rectangle rctElloBottom = new Rectangle(rct.Left, rct.Bottom - 3, rct.Width, bl);
        using(Brush b = BrushFactory.GetBrush(sB.Color, rct))
        {
            g.DrawArc(penCanOutline,rctElloBottom,0,180);
            g.FillEllipse(sB,rctElloBottom);
            g.DrawLine(penCanOutline,rct.Left,rct.Top,rct.Left,rct.Bottom);
            g.DrawLine(penCanOutline,rct.Right,rct.Top,rct.Right,rct.Bottom);
            g.FillRectangle(b, rct);
            g.DrawEllipse(penCanOutline,rctElli);
            g.FillEllipse(sB,rctElli);
        }
    }
    /// <summary>
    /// Each tile has a square image area as tall as the tile on its left, with the title in the
    /// remaining width.
    /// </summary>
    private void drawReport(Graphics g)
    {
        foreach(Tile rpt in tiles)
        {
            Rectangle rct = rpt.Bounds;
            Rectangle rctTitle = new Rectangle(rct.X + rct.Height,rct.Y, rct.Width - rct.Height, rct.Height);
            Rectangle rctImg = new Rectangle(rct.X,rct.Y,rct.Height,rct.Height);
            g.FillRectangle(rpt.OuterBrush, rct);
            g.FillRectangle(rpt.InnerBrush, rctImg);
            g.DrawImageUnscaled(rpt.BackgroundImage, rctImg.X + 5, rctImg.Y + 5);
            g.DrawString(rpt.GetTitle(), fnt, Brushes.White, rctTitle, sfLeft);
        }
    }
    private void drawFlyingIcons(Graphics g)
    {
        // Walks backward so that RemoveAt does not shift items that are still to be visited.
        for(int j = lstIcons.Count - 1; j >= 0; j--)
        {
            Thumbnail ic= lstIcons[j];

            // Angle is in degrees; the constant is pi/180. Distance is from the launch point, and
            // grows 10 px per frame.
            double dbl = Math.Sin(ic.Angle * 0.01745329251994329576923690768489);
            double dbc = Math.Cos(ic.Angle * 0.01745329251994329576923690768489);

            dbc = dbc * ic.Distance;
            dbl = dbl * ic.Distance;

            Point pnt = new Point((int)(ic.Location.X + dbc),(int)(ic.Location.Y + dbl));

            // Icons outside x -500..2500 or y -500..2000 are dropped, and their bitmaps are
            // disposed because they are no longer drawn.
            if(pnt.Y < -500 || pnt.Y > 2000 || pnt.X < -500 || pnt.X > 2500)
            {
                ic.Picture.Dispose();
                lstIcons.RemoveAt(j);
                continue;
            }

            ic.Distance += 10;
            g.DrawImageUnscaled(ic.Picture, pnt);
        }
    }
    /// <summary>
    /// Steps animatedIndex 0.1 toward targetIndex each frame, then lays out the drives
    /// horizontally. With intDiam 300 and animatedIndex 0.5, drive 0 is centred 195 px left of the
    /// middle and drive 1 195 px right.
    /// </summary>
    private void drawGraph(Graphics g)
    {
        if(animatedIndex >= 0 && drives != null)
        {
            if(targetIndex > animatedIndex)
            {
                animatedIndex += 0.1m;
            }
            if(targetIndex < animatedIndex)
            {
                animatedIndex -= 0.1m;
            }
            for(int v = 0; v < drives.Length; v++)
            {
                int offs = (int)(intDiam * 1.3 * (v - (double)animatedIndex));
                DriveEntry r1 = drives[v];

                Point pnt = new Point(graph.Width / 2 + offs, graph.Height / 2);
                // Only the first queued icon is launched. The list is replaced with an empty one,
                // so any other icons queued with it are not.
                if(r1.Icons.Count > 0)
                {
                    Icon u = r1.Icons[0];
                    r1.Icons = new List<Icon>();
                    if(u != null)
                    {
                        Thumbnail d = new Thumbnail();
                        d.Picture = u.ToBitmap();
                        d.Location = pnt;
                        d.Angle = rnd.Next(0,360);
                        d.Distance = 50;
                        lstIcons.Add(d);
                    }
                }
                if(r1 != null && r1.UsedBytes > 0)
                {
                    // Free-space fraction of the whole drive, from its total free space and total
                    // size.
                    double f = (double)r1.Drive.TotalFreeSpace / (double)r1.Drive.TotalSize;
                    // UsedBytes must be greater than 0 here, which the condition guarantees, so
                    // this ratio never divides by zero.
                    double fr = (double)r1.ScannedBytes / (double)r1.UsedBytes;

                    drawDisk(g,pnt, intDiam, fr, f, r1.DriveLetter);
                }
                else
                {
                    // Drives with nothing used yet are drawn as an empty disk with a fixed label.
                    drawDisk(g,pnt, intDiam, 0, 0,StringResolver.DecodeString(507003424));
                }
            }
        }
    }
    /// <summary>
    /// Layers four fills and a label. The inner hole is a sixth of the outer diameter, 50 px at
    /// 300.
    /// </summary>
    private void drawDisk(Graphics g, Point center, int outerDiam, double pScanned, double pSpace, string text)
    {
        int innerDiam = outerDiam /6;
        Rectangle rct = new Rectangle(center.X-outerDiam / 2, center.Y-outerDiam / 2,outerDiam, outerDiam);
        Rectangle rctInner = new Rectangle(center.X-innerDiam / 2, center.Y-innerDiam / 2,innerDiam,innerDiam);
        // pSpace is the real free-space fraction of the drive. It is drawn counter-clockwise from
        // 0°, and the pScanned fraction fills clockwise inside the remaining arc. For example, with
        // pSpace 0.25 and pScanned 0.5, green spans -90°, end = 270 and blue spans 135°.
        int end = 360 - (int)(pSpace * 360);
        g.FillPie(bsh, rct, 0,360);
        g.FillPie(bshBlue, rct, 0,(int)(pScanned * end));
        g.FillPie(bshGreen, rct, 0,-(int)(pSpace * 360));
        g.FillPie(brush1, rctInner, 0, 360);
        g.DrawString(text, fnt, Brushes.Black, rct, sfCenterCenter);
    }
    private void drawStats(Graphics g)
    {
        // Once a second has passed, publishes the count and starts a new window; at 60 frames in
        // the last second, dr becomes 60.
        if((DateTime.Now - dt).TotalSeconds >= 1)
        {
            dt = DateTime.Now;
            dr = dd;
            dd = 0;
        }
        dd++;
        if(ztats)
        {
            g.DrawString(dr.ToString() + StringResolver.DecodeString(507003432),fnt6,Brushes.Red,new Point(5,5));
        }
        if(tstMdl != null)
        {
            g.DrawString(tstMdl,fnt6,Brushes.Red,new Point(5,18));
        }
    }
    /// <summary>
    /// Copies graph to the screen through a buffered surface so the frame appears in one step. It
    /// holds the lock so graph is not swapped or disposed during the copy. Drawing errors are
    /// swallowed, and the Graphics is disposed in any case.
    /// </summary>
    void drawControl()
    {
        lock(this)
        {
            if(IsDisposed)
            {
                return;
            }
            Graphics grp = null;
            try
            {
                grp = this.CreateGraphics();
                var bg = BufferedGraphicsManager.Current.Allocate(grp, this.ClientRectangle);
                try
                {
                    // How much larger the bitmap is than the client area. drawControl adds a share
                    // of it to the source size as bitmapPercentageToDisplay drops below 100.
                    int bothx =  graph.Width - this.ClientRectangle.Width;
                    int bothy = graph.Height - this.ClientRectangle.Height;
                    bg.Graphics.DrawImage(graph, this.ClientRectangle, -this.AutoScrollPosition.X * bitmapPercentageToDisplay / 100,
                        -this.AutoScrollPosition.Y * bitmapPercentageToDisplay / 100,
                        this.ClientRectangle.Width + bothx *(100 - bitmapPercentageToDisplay) / 100,
                        this.ClientRectangle.Height + bothy *(100 - bitmapPercentageToDisplay) / 100,
                        GraphicsUnit.Pixel);
                    bg.Render();
                }
                finally
                {
                    bg.Dispose();
                }
            }
            catch
            {}
            finally
            {
                if(grp != null)
                {
                    grp.Dispose();
                }
            }
        }
    }
    /// <summary>
    /// Disposes the component container, then the base control. RenderLoop sees IsDisposed and
    /// stops.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if(disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Sets font-based auto-scaling and the control's name inside a suspended layout pass.
    /// </summary>
    private void initialiseComponent()
    {
        this.SuspendLayout();
        this.AutoScaleDimensions = new SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.Name = StringResolver.DecodeString(507003443);
        this.ResumeLayout(false);

    }

}

/*
 * Exercises DiskUsageView off-screen with hand-made drives and bundles. Each test calls
 * RenderFrame itself instead of starting the render thread, and reads the private hoveredBundle
 * and graph fields after a frame. Clicks go straight to the private mouse handlers at points
 * worked out from the row and side-panel layout. Together the tests cover category and drive
 * toggles, scroll limits and the bottom-right button.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

public class ViewTests
{
    const ulong MiB = 1UL << 20;
    static readonly string Videos = StringResolver.DecodeString(507003671);
    static readonly string Music = StringResolver.DecodeString(507003748);
    // Each row is 70 px high with 10 px between rows, starting 10 px down; the side panel is the
    // right-most 160 px of the 800 px view, its circles 40 px wide on a 50 px pitch.
    static readonly Point Row1 = new Point(100, 40);
    /// <summary>
    /// Rows span y 10 to 80 and 90 to 160, so Row1 lies in the first row and Row2 in the second.
    /// </summary>
    static readonly Point Row2 = new Point(100, 100);

    static DiskUsageView NewView(DriveEntry[] drives, params Bundle[] bundles)
    {
        DiskUsageView view = new DiskUsageView();
        view.Size = new Size(800, 600);
        view.drives = drives;
        view.bundles = new List<Bundle>(bundles);
        view.animatedIndex = 0;
        return view;
    }

    static DriveEntry NewDrive()
    {
        return new DriveEntry('/') { Drive = new DriveInfo("/"), RootPath = "/" };
    }

    static Bundle NewBundle(DriveEntry drive, ulong videos, ulong music)
    {
        // Node carries only the drive; TotalSize is just the sum of the two categories.
        return new Bundle
        {
            Node = new TreeNode { Drive = drive },
            Path = "/nowhere",
            TotalSize = videos + music,
            Entries = new List<UsageEntry> { new UsageEntry { Name = Videos, Size = videos }, new UsageEntry { Name = Music, Size = music } }
        };
    }

    static Bundle Hovered(DiskUsageView view, Point cursor)
    {
        view.cursorPosition = cursor;
        // Hover is read from a field after a frame, so the cursor is set and one frame is drawn
        // first.
        view.RenderFrame();
        return Helpers.Get<Bundle>(view, "hoveredBundle");
    }

    static void Click(DiskUsageView view, Point cursor)
    {
        view.cursorPosition = cursor;
        view.RenderFrame();
        Helpers.Call(view, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, cursor.X, cursor.Y, 0));
        Helpers.Call(view, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, cursor.X, cursor.Y, 0));
    }

    [Fact]
    public void RendersTheDriveChartsThenTheBigFolderList()
    {
        DriveEntry drive = NewDrive();
        Bundle bundle = NewBundle(drive, 60 * MiB, MiB);
        DiskUsageView view = NewView(new[] { drive }, bundle);

        view.RenderFrame();
        // In the starting mode, the centre pixel is expected to be painted, not left white.
        Assert.NotEqual(Color.White.ToArgb(), Helpers.Get<Bitmap>(view, "graph").GetPixel(500, 300).ToArgb());

        view.requestedViewMode = ViewMode.eMisc;
        Assert.Same(bundle, Hovered(view, Row1));
        // With one bundle, the first row hovers it and the second row's place is empty.
        Assert.Null(Hovered(view, Row2));
    }

    [Fact]
    public void CategoryToggleHidesRowsWhoseShownCategoriesAreAllOff()
    {
        DriveEntry drive = NewDrive();
        // Music is 1 MiB of 61, about 1.6%, so videos are this row's only shown category.
        Bundle onlyVideos = NewBundle(drive, 60 * MiB, MiB);
        Bundle alsoMusic = NewBundle(drive, 40 * MiB, 30 * MiB);
        DiskUsageView view = NewView(new[] { drive }, onlyVideos, alsoMusic);
        view.requestedViewMode = ViewMode.eMisc;

        // x 668 and 718 are one 50 px pitch apart, the first two circles in the side panel's top
        // line. The test expects the first to turn videos off, hiding onlyVideos.
        Click(view, new Point(668, 70));
        // Its music share is above 10%, so the second row stays and moves up.
        Assert.Same(alsoMusic, Hovered(view, Row1));
        Click(view, new Point(718, 70));
        // With music off too, neither row has a shown category left.
        Assert.Null(Hovered(view, Row1));
    }

    [Fact]
    public void DriveToggleHidesThatDrivesRowsAndHeaderReturnsToTop()
    {
        DriveEntry first = NewDrive();
        DriveEntry second = NewDrive();
        Bundle onSecond = NewBundle(second, 60 * MiB, MiB);
        DiskUsageView view = NewView(new[] { first, second }, NewBundle(first, 70 * MiB, MiB), onSecond);
        view.requestedViewMode = ViewMode.eMisc;

        // The first circle on the line at y 220 turns the first drive off, so the second drive's
        // bundle moves up into the first row.
        Click(view, new Point(668, 220));
        Assert.Same(onSecond, Hovered(view, Row1));

        view.offsetY = -200;
        // A click in the top strip while scrolled down is expected to reset offsetY to 0.
        Click(view, new Point(700, 20));
        Assert.Equal(0, view.offsetY);
    }

    [Fact]
    public void ListScrollsByWheelAndEdgesButNeverAboveItsTop()
    {
        DriveEntry drive = NewDrive();
        Bundle second = NewBundle(drive, 70 * MiB, MiB);
        DiskUsageView view = NewView(new[] { drive }, NewBundle(drive, 80 * MiB, MiB), second, NewBundle(drive, 60 * MiB, MiB));
        view.requestedViewMode = ViewMode.eMisc;
        view.RenderFrame();

        // One notch down (delta -120). At rest, y 85 lies in the gap between rows one and two;
        // after a single frame the list has moved up, so the second row covers it.
        Helpers.Call(view, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 300, 300, -120));
        // While the list moves, the hovered row is the one drawn under the cursor.
        Assert.Same(second, Hovered(view, new Point(100, 85)));
        Assert.NotEqual(Color.White.ToArgb(), Helpers.Get<Bitmap>(view, "graph").GetPixel(100, 85).ToArgb());
        for (int i = 0; i < 50; i++) view.RenderFrame();
        Assert.True(view.offsetY < 0);
        // Ten notches up is more than was scrolled down, yet the offset must stop at 0, the list's
        // top.
        Helpers.Call(view, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 300, 300, 1200));
        for (int i = 0; i < 50; i++) view.RenderFrame();
        Assert.Equal(0, view.offsetY);

        view.edgeScrollEnabled = true;
        // y 590 is in the bottom 10 px of the 600 px view, so with edge scrolling on, the offset
        // moves below 0.
        view.cursorPosition = new Point(300, 590);
        for (int i = 0; i < 20; i++) view.RenderFrame();
        Assert.True(view.offsetY < 0);
        view.edgeScrollEnabled = false;
        for (int i = 0; i < 200; i++) view.RenderFrame();
        // After 200 frames with edge scrolling off, the motion has ended, and further frames must
        // leave the offset unchanged.
        int stopped = view.offsetY;
        for (int i = 0; i < 20; i++) view.RenderFrame();
        Assert.Equal(stopped, view.offsetY);

        // Held in the top fifth, the list stays at its top and the hovered row is the one drawn
        // under the cursor.
        view.offsetY = 0;
        view.edgeScrollEnabled = true;
        view.cursorPosition = Row2;
        for (int i = 0; i < 300; i++) view.RenderFrame();
        Assert.Same(second, Hovered(view, Row2));
        Assert.Equal(0, view.offsetY);
    }

    [Fact]
    public void LinkButtonStartsTheHiddenTargetWhichNamesNothing()
    {
        DiskUsageView view = NewView(new[] { NewDrive() });
        view.requestedViewMode = ViewMode.eMisc;
        // The click at the bottom right corner is expected to throw Win32Exception out of the
        // mouse handlers.
        Assert.Throws<Win32Exception>(() => Click(view, new Point(780, 584)));
    }
}

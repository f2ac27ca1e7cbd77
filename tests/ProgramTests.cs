/*
 * Runs the whole window on the test thread. MainForm scans a temp tree holding one 60 MiB folder
 * and one small folder. The test pumps messages until the list screen shows, then checks the
 * listing, a resize and the refresh button.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

public class ProgramTests
{
    static void WaitFor(Func<bool> done)
    {
        // Waits up to 30 seconds, pumping messages so the form's events run. The final assert
        // fails the test on timeout.
        DateTime end = DateTime.Now.AddSeconds(30);
        while (!done() && DateTime.Now < end)
        {
            Application.DoEvents();
            Thread.Sleep(20);
        }
        Assert.True(done());
    }

    static void WithStartedForm(Action<MainForm, string> test)
    {
        string root = Helpers.MakeFolder("big/a.mp4", 60L << 20, "small/b.txt", 1000);
        MainForm form = new MainForm(new[] { root });
        try
        {
            form.Show();
            WaitFor(() => form.view.viewMode == ViewMode.eMisc);
            test(form, Path.Combine(root, "big"));
        }
        finally
        {
            form.Close();
        }
    }

    [Fact]
    public void StartScansTheNamedFolderAndListsItsBigFolder()
    {
        WithStartedForm((form, big) =>
        {
            Assert.Equal(big, Assert.Single(form.view.bundles).Path);
            // A resize frees the view's old bitmap while the render thread draws.
            Bitmap old = Helpers.Get<Bitmap>(form.view, "graph");
            form.ClientSize = new Size(700, 500);
            Assert.Throws<ArgumentException>(() => old.Width);
        });
    }

    [Fact]
    public void RefreshButtonRescansWithoutListingTwice()
    {
        WithStartedForm((form, big) =>
        {
            DiskUsageView view = form.view;
            object before = view.bundles;
            // Aims 80 px into the 160 px side panel, 95 px below the view's middle. The pause lets
            // frames be drawn with the cursor there before the press is sent.
            view.cursorPosition = new Point(view.Width - 160 + 80, view.Height / 2 + 95);
            Thread.Sleep(200);
            Helpers.Call(view, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
            WaitFor(() => view.bundles != before && view.requestedViewMode == ViewMode.eMisc);
            Assert.Equal(big, Assert.Single(view.bundles).Path);
        });
    }
}

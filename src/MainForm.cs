using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// The main window: one DiskUsageView, fed by the scan of each drive entry.
/// </summary>
internal sealed class MainForm : Form {
    internal DiskUsageView view = new DiskUsageView();

    public MainForm(string[] folders) {
        this.ClientSize = new Size(800, 600);
        this.view.Dock = DockStyle.Fill;
        this.Controls.Add(this.view);
        List<DriveEntry> drives = new List<DriveEntry>();
        foreach (string folder in folders) {
            DriveEntry drive = new DriveEntry(folder[0]);
            drive.Drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(folder)));
            drive.RootPath = folder;
            drives.Add(drive);
        }
        if (folders.Length == 0) {
            foreach (DriveInfo info in DriveInfo.GetDrives()) {
                if (info.IsReady && info.DriveType == DriveType.Fixed) {
                    DriveEntry drive = new DriveEntry(info.Name[0]);
                    drive.Drive = info;
                    drive.RootPath = info.RootDirectory.FullName;
                    drives.Add(drive);
                }
            }
        }
        this.view.drives = drives.ToArray();
        this.view.bundles = new List<Bundle>();
        this.view.animatedIndex = 0;
        this.view.MouseMove += (sender, e) => this.view.cursorPosition = e.Location;
        this.view.MouseEnter += (sender, e) => this.view.edgeScrollEnabled = true;
        this.view.MouseLeave += (sender, e) => this.view.edgeScrollEnabled = false;
    }

    /// <summary>
    /// Starts drawing and the first scan once the view has its window.
    /// </summary>
    protected override void OnLoad(System.EventArgs e) {
        base.OnLoad(e);
        Thread render = new Thread(this.view.RenderLoop);
        render.IsBackground = true;
        render.Start();
        DiskUsageView.AddRefreshHandler(this.rescan);
        this.rescan();
    }

    protected override void OnFormClosed(FormClosedEventArgs e) {
        DiskUsageView.RemoveRefreshHandler(this.rescan);
        base.OnFormClosed(e);
    }

    private void rescan() {
        Thread thread = new Thread(this.scan);
        thread.IsBackground = true;
        thread.Start();
    }

    /// <summary>
    /// Shows the drive charts while each entry is scanned, lists the big folders, biggest first,
    /// then slides the charts up over about a second and shows the list.
    /// </summary>
    private void scan() {
        lock (this.view.drives) {
            this.view.requestedViewMode = ViewMode.eDev;
            List<Bundle> bundles = new List<Bundle>();
            for (int i = 0; i < this.view.drives.Length; i++) {
                this.view.targetIndex = i;
                bundles.AddRange(this.view.drives[i].Scan());
            }
            bundles.Sort((a, b) => b.TotalSize.CompareTo(a.TotalSize));
            this.view.bundles = bundles;
            for (int step = 1; step <= 50; step++) {
                this.view.offsetY = -this.view.Height * step / 50;
                Thread.Sleep(20);
            }
            this.view.requestedViewMode = ViewMode.eMisc;
        }
    }
}

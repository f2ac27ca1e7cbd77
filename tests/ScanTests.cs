/*
 * Scans a real temp tree twice with one DriveEntry and expects the same single big folder each
 * time, with its category sizes, scanned byte count and start time. It relies on a Unix system for
 * ln and the / root.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

public class ScanTests
{
    const ulong MiB = 1UL << 20;

    [Fact]
    public void ScanListsEachBigFolderOnceWithItsCategories()
    {
        string root = Helpers.MakeFolder("big/a.mp4", 40 * MiB, "big/b.mp3", 20 * MiB, "big/c.odd", 1000, "small/d.txt", MiB, "small/tool.exe", 10);
        // A link back to the big folder: a walk that followed it would list that folder twice.
        Process.Start("ln", "-s " + Path.Combine(root, "big") + " " + Path.Combine(root, "small/link")).WaitForExit();
        DriveEntry drive = new DriveEntry(root[0]) { Drive = new DriveInfo("/"), RootPath = root };

        for (int scan = 0; scan < 2; scan++)
        {
            Bundle bundle = Assert.Single(drive.Scan());
            Assert.Equal(Path.Combine(root, "big"), bundle.Path);
            // 40 MiB + 20 MiB + 1000 bytes are the three files in big. small's files stay out
            // because that folder is under 50 MiB.
            Assert.Equal(60 * MiB + 1000, bundle.TotalSize);
            Assert.Equal(new[] { 507003671, 507003748 }.Select(StringResolver.DecodeString), bundle.Entries.Take(2).Select(e => e.Name));
            Assert.Equal(new[] { 40 * MiB, 20 * MiB }, bundle.Entries.Take(2).Select(e => e.Size));
            Assert.Equal(new[] { 1, 1 }, bundle.Entries.Take(2).Select(e => e.Count));
            Assert.Equal(1000UL, bundle.Entries.Single(e => e.Name == StringResolver.DecodeString(507003833)).Size);
            // 40 + 20 + 1 MiB plus 1000 + 10 bytes covers all five files. The second pass must not
            // add to the first.
            Assert.Equal(61 * MiB + 1010, drive.ScannedBytes);
            Assert.True(TreeNode.ScanStart > 0 && TreeNode.GetElapsed() < 100000000UL);
        }
        Assert.NotEmpty(drive.Icons);
    }
}

using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Microsoft.Win32;
using System.Runtime.InteropServices;

/// <summary>
/// Stores information about a Program.
/// </summary>
internal sealed class AppEntry {
    public RegistryKey MachineKey;
    public RegistryKey UserKey;
    public string Id;
    public string DisplayName; // Program Display name
    public string RawName;
    public string Location; // Program installation location
    public string Comment;
    public string IconPath; // Program icon location
    public TreeNode Node;
    public Image Icon; // Program icon bitmap

    public AppEntry() {
    }

    /// <summary>
    /// Falls back to RawName when DisplayName is null or empty.
    /// </summary>
    public override string ToString() {
        if (string.IsNullOrEmpty(this.DisplayName)) {
            return this.RawName;
        }
        return this.DisplayName;
    }
}

internal sealed class EntryIndex {
    public static Dictionary<string, List<AppEntry>> EntriesByKey = new Dictionary<string, List<AppEntry>>();
    public static Dictionary<string, List<AppEntry>> EntriesByName = new Dictionary<string, List<AppEntry>>();

    public EntryIndex() {
    }
}

/// <summary>
/// Stores information regarding an individual drive.
/// </summary>
internal sealed class DriveEntry {
    /// <summary>
    /// The DriveInfo of this drive.
    /// </summary>
    public System.IO.DriveInfo Drive;
    public ulong TotalSize;
    public ulong ScannedBytes;
    private unsafe byte* rawBuffer;
    /// <summary>
    /// The letter of this drive.
    /// </summary>
    public string DriveLetter = string.Empty;
    public string RootPath = string.Empty;
    private DateTime lastScan = DateTime.MinValue;
    private IntPtr handle = new IntPtr(-1);
    private ContextBlock context = default(ContextBlock);
    public Dictionary<ulong, TreeNode> NodesById = new Dictionary<ulong, TreeNode>();

    private System.Security.Cryptography.MD5 hasher = System.Security.Cryptography.MD5.Create();
    public List<Icon> Icons = new List<Icon>();
    public ulong UsedBytes = 1U;
    public static Guid VolumeGuid = new Guid(StringResolver.DecodeString(507003010));
    public static NodeAction Logger = null;

    public DriveEntry(char letter) {
        this.DriveLetter = letter.ToString();
        this.RootPath = string.Concat(letter.ToString(), StringResolver.DecodeString(507003352));
    }

    /// <summary>
    /// The file extensions of the view's first six categories, in the order of CategoryIds:
    /// videos, music, pictures, documents, archives and programs. The seventh category takes every
    /// other extension.
    /// </summary>
    private static readonly int[] CategoryIds = { 507003671, 507003748, 507003752, 507003775, 507003734, 507003811, 507003833 };
    private static readonly string[][] CategoryExtensions = {
        new string[] { ".mp4", ".mkv", ".avi", ".mov", ".wmv", ".mpg", ".mpeg", ".m4v", ".webm", ".flv" },
        new string[] { ".mp3", ".wav", ".flac", ".ogg", ".aac", ".wma", ".m4a", ".opus" },
        new string[] { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".tif", ".tiff", ".webp", ".svg" },
        new string[] { ".pdf", ".doc", ".docx", ".xls", ".xlsx", ".ppt", ".pptx", ".odt", ".rtf", ".txt" },
        new string[] { ".zip", ".rar", ".7z", ".tar", ".gz", ".bz2", ".xz", ".iso", ".cab" },
        new string[] { ".exe", ".dll", ".msi", ".sys", ".bat", ".com" }
    };
    private ulong lastRecordNumber;

    /// <summary>
    /// Walks RootPath into TreeNodes and returns, as bundles, the folders that ComputeTotals adds
    /// to TreeNode.LargeNodes. ScannedBytes counts the bytes walked so far, and UsedBytes holds the
    /// bytes in use on the drive.
    /// </summary>
    internal List<Bundle> Scan() {
        TreeNode.ScanStart = (ulong)DateTime.Now.Ticks;
        TreeNode.LargeNodes.Clear();
        this.UsedBytes = (ulong)(this.Drive.TotalSize - this.Drive.TotalFreeSpace);
        this.ScannedBytes = 0UL;
        TreeNode root = new TreeNode();
        root.Name = this.RootPath;
        root.Drive = this;
        root.RecordNumber = 5UL;
        root.Children = new List<TreeNode>();
        this.lastRecordNumber = root.RecordNumber;
        this.walk(root, new DirectoryInfo(this.RootPath));
        root.ComputeTotals();
        List<Bundle> bundles = new List<Bundle>();
        foreach (TreeNode node in TreeNode.LargeNodes) {
            Bundle bundle = new Bundle();
            bundle.Node = node;
            bundle.Path = fullPath(node);
            bundle.TotalSize = node.TreeSize;
            bundle.Entries = categorise(node);
            bundles.Add(bundle);
        }
        TreeNode.ScanEnd = (ulong)DateTime.Now.Ticks;
        return bundles;
    }

    /// <summary>
    /// Adds the folder's files and folders below it as nodes. What can't be read is passed over,
    /// and links are not followed, so the walk can't loop.
    /// </summary>
    private void walk(TreeNode folder, DirectoryInfo dir) {
        FileSystemInfo[] items;
        try {
            items = dir.GetFileSystemInfos();
        } catch (IOException) {
            return;
        } catch (UnauthorizedAccessException) {
            return;
        }
        foreach (FileSystemInfo item in items) {
            try {
                if ((item.Attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint) {
                    continue;
                }
                FileInfo file = item as FileInfo;
                TreeNode node = new TreeNode();
                node.Name = item.Name;
                node.Drive = this;
                node.Parent = folder;
                node.RecordNumber = ++this.lastRecordNumber;
                if (file == null) {
                    node.Children = new List<TreeNode>();
                    this.walk(node, (DirectoryInfo)item);
                } else {
                    node.Length = node.AllocatedLength = (ulong)file.Length;
                    this.ScannedBytes += node.Length;
                    if (file.Extension.ToLowerInvariant() == ".exe") {
                        this.Icons.Add(Icon.ExtractAssociatedIcon(file.FullName));
                    }
                }
                folder.Children.Add(node);
            } catch (IOException) {
            } catch (UnauthorizedAccessException) {
            }
        }
    }

    private static string fullPath(TreeNode node) {
        return node.Parent == null ? node.Name : Path.Combine(fullPath(node.Parent), node.Name);
    }

    /// <summary>
    /// The bytes and counts of the folder's own files by category, biggest first.
    /// </summary>
    private static List<UsageEntry> categorise(TreeNode folder) {
        Dictionary<string, SizeFormatter> tally = new Dictionary<string, SizeFormatter>();
        foreach (TreeNode child in folder.Children) {
            if (child.Children != null) {
                continue;
            }
            string extension = Path.GetExtension(child.Name).ToLowerInvariant();
            SizeFormatter files;
            if (!tally.TryGetValue(extension, out files)) {
                tally[extension] = files = new SizeFormatter();
            }
            files.Count++;
            files.Size += child.Length;
        }
        Dictionary<string, UsageEntry> sums = new Dictionary<string, UsageEntry>();
        Dictionary<string, bool> taken = new Dictionary<string, bool>();
        for (int i = 0; i < CategoryExtensions.Length; i++) {
            StatsAggregator.Accumulate(StringResolver.DecodeString(CategoryIds[i]), CategoryExtensions[i], sums, taken, tally);
        }
        List<string> rest = new List<string>();
        foreach (string extension in tally.Keys) {
            if (!taken.ContainsKey(extension)) {
                rest.Add(extension);
            }
        }
        StatsAggregator.Accumulate(StringResolver.DecodeString(CategoryIds[6]), rest.ToArray(), sums, taken, tally);
        List<UsageEntry> entries = new List<UsageEntry>(sums.Values);
        entries.Sort((a, b) => b.Size.CompareTo(a.Size));
        return entries;
    }

    private sealed class Sentinel {
        public Sentinel() {
        }
    }
}

public sealed class VersionNumber {
    public int Minor;
    public int Major;

    public VersionNumber(int minor, int major) {
        this.Minor = minor;
        this.Major = major;
    }

    public override string ToString() {
        return this.Major + StringResolver.DecodeString(507003125) + this.Minor;
    }
}

public sealed class NativeBuffer {
    public int Size;
    public long Reserved;
    public unsafe byte* Buffer;
    public unsafe byte* Cursor;

    /// <summary>
    /// Size is converted to int, so a size above Int32.MaxValue throws OverflowException before any
    /// allocation.
    /// </summary>
    public unsafe NativeBuffer(long size) {
        this.Size = Convert.ToInt32(size);
        this.Buffer = (byte*)Marshal.AllocHGlobal(this.Size).ToPointer();
        this.Cursor = this.Buffer;
    }

    /// <summary>
    /// The buffer is freed only when the finalizer runs, never deterministically.
    /// </summary>
    ~NativeBuffer() {
        unsafe {
            Marshal.FreeHGlobal(new IntPtr(this.Buffer));
        }
    }
}

public sealed class Thumbnail {
    public System.Drawing.Bitmap Picture;
    public Point Location;
    public int Angle;
    public int Distance;
}

/// <summary>
/// Stores information on files and folders.
/// </summary>
public sealed class TreeNode {
    /// <summary>
    /// File or folder name.
    /// </summary>
    public string Name = StringResolver.DecodeString(507003683);
    internal DriveEntry Drive;
    public ulong RecordNumber;
    public ulong? TotalLength = default(ulong?);
    public ulong? TotalAllocatedLength = default(ulong?);
    public ulong Length;
    public ulong AllocatedLength;
    public ulong Offset;
    /// <summary>
    /// Flags regarding this file or folder.
    /// </summary>
    public FileAttributes Attributes;
    public Guid? FileId;
    public ulong TreeSize;
    /// <summary>
    /// The parent folder of this file or folder.
    /// </summary>
    public TreeNode Parent;
    public List<VersionNumber> Extents;
    /// <summary>
    /// Child files and folders.
    /// </summary>
    public List<TreeNode> Children;
    internal List<AppEntry> Entries;
    public static ulong ScanStart = 0U;
    public static ulong ScanEnd = 0U;
    /// <summary>
    /// Filled by ComputeTotals and shared across all drives; entries accumulate until cleared
    /// elsewhere.
    /// </summary>
    public static List<TreeNode> LargeNodes = new List<TreeNode>();

    /// <summary>
    /// Unsigned subtraction; if ScanEnd is below ScanStart the result wraps around to a huge value.
    /// </summary>
    public static ulong GetElapsed() {
        return ScanEnd - ScanStart;
    }

    public bool IsHidden() {
        return (this.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden;
    }

    public override string ToString() {
        return this.GetPath() + StringResolver.DecodeString(507003090) + SizeFormatter.FormatBinary(this.TreeSize) + StringResolver.DecodeString(507003099);
    }

    /// <summary>
    /// A node counts as valid only if its name differs from the default and both Length and Offset
    /// are nonzero.
    /// </summary>
    internal bool IsValid() {
        return this.Name != StringResolver.DecodeString(507003683) && this.Length != 0UL && this.Offset != 0UL;
    }

    /// <summary>
    /// Builds the path recursively from the root; a node with no Parent, or one whose Name matches
    /// the special root name, returns its Name alone.
    /// </summary>
    public string GetPath() {
        if (this.Parent == null || this.Name == StringResolver.DecodeString(507003699)) {
            return this.Name;
        }
        StringBuilder stringBuilder = new StringBuilder(this.Parent.GetPath());
        stringBuilder.Append(StringResolver.DecodeString(507003707));
        stringBuilder.Append(this.Name);
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Memoized in TotalLength: later calls return the cached sum without walking children again,
    /// so Length or child changes after the first call are never seen.
    /// </summary>
    internal ulong ComputeTotals() {
        if (TotalLength.HasValue) {
            return TotalLength.Value;
        }
        this.TotalLength = new ulong?(this.Length);
        this.TotalAllocatedLength = new ulong?(this.AllocatedLength);
        if (this.Children != null) {
            foreach (TreeNode current in this.Children) {
                // Child totals are computed before their TotalAllocatedLength is read; reversing
                // these two lines would read a null value.
                this.TotalLength += current.ComputeTotals();
                this.TotalAllocatedLength += current.TotalAllocatedLength.Value;
            }
            // TreeSize is compared against 52428800 bytes (50 MiB). A folder is listed only if its
            // RecordNumber exceeds 5 and it has a Children list; a folder with 60 MiB of TreeSize
            // qualifies.
            if (this.RecordNumber > 5UL && this.TreeSize > 52428800UL) {
                TreeNode.LargeNodes.Add(this);
            }
        } else {
            // Leaf nodes have no Children and always reach Parent, so a parentless leaf throws
            // here. Each leaf adds its AllocatedLength to the parent's TreeSize.
            this.Parent.TreeSize += this.AllocatedLength;
        }
        return this.TotalLength.Value;
    }

    /// <summary>
    /// Walks up the parents until a node with Entries is found, so a folder inherits the programs
    /// of its nearest ancestor. A node with RecordNumber 5 stops the search and returns null.
    /// </summary>
    internal List<AppEntry> GetEntries() {
        if (this.RecordNumber == 5UL) {
            return null;
        }
        if (this.Entries != null) {
            return this.Entries;
        }
        if (this.Parent != null) {
            return this.Parent.GetEntries();
        }
        return null;
    }
}

using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Text;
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
    public ulong FreeSpace;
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
    public ulong Generation = 1U;
    public static Guid VolumeGuid = new Guid(StringResolver.DecodeString(507003010));
    public static NodeAction Logger = null;

    public DriveEntry(char letter) {
        this.DriveLetter = letter.ToString();
        this.RootPath = string.Concat(letter.ToString(), StringResolver.DecodeString(507003352));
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
    public int Width;
    public int Height;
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
    public ulong Kind;
    public ulong? TotalLength = default(ulong?);
    public ulong? TotalAllocatedLength = default(ulong?);
    public ulong Length;
    public ulong AllocatedLength;
    public ulong Offset;
    /// <summary>
    /// Flags regarding this file or folder.
    /// </summary>
    public ImageFlags Attributes;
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
        return (this.Attributes & ImageFlags.UserInstalledSoftware) == ImageFlags.UserInstalledSoftware;
    }

    public override string ToString() {
        return this.GetPath() + StringResolver.DecodeString(507003090) + SizeFormatter.ib(this.TreeSize) + StringResolver.DecodeString(507003099);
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
            // Kind exceeds 5 and it has a Children list; a folder with 60 MiB of TreeSize
            // qualifies.
            if (this.Kind > 5UL && this.TreeSize > 52428800UL) {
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
    /// of its nearest ancestor. A node with Kind 5 stops the search and returns null.
    /// </summary>
    internal List<AppEntry> GetEntries() {
        if (this.Kind == 5UL) {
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

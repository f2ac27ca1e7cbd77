using System.Collections.Generic;

/// <summary>
/// A folder whose own files hold more than 50 MiB, with its bytes by category, biggest first.
/// </summary>
public sealed class Bundle {
    public TreeNode Node;
    public List<UsageEntry> Entries;
    public ulong TotalSize;
    public string Path;
}

/// <summary>
/// The files of one category in a bundle: their number and bytes.
/// </summary>
public sealed class UsageEntry {
    public string Name;
    public int Count;
    public ulong Size;
}

/*
 * Checks the tree and tally model without a window: size totals and their memo, the list of
 * folders over 50 MiB, the nearest program list above a node, node text and flags, the buffer's
 * size limit, and summing extension tallies under one key. Tests in the assembly run one at a
 * time. ComputeTotals fills the static LargeNodes, which is cleared before the call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ModelTests
{
    [Fact]
    public void ComputeTotalsListsFoldersWhoseOwnFilesPass50MiB()
    {
        TreeNode root = new TreeNode { RecordNumber = 5, Children = new List<TreeNode>() };
        TreeNode big = new TreeNode { RecordNumber = 6, Parent = root, Children = new List<TreeNode>() };
        root.Children.Add(big);
        // Only big holds a file directly below it. The test expects root to stay out of
        // LargeNodes, even though its own direct file is 70 MiB.
        big.Children.Add(new TreeNode { RecordNumber = 7, Parent = big, Length = 60UL << 20, AllocatedLength = 60UL << 20 });
        root.Children.Add(new TreeNode { RecordNumber = 8, Parent = root, Length = 70UL << 20, AllocatedLength = 70UL << 20 });
        TreeNode.LargeNodes.Clear();

        // 60 MiB under big plus 70 MiB directly under root gives 130 MiB. Both lengths are set
        // equal, so the test does not show which one is summed.
        Assert.Equal(130UL << 20, root.ComputeTotals());
        Assert.Equal(new[] { big }, TreeNode.LargeNodes);
        Assert.Equal(130UL << 20, root.TotalAllocatedLength);
        // Memoized: a later change is not seen.
        big.Children[0].Length = 1;
        Assert.Equal(130UL << 20, root.ComputeTotals());
    }

    [Fact]
    public void GetEntriesTakesTheNearestAncestorsProgramsBelowTheRoot()
    {
        List<AppEntry> programs = new List<AppEntry> { new AppEntry { RawName = "raw" } };
        TreeNode root = new TreeNode { RecordNumber = 5, Entries = programs };
        TreeNode folder = new TreeNode { RecordNumber = 6, Parent = root, Entries = programs };
        TreeNode file = new TreeNode { RecordNumber = 7, Parent = folder };

        // file has no list of its own, so the lookup climbs to folder's list.
        Assert.Same(programs, file.GetEntries());
        // The root's list is never returned, whether asked from the root itself or from a direct
        // child that has no list.
        Assert.Null(root.GetEntries());
        Assert.Null(new TreeNode { RecordNumber = 8, Parent = root }.GetEntries());
        // ToString gives RawName until DisplayName is set.
        Assert.Equal("raw", programs[0].ToString());
        programs[0].DisplayName = "shown";
        Assert.Equal("shown", programs[0].ToString());
    }

    [Fact]
    public void NodeTextAndChecksFollowTheirFields()
    {
        TreeNode root = new TreeNode { Name = "root" };
        TreeNode file = new TreeNode { Name = "file", Parent = root, TreeSize = 2048, Length = 1, Offset = 1 };

        // The path joins names from the root down with a separator string. In the text, 2048
        // formats in binary units as 2.0 KiB.
        Assert.Equal("root" + StringResolver.DecodeString(507003707) + "file", file.GetPath());
        Assert.Equal(file.GetPath() + StringResolver.DecodeString(507003090) + SizeFormatter.FormatBinary(2048) + StringResolver.DecodeString(507003099), file.ToString());
        Assert.True(file.IsValid());
        // This bare node lacks the name, parent and tree size that the valid node has.
        Assert.False(new TreeNode { Length = 1, Offset = 1 }.IsValid());
        Assert.False(file.IsHidden());
        file.Attributes = FileAttributes.Hidden;
        Assert.True(file.IsHidden());
        // The version text puts the second argument first: (1, 3) reads 3, then the separator,
        // then 1.
        Assert.Equal("3" + StringResolver.DecodeString(507003125) + "1", new VersionNumber(1, 3).ToString());
    }

    [Fact]
    public void NativeBufferRefusesSizesBeyondInt32()
    {
        // 1L << 31 is 2147483648, one past Int32.MaxValue.
        Assert.Throws<OverflowException>(() => new NativeBuffer(1L << 31));
    }

    [Fact]
    public void AccumulateSumsTheNamedTalliesIntoOneEntry()
    {
        var sums = new Dictionary<string, UsageEntry>();
        var taken = new Dictionary<string, bool>();
        var tally = new Dictionary<string, SizeFormatter>
        {
            { ".a", new SizeFormatter { Count = 1, Size = 10 } },
            { ".b", new SizeFormatter { Count = 2, Size = 5 } },
            { ".c", new SizeFormatter { Count = 4, Size = 7 } }
        };

        // .none has no tally but is still marked taken. .c is not named, so the sum is 1 + 2 = 3
        // files and 10 + 5 = 15 bytes.
        StatsAggregator.Accumulate("key", new[] { ".a", ".b", ".none" }, sums, taken, tally);

        Assert.Equal(3, sums["key"].Count);
        Assert.Equal(15UL, sums["key"].Size);
        Assert.Equal(new[] { ".a", ".b", ".none" }, taken.Keys);
    }
}

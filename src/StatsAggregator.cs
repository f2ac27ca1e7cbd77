using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

public sealed class StatsAggregator
 {
    public StatsAggregator()
    {
    }
    public static void Accumulate(string name, string[] extensions, Dictionary<string, UsageEntry> sums,
        Dictionary<string, bool> taken, Dictionary<string, SizeFormatter> tally)
    {
        // Every extension is marked in taken. The tallies of the extensions are summed into the
        // single UsageEntry for name, which is created on first use.
        foreach(string extension in extensions)
        {
            taken[extension] = true;
            UsageEntry b = null;
            if(!sums.TryGetValue(name, out b))
            {
                sums[name] = b = new UsageEntry();
                b.Name = name;
            }
            SizeFormatter ff;
            if(tally.TryGetValue(extension, out ff))
            {

                b.Count += ff.Count;
                b.Size += ff.Size;
            }
        }
    }
}

using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

public sealed class StatsAggregator
 {
    public StatsAggregator()
    {
    }
    public static void Accumulate(string n, string[] h, Dictionary<string, UsageEntry> dicWtr,
        Dictionary<string, bool> dicBlWtr, Dictionary<string, SizeFormatter> dicWkr)
    {
        // Every name in h is marked in dicBlWtr. Entries from dicWkr whose key is in h are summed
        // into the single UsageEntry for n, which is created on first use.
        foreach(string i in h)
        {
            dicBlWtr[i] = true;
            UsageEntry b = null;
            if(!dicWtr.TryGetValue(n, out b))
            {
                dicWtr[n] = b = new UsageEntry();
                b.Name = n;
                dicWtr[n] = b;
            }
            SizeFormatter ff;
            if(dicWkr.TryGetValue(i, out ff))
            {

                b.Count += ff.Count;
                b.Size += ff.Size;
            }
        }
    }
}

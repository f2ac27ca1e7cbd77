/// <summary>
/// Tallies the files of one extension, and formats sizes for display.
/// </summary>
public sealed class SizeFormatter {
    public int Count;
    public ulong Size;

    /// <summary>
    /// A readable size in decimal units, such as 1.5 GB.
    /// </summary>
    public static string Format(ulong size) {
        return Scale(size, 1000D, new string[] { "B", "KB", "MB", "GB", "TB" });
    }

    /// <summary>
    /// A readable size in binary units, such as 1.5 GiB.
    /// </summary>
    public static string FormatBinary(ulong size) {
        return Scale(size, 1024D, new string[] { "B", "KiB", "MiB", "GiB", "TiB" });
    }

    private static string Scale(ulong size, double unit, string[] names) {
        double value = size;
        int i = 0;
        while (value >= unit && i < names.Length - 1) {
            value /= unit;
            i++;
        }
        return value.ToString(i == 0 ? "0" : "0.0") + " " + names[i];
    }
}

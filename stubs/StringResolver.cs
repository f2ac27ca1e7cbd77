// Stand-in for the program's hidden strings. It decodes nothing: each id reads back as a
// placeholder made from the id alone, 32 digits long, so that DriveEntry.VolumeGuid can parse it.
public static class StringResolver {
    public static string DecodeString(int id) {
        return id.ToString("D32");
    }
}

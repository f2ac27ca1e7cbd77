/*
 * Builds scratch folder trees in the system temp directory, and uses reflection to reach private
 * instance fields and methods. Tests can then read the view's state and call its input handlers
 * directly.
 */
using System;
using System.IO;
using System.Reflection;

/// <summary>
/// Test helpers: folders of sparse files, and the view's hover state and mouse handlers, which
/// only the window system reaches.
/// </summary>
static class Helpers
{
    public static string MakeFolder(params object[] fileAndSize)
    {
        string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        // Arguments come in pairs: a relative path, then a length. An odd count makes the read at
        // i + 1 throw.
        for (int i = 0; i < fileAndSize.Length; i += 2)
        {
            string path = Path.Combine(root, (string)fileAndSize[i]);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream file = File.Create(path))
            {
                // SetLength only extends the empty file, so sizes of tens of MiB cost little time
                // or disk.
                file.SetLength(Convert.ToInt64(fileAndSize[i + 1]));
            }
        }
        return root;
    }

    public static T Get<T>(object target, string field)
    {
        return (T)target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
    }

    public static void Call(object target, string method, params object[] args)
    {
        try
        {
            target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }
        catch (TargetInvocationException e)
        {
            // Throws the handler's own exception so that Assert.Throws sees its type rather than
            // the reflection wrapper. The original stack trace is not kept.
            throw e.InnerException;
        }
    }
}

using System;
using System.Windows.Forms;

internal static class Program {
    /// <summary>
    /// Scans each folder named on the command line, or with none every ready fixed drive.
    /// </summary>
    [STAThread]
    private static void Main(string[] args) {
        // As on Windows, an error in an event handler is shown in the standard dialog; Mono would
        // end the program instead.
        Application.ThreadException += (sender, e) => new ThreadExceptionDialog(e.Exception).ShowDialog();
        Application.Run(new MainForm(args));
    }
}

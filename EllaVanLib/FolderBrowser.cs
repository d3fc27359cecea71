using System;
using System.Windows.Forms;

namespace EllaVanLib
{
    /// <summary>
    /// Options of the folder browser (the shell's BIF_* values).
    /// </summary>
    [Flags]
    public enum BrowseFlags
    {
        StatusText = 0x4,
        EditBox = 0x10,
        NewDialogStyle = 0x40
    }

    /// <summary>
    /// Lets the user pick a folder; DirectoryPath holds the choice.
    /// </summary>
    public class FolderBrowser
    {
        public string Title = string.Empty;
        public BrowseFlags Flags;
        public string DirectoryPath = string.Empty;

        public DialogResult ShowDialog(IWin32Window owner)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.Description = Title;
                dialog.ShowNewFolderButton = (Flags & BrowseFlags.NewDialogStyle) != 0;
                if (!string.IsNullOrEmpty(DirectoryPath))
                    dialog.SelectedPath = DirectoryPath;
                DialogResult result = dialog.ShowDialog(owner);
                if (result == DialogResult.OK)
                    DirectoryPath = dialog.SelectedPath;
                return result;
            }
        }
    }
}

// Stand-in for the Windows API Code Pack's CommonOpenFileDialog, which no package registry here
// serves. It holds only the members that VideoConverter calls and hands the work on to WPF's own
// file and folder dialogs.
namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None,
        Ok,
        Cancel
    }

    public class CommonOpenFileDialog
    {
        public bool IsFolderPicker { get; set; }

        public string FileName { get; set; } = string.Empty;

        public CommonFileDialogResult ShowDialog()
        {
            if (IsFolderPicker)
            {
                var dialog = new Microsoft.Win32.OpenFolderDialog();
                if (dialog.ShowDialog() == true)
                {
                    FileName = dialog.FolderName;
                    return CommonFileDialogResult.Ok;
                }
            }
            else
            {
                var dialog = new Microsoft.Win32.OpenFileDialog();
                if (dialog.ShowDialog() == true)
                {
                    FileName = dialog.FileName;
                    return CommonFileDialogResult.Ok;
                }
            }

            return CommonFileDialogResult.Cancel;
        }
    }
}

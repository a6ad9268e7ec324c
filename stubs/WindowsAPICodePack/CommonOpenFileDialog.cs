// Stand-in for Microsoft.WindowsAPICodePack.Dialogs, which no registry here serves: the folder
// picker hands on to WPF's Microsoft.Win32.OpenFolderDialog.
using System.Windows;
using Microsoft.Win32;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult { None, Ok, Cancel }

    public class CommonOpenFileDialog
    {
        public bool IsFolderPicker { get; set; }
        public string InitialDirectory { get; set; }
        public string Title { get; set; }
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog(Window owner)
        {
            var dialog = new OpenFolderDialog { InitialDirectory = InitialDirectory, Title = Title };
            if (dialog.ShowDialog(owner) != true)
            {
                return CommonFileDialogResult.Cancel;
            }
            FileName = dialog.FolderName;
            return CommonFileDialogResult.Ok;
        }
    }
}

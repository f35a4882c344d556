using System;
using System.Text;
using System.Windows.Forms;

using Sollemex.UtilsBase;

namespace Sollemex.UILib
{
    /// <summary>
    /// Settings for an open-file dialog; BuildFilter fills Filter with the audio types.
    /// </summary>
    public class FileDialogParms
    {
        public string FileName = "";
        public string InitialDirectory = "";
        public string Title = "";
        public string Filter = "";
        public bool AddAllFilesFilterFirst;

        /// <summary>
        /// One entry for all audio types and one for all files, first when AddAllFilesFilterFirst
        /// is set, else last.
        /// </summary>
        public void BuildFilter()
        {
            StringBuilder patterns = new StringBuilder();
            foreach (string ext in SSUtils.mediaTypeAudio)
            {
                if (patterns.Length > 0)
                    patterns.Append(";");
                patterns.Append("*." + ext.ToLower());
            }

            string audio = "Audio Files (" + patterns + ")|" + patterns;
            string allFiles = "All Files (*.*)|*.*";

            Filter = AddAllFilesFilterFirst ? allFiles + "|" + audio : audio + "|" + allFiles;
        }
    }

    public static class UIUtils
    {
        /// <summary>
        /// Shows an open-file dialog set from the parameters and writes the chosen file back to
        /// them.
        /// </summary>
        public static DialogResult EZOpenFileDialog(FileDialogParms parms)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.FileName = parms.FileName;
                dialog.InitialDirectory = parms.InitialDirectory;
                dialog.Title = parms.Title;
                dialog.Filter = parms.Filter;

                DialogResult result = dialog.ShowDialog();
                if (result == DialogResult.OK)
                    parms.FileName = dialog.FileName;
                return result;
            }
        }
    }
}

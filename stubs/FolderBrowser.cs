// Stand-in for the outside FolderBrowser sample class that FormConfig uses, which can't be had here.
// It hands the folder choice on to WinForms' FolderBrowserDialog.
using System.Windows.Forms;

namespace Microsoft.Samples.WinForms.Extras
{
	public class FolderBrowser
	{
		public string DirectoryPath = "";

		public DialogResult ShowDialog()
		{
			using (FolderBrowserDialog dlg = new FolderBrowserDialog())
			{
				DialogResult result = dlg.ShowDialog();
				if (result == DialogResult.OK)
					DirectoryPath = dlg.SelectedPath;
				return result;
			}
		}
	}
}

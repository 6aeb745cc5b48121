/*
 * Constants shared across the application. WM_TASK_END and the other custom messages are numbered
 * up from WM_USER, where private window messages begin; download tasks post WM_TASK_END to the
 * main window. PREVIEW_FILE is the page FormPreview writes next to the executable.
 */
using System.Windows.Forms;

namespace YourFileLinker
{
	public class CmnDefs
	{
		public const int APP_VERSION = 159;
		public const string APP_VERSION_TEXT = "0.15i";
		public const int MAX_DOWNLOAD_COUNT = 10;

		public const string DOWNLOADLIST_FILE = "DownloadList.xml";
		public const string CONFIG_FILE = "Config.xml";
		public const string HISTORY_FILE = "History.xml";
		public const string HISTORY_BACKUP_FILE = "HistoryOld.txt";
		public const string PREVIEW_FILE = "Preview.html";
		/// <summary>
		/// The last key segment is the menu text; (&amp;L) makes L its access key.
		/// </summary>
		public const string IE_EXT_NAME = "Software\\Microsoft\\Internet Explorer\\MenuExt\\YourFileLinkerでダウンロードする(&L)";

		public const int WM_CLOSE = 0x0010;
		public const int WM_USER = 0x0400;
		public const int WM_LOG = WM_USER + 1;
		public const int WM_NEW_VERSION = WM_USER + 2;
		public const int WM_USER_CLOSE = WM_USER + 3;
		public const int WM_TASK_END = WM_USER + 4;
		
		// ログの種類
		public const int SLOG_NORMAL = 0;
		public const int SLOG_HOLDER = 1;

		/// <summary>
		/// IE右クリックメニューの設定スクリプト(ブロック1)
		/// </summary>
		public const string HAM_EXT_HEADER =
			"<SCRIPT LANGUAGE=\"JavaScript\" defer>\r\n"+
			"var wnd = external.menuArguments;\r\n"+
			"var doc = wnd.document;\r\n"+
			"var evt = wnd.event;\r\n"+
			"var elm = doc.elementFromPoint(evt.clientX, evt.clientY);\r\n"+
			"var act = doc.activeElement;\r\n"+
			"var txt = doc.selection.createRange().text\r\n"+
			"var loc = wnd.location;\r\n"+
			"var url = loc.href;\r\n"+
			"while (elm.parentElement) {\r\n"+
			"  if (act.tagName==\"A\") {\r\n"+
			"    if(act.href.match(/^http/)) {\r\n"+
			"      url = act.href;\r\n"+
			"    }\r\n"+
			"    break;\r\n"+
			"  }\r\n"+
			"  else if (doc.selection) {\r\n"+
			"    if (txt.match(/[\\w-]\\.[a-z]{2}/)) {\r\n"+
			"      url = txt.replace(/\\s/g,\"\");\r\n"+
			"      url = url.replace(/^(h|)ttp:\\/\\//,\"\");\r\n"+
			"      url = \"http://\"+url;\r\n"+
			"    }\r\n"+
			"    break;\r\n"+
			"  }\r\n"+
			"  elm = elm.parentElement;\r\n"+
			"}\r\n"+
			"url = url.replace(/^http:\\/\\/ime\\.nu\\//,\"http://\");\r\n"+
			"</SCRIPT>\r\n"+
			"<SCRIPT language=\"VBScript\" defer>\r\n"+
			"Dim WshShell\r\n"+
			"Set WshShell = CreateObject(\"WScript.Shell\")\r\n"+
			"WshShell.Run Chr(34) & \"";
		public const string HAM_EXT_FOOTER = "\" & Chr(34) & \" \" & Chr(34) & url & Chr(34), 1\r\n"+
			"</SCRIPT>\r\n";
	}
}

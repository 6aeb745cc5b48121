using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using YourFileLinker.Types;
using static YourFileLinker.Tests.TestSupport;

namespace YourFileLinker.Tests
{
	/// <summary>The main window's jobs, through FormMain's own handlers and the dialogs they open.</summary>
	public class FormMainTests
	{
		internal static FormMain NewForm()
		{
			FormMain form = new FormMain();
			// Reading Handle creates the window; the log listener is given it, and tests then read
			// log text back from lsbLog.
			Utility.SetLogListner(form.Handle);
			return form;
		}

		internal static DownloadDataList Tasks(FormMain form)
		{
			return Get<DownloadDataList>(form, "downList");
		}

		internal static List<string> LogLines(FormMain form)
		{
			List<string> lines = new List<string>();
			foreach (object item in Get<ListBox>(form, "lsbLog").Items) lines.Add((string)item);
			return lines;
		}

		internal static DownloadData Task(FormMain form, string url, int status, string fileName = "a.flv")
		{
			DownloadData data = new DownloadData();
			data.URL = url;
			data.STATUS = status;
			data.FILENAME = fileName;
			data.FLV_URL = "";
			Tasks(form).Add(data);
			// Refreshes the ListView so its rows line up with downList, which Select indexes into.
			Call(form, "UpdateViewOfDownloadList");
			return data;
		}

		internal static void AddHistory(FormMain form, string url, DateTime time)
		{
			DownHistoryData data = new DownHistoryData();
			data.URL = url;
			data.FILENAME = "old.flv";
			data.DOWN_TIME = time;
			Get<DownHistoryDataList>(form, "historyList").Add(data);
		}

		static void Select(FormMain form, params int[] rows)
		{
			ListView list = Get<ListView>(form, "lstDownloadList");
			list.Handle.ToString();	// 選択は表示中のリストでだけ効く
			foreach (int row in rows) list.Items[row].Selected = true;
		}

		static string[] Urls(FormMain form)
		{
			List<string> urls = new List<string>();
			foreach (DownloadData data in Tasks(form)) urls.Add(data.URL + " " + DownloadData.getSTATUS_DispName(data.STATUS) + " " + data.FILENAME);
			return urls.ToArray();
		}

		static void Ok(Form f)
		{
			Press(f, DialogResult.OK);
		}

		[Fact]
		public void VersionCheckLogsThroughTheWindowAndAsksAboutANewerVersion()
		{
			using (SiteStub site = new SiteStub()) {
				FormMain form = NewForm();
				object hWnd = form.Handle;
				// Run on its own thread with the handle boxed as an object; the UI is pumped so
				// the logged lines arrive. No page is served yet, so the check fails.
				new Thread(() => Call(form, "threadVersionCheck", hWnd)).Start();
				Assert.True(Pump(() => LogLines(form).Contains(">> 取得失敗")));

				// 版数の無いページ: 失敗とだけ記録する
				Get<ListBox>(form, "lsbLog").Items.Clear();
				site.Page("http://updates.example/soft/yourfileversion.htm", "<p>This page has moved.<br>");
				new Thread(() => Call(form, "threadVersionCheck", hWnd)).Start();
				Assert.True(Pump(() => LogLines(form).Contains(">> 取得失敗")));

				site.Page("http://updates.example/soft/yourfileversion.htm", "<p>Late Version:160<br>");
				List<string> asked = WithDialogs(() => {
					new Thread(() => Call(form, "threadVersionCheck", hWnd)).Start();
					Assert.True(Pump(() => LogLines(form).Contains(">> check end.")));
					// A fixed half second gives the newer-version question time to open and be
					// answered before the dialogs are counted.
					Pump(() => false, 500);
				}, f => Press(f, DialogResult.Cancel));
				Assert.Contains("Late version:160", LogLines(form));
				Assert.Equal(new[] { "バージョンチェック" }, asked);
			}
		}

		[Fact]
		public void AddedUrlsAreExpandedNamedAndKnownOnesGreyed()
		{
			FormMain form = NewForm();
			AddHistory(form, "http://www.example.com/known.wmv", DateTime.Now);
			WithDialogs(() => Call(form, "OnBtnAddURL"), f => {
				Get<TextBox>(f, "txbInput").Text = "ttp://www.yourfilehost.com/media.php?cat=video&file=a<08-10>.wmv\n" +
					"http://www.youtube.com/watch?v=<1-2>\n\n  not a url\nhttp://www.example.com/known.wmv";
				Get<Button>(f, "btnOK").PerformClick();
			});
			WithDialogs(() => Call(form, "OnBtnAddURL"), f => {
				Get<TextBox>(f, "txbInput").Text = "http://www.yourfilehost.com/media.php?cat=video&file=c.wmv\nhttp://www.youtube.com/watch?v=3";
				// A base name numbers the tasks clip_001, clip_002 in input order, whatever the
				// site.
				Get<CheckBox>(f, "chbBaseName").Checked = true;
				Get<TextBox>(f, "txbBaseName").Text = "clip";
				Get<Button>(f, "btnOK").PerformClick();
			});
			Assert.Equal(new[] {
				"http://www.yourfilehost.com/media.php?cat=video&file=a08.wmv 待機中 a08.flv",
				"http://www.yourfilehost.com/media.php?cat=video&file=a09.wmv 待機中 a09.flv",
				"http://www.yourfilehost.com/media.php?cat=video&file=a10.wmv 待機中 a10.flv",
				"http://www.youtube.com/watch?v=1 待機中 ",
				"http://www.youtube.com/watch?v=2 待機中 ",
				"http://www.example.com/known.wmv 取り消し .flv",
				"http://www.yourfilehost.com/media.php?cat=video&file=c.wmv 待機中 clip_001.flv",
				"http://www.youtube.com/watch?v=3 待機中 clip_002.flv" }, Urls(form));
			Assert.Contains("[not a url] はキャンセルしました", LogLines(form));
		}

		[Fact]
		public void BaseNameMustBeAUsableFileName()
		{
			FormAddURL dialog = new FormAddURL();
			Get<CheckBox>(dialog, "chbBaseName").Checked = true;
			List<string> told = WithDialogs(() => {
				// An empty base name is refused with a 報告 box; " a:b?c " is trimmed and its bad
				// characters replaced by '_', and that corrected text is refused once more before
				// a third click accepts it.
				Call(dialog, "btnOK_Click", Get<Button>(dialog, "btnOK"), EventArgs.Empty);
				Assert.Equal(DialogResult.None, dialog.DialogResult);
				Get<TextBox>(dialog, "txbBaseName").Text = " a:b?c ";
				Call(dialog, "btnOK_Click", Get<Button>(dialog, "btnOK"), EventArgs.Empty);
				Assert.Equal(DialogResult.None, dialog.DialogResult);
			}, Ok);
			Assert.Equal(new[] { "報告", "報告" }, told);
			Assert.Equal("a_b_c", Get<TextBox>(dialog, "txbBaseName").Text);
			Call(dialog, "btnOK_Click", Get<Button>(dialog, "btnOK"), EventArgs.Empty);
			Assert.Equal(DialogResult.OK, dialog.DialogResult);
			Assert.Equal("a_b_c", dialog.BASE_NAME);
		}

		[Fact]
		public void SpoolFilesBecomeTasksInNameOrderAndAreDeleted()
		{
			string spool = TempDir() + "/";
			FormMain form = NewForm();
			AddHistory(form, "http://www.youtube.com/watch?v=old", DateTime.Now);
			string[] urls = { "http://www.youtube.com/watch?v=new", "http://www.youtube.com/watch?v=old", "mailto:x" };
			for (int i = 0; i < urls.Length; i++) {
				YFLSpooler.SpoolData data = new YFLSpooler.SpoolData();
				data.URL = urls[i];
				// Names end 2, 1, 0, so by name the mailto file comes before old and old before
				// new; the empty 09 file sorts first.
				data.SaveFile(spool + "1213_10_00_000_000" + (2 - i) + ".txt");
			}
			File.WriteAllText(spool + "1213_09_00_000_0000.txt", "");	// 書けずに空のまま残ったファイル
			Set(form, "SPOOL_HOLDER", spool);
			try {
				Call(form, "CheckSpoolHolder");
			}
			finally {
				Set(form, "SPOOL_HOLDER", "");
			}
			Assert.Equal(new[] { "http://www.youtube.com/watch?v=old 取り消し ", "http://www.youtube.com/watch?v=new 待機中 " }, Urls(form));
			Assert.Contains("mailto:x : をタスク追加に失敗しました", LogLines(form));
			Assert.Contains(spool + "1213_09_00_000_0000.txtの読み込みに失敗しました", LogLines(form));
			// Every spool file is deleted, those that failed to load or to become a task included.
			Assert.Empty(Directory.GetFiles(spool));
		}

		[Fact]
		public void DeleteKeepsRunningTasksAndReduceDropsFinishedAndGreyedOnes()
		{
			FormMain form = NewForm();
			Task(form, "http://a/1", DownloadData.STATUS_WAIT);
			Task(form, "http://a/2", DownloadData.STATUS_WORK);
			Task(form, "http://a/3", DownloadData.STATUS_SUCCESS);
			Task(form, "http://a/4", DownloadData.STATUS_ALREADY_DUMMY);
			Task(form, "http://a/5", DownloadData.STATUS_ERROR);
			Task(form, "http://a/6", DownloadData.STATUS_NEXT_WAIT);
			// Row 1 is running: Delete, once confirmed, removes only the waiting row 0.
			Select(form, 0, 1);
			Assert.Equal(new[] { "確認" }, WithDialogs(() => Call(form, "FormMain_KeyDown", form, new KeyEventArgs(Keys.Delete)), Ok));
			Assert.Equal(new[] { "http://a/2", "http://a/3", "http://a/4", "http://a/5", "http://a/6" }, Array.ConvertAll(Tasks(form).ToArray(), d => d.URL));

			// Reduce drops SUCCESS and ALREADY_DUMMY tasks and keeps WORK, ERROR and NEXT_WAIT
			// ones.
			WithDialogs(() => Call(form, "OnReduce"), Ok);
			Assert.Equal(new[] { "http://a/2", "http://a/5", "http://a/6" }, Array.ConvertAll(Tasks(form).ToArray(), d => d.URL));
		}

		[Fact]
		public void FetchAgainResetsEndedTasksAndMovesAreRefusedWhileRunning()
		{
			FormMain form = NewForm();
			DownloadData done = Task(form, "http://a/1", DownloadData.STATUS_SUCCESS);
			done.SIZE = done.FLV_SIZE = 100;
			done.FLV_URL = "http://cdn/1";
			DownloadData working = Task(form, "http://a/2", DownloadData.STATUS_WORK);
			working.SIZE = 50;
			Select(form, 0, 1);
			// Only the ended task is reset, to WAIT with zero sizes and an empty FLV_URL; the
			// running one is untouched.
			WithDialogs(() => Call(form, "OnBtnReload"), Ok);
			Assert.Equal(new[] { DownloadData.STATUS_WAIT, 0, 0 }, new[] { done.STATUS, done.SIZE, done.FLV_SIZE });
			Assert.Equal("", done.FLV_URL);
			Assert.Equal(new[] { DownloadData.STATUS_WORK, 50 }, new[] { working.STATUS, working.SIZE });

			Task(form, "http://a/3", DownloadData.STATUS_WAIT);
			Select(form, 2);
			// Select only adds to the selection, so the rows it selected earlier are cleared by
			// hand.
			Get<ListView>(form, "lstDownloadList").Items[0].Selected = false;
			Get<ListView>(form, "lstDownloadList").Items[1].Selected = false;
			Call(form, "OnBtnTaskUp");
			Assert.Equal("http://a/3", Tasks(form)[1].URL);
			// An unstarted thread in a slot is enough for the form to count as running and refuse
			// moves with おしらせ.
			Get<Thread[]>(form, "downloadTaskThreads")[0] = new Thread(() => { });
			Assert.Equal(new[] { "おしらせ" }, WithDialogs(() => Call(form, "OnBtnTaskDown"), Ok));
			Assert.Equal("http://a/3", Tasks(form)[1].URL);
		}

		[Fact]
		public void TaskEditChangesOneTaskOrNumbersSeveralUnderACommonName()
		{
			FormMain form = NewForm();
			Task(form, "http://a/1", DownloadData.STATUS_WAIT, "abc_001.flv");
			Task(form, "http://a/2", DownloadData.STATUS_WAIT, "abc_002.flv");
			Select(form, 0);
			WithDialogs(() => Call(form, "OnTaskEdit"), f => {
				Get<TextBox>(f, "txbFileName").Text = "one.flv";
				Get<Button>(f, "btnOK").PerformClick();
			});
			Assert.Equal("one.flv", Tasks(form)[0].FILENAME);

			Task(form, "http://a/3", DownloadData.STATUS_WAIT, "one_x.flv");
			// Row 0 stays selected, so two rows are edited: the name suggested is the first one's
			// without .flv, and they are numbered in list order, skipping row 1.
			Select(form, 2);
			string suggested = null;
			WithDialogs(() => Call(form, "OnTaskEdit"), f => {
				suggested = Get<TextBox>(f, "txbCmnName").Text;
				Get<TextBox>(f, "txbCmnName").Text = "clip";
				Get<Button>(f, "btnOK").PerformClick();
			});
			Assert.Equal("one", suggested);
			Assert.Equal(new[] { "clip_001.flv", "abc_002.flv", "clip_002.flv" }, Array.ConvertAll(Tasks(form).ToArray(), d => d.FILENAME));
		}

		[Fact]
		public void TaskEditRefusesABadUrlOrFileName()
		{
			FormTaskEdit dialog = new FormTaskEdit();
			List<string> told = WithDialogs(() => {
				// Refused: empty URL, a non-http scheme, a YourFileHost URL with no name, and a
				// name with '?'. A YouTube URL with no name is accepted afterwards.
				foreach (string[] entry in new[] { new[] { "", "a.flv" }, new[] { "ftp://a/b", "a.flv" }, new[] { "http://www.yourfilehost.com/x", "" }, new[] { "http://a/b", "a?.flv" } }) {
					Get<TextBox>(dialog, "txbURL").Text = entry[0];
					Get<TextBox>(dialog, "txbFileName").Text = entry[1];
					Call(dialog, "btnOK_Click", dialog, EventArgs.Empty);
					Assert.Equal(DialogResult.None, dialog.DialogResult);
				}
			}, Ok);
			Assert.Equal(4, told.Count);
			Get<TextBox>(dialog, "txbURL").Text = "http://www.youtube.com/watch?v=1";
			Get<TextBox>(dialog, "txbFileName").Text = "";
			Call(dialog, "btnOK_Click", dialog, EventArgs.Empty);
			Assert.Equal(DialogResult.OK, dialog.DialogResult);
		}

		[Fact]
		public void PatrolNamesTheBlogsLinksAfterTheirTitlesAndGreysKnownOnes()
		{
			using (SiteStub site = new SiteStub()) {
				string link = "http://www.yourfilehost.com/media.php?cat=video&file=";
				// Links before the first "YourFileHostより" are ignored; the next line, trimmed and
				// with ':' made '_', names the links after it, numbered per title. The known .mpg
				// link is greyed but counted among the 3.
				site.Page("http://blog.example/",
					"<html><body>\r\n<a href=\"" + link + "early.wmv\">x</a>\r\n" +
					"YourFileHostより<br>\r\n タイトルＡ <br>\r\n" +
					"<a href=\"" + link + "a1.wmv\">" + link + "a1.wmv</a><br>\r\n" +
					"<a href=\"" + link + "a2.mpg\">x</a><br>\r\n" +
					"YourFileHostより<br>\r\nタイトル:B<br>\r\n" +
					"<a href=\"" + link + "b1.wmv\">x</a>\r\n</body></html>\r\n", "euc-jp");
				FormMain form = NewForm();
				AddHistory(form, link + "a2.mpg", DateTime.Now);
				Assert.Equal(new[] { "確認" }, WithDialogs(() => Call(form, "OnAutoPatrol"), Ok));
				Assert.Equal(new[] {
					link + "a1.wmv 待機中 タイトルＡ_001.flv",
					link + "a2.mpg 取り消し タイトルＡ_002.flv",
					link + "b1.wmv 待機中 タイトル_B_001.flv" }, Urls(form));
				Assert.Contains("自動巡回の結果:3個のURLを追加しました", LogLines(form));
			}
		}

		[Fact]
		public void HistoryEditorDeletesEntriesKeepsABackupAndHandsTheListBack()
		{
			string dir = TempDir();
			string cwd = Environment.CurrentDirectory;
			// The editor writes HistoryOld.txt in the current folder, so that is moved to the temp
			// folder and restored after.
			Environment.CurrentDirectory = dir;
			try {
				FormMain form = NewForm();
				AddHistory(form, "http://a/1", DateTime.Now);
				AddHistory(form, "http://a/2", DateTime.Now);
				List<string> dialogs = WithDialogs(() => Call(form, "menuHistoryEdit_Click", form, EventArgs.Empty), f => {
					if (!(f is FormHistoryEditor)) {
						Ok(f);
						return;
					}
					Get<ListView>(f, "lsvHistory").Items[0].Selected = true;
					Get<Button>(f, "btnDel").PerformClick();
					Get<Button>(f, "btnOK").PerformClick();
				});
				Assert.Equal(new[] { "ダウンロード履歴編集", "確認" }, dialogs);
				DownHistoryDataList history = Get<DownHistoryDataList>(form, "historyList");
				Assert.Equal(new[] { "http://a/2" }, Array.ConvertAll(history.ToArray(), h => h.URL));
				Assert.Equal(new[] { "http://a/1,old.flv" }, File.ReadAllLines(Path.Combine(dir, "HistoryOld.txt")));
			}
			finally {
				Environment.CurrentDirectory = cwd;
			}
		}

		[Fact]
		public void DroppedListFilesAreImportedWithoutKnownUrls()
		{
			string adl = Path.Combine(TempDir(), "list.ADL");
			File.WriteAllText(adl, "#HEADER\r\nVERSION=1\r\n#DATA\r\nhttp://a/1,one.flv\r\nhttp://a/2,two.flv\r\nhttp://a/3,three.flv\r\n");
			FormMain form = NewForm();
			Task(form, "http://a/1", DownloadData.STATUS_ERROR);
			AddHistory(form, "http://a/2", DateTime.Now);
			DataObject drop = new DataObject(DataFormats.FileDrop, new[] { adl, adl + ".txt" });
			// Only the .adl file is read; the task-list URL and the history URL are skipped.
			Assert.Equal(new[] { "確認" }, WithDialogs(() => Call(form, "FormMain_DragDrop", form, new DragEventArgs(drop, 0, 0, 0, DragDropEffects.All, DragDropEffects.All)), Ok));
			Assert.Equal(new[] { "http://a/1 エラー a.flv", "http://a/3 待機中 three.flv" }, Urls(form));
			Assert.Equal(2, Get<ListView>(form, "lstDownloadList").Items.Count);
			// Only WAIT tasks count as remaining, not the ERROR one.
			Assert.Equal("残りタスク:1", Get<StatusBarPanel>(form, "sPanel1").Text);
		}

		[Fact]
		public void SettingsAreTakenOnlyOnOk()
		{
			FormMain form = NewForm();
			ConfigData config = Get<ConfigData>(form, "config");
			WithDialogs(() => Call(form, "menuConfig_Click", form, EventArgs.Empty), f => {
				// Index 4 means 5 tasks; Cancel leaves the default of 2, and "button2" is the
				// dialog's OK.
				Get<ComboBox>(f, "cmbDownCount").SelectedIndex = 4;
				Get<CheckBox>(f, "ckbHistoryBackup").Checked = false;
				Press(f, DialogResult.Cancel);
			});
			Assert.Equal(2, config.DOWNLOAD_TASK_COUNT);
			WithDialogs(() => Call(form, "menuConfig_Click", form, EventArgs.Empty), f => {
				Get<ComboBox>(f, "cmbDownCount").SelectedIndex = 4;
				Get<CheckBox>(f, "ckbHistoryBackup").Checked = false;
				Get<Button>(f, "button2").PerformClick();
			});
			Assert.Equal(5, config.DOWNLOAD_TASK_COUNT);
			Assert.False(config.HISTORY_BACKUP);
		}

		[Fact]
		public void AboutBoxShowsTheVersion()
		{
			FormMain form = NewForm();
			string text = null;
			Assert.Equal(new[] { "バージョン情報" }, WithDialogs(() => Call(form, "menuAbout_Click", form, EventArgs.Empty), f => {
				text = Get<Label>(f, "label2").Text;
				Get<Button>(f, "btnOK").PerformClick();
			}));
			Assert.Equal("Version 0.15i", text);
		}

		[Fact]
		public void LogIsClearedFromTheMenuAndTheToolbar()
		{
			FormMain form = NewForm();
			Call(form, "Log", "line");
			Call(form, "menuLogClear_Click", form, EventArgs.Empty);
			Assert.Empty(LogLines(form));
			Call(form, "Log", "line");
			Call(form, "toolBarMain_ButtonClick", form, new ToolBarButtonClickEventArgs(Get<ToolBarButton>(form, "btnLogClear")));
			Assert.Empty(LogLines(form));
		}
	}
}

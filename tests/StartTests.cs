/*
 * Starts YourFileLinker.exe under mono in a temp folder and drives it through xdotool, with key
 * presses in Keys and clicks at fixed menu coordinates in Menu. Both first find the main window
 * through MainWindow, which polls until a visible window named exactly YourFileLinker exists. One
 * test checks that a spool entry is taken and downloaded, and that exit removes the partial file
 * and saves the list, history and config. The other checks the Mono registry entry and HumExt.htm
 * written for the IE extension, their rewrite after a folder move, and their deletion.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;
using YourFileLinker.Types;
using static YourFileLinker.Tests.TestSupport;

namespace YourFileLinker.Tests
{
	/// <summary>YourFileLinker.exe started from its own folder and driven by keys under the X display.</summary>
	public class StartTests
	{
		static string MainWindow()
		{
			string window = "";
			// xdotool may list several windows; the first line is taken, and an empty result means
			// none is shown yet.
			Assert.True(Pump(() => (window = XDoTool("search --onlyvisible --name ^YourFileLinker$").Split('\n')[0]) != "", 30000));
			return window;
		}

		static void Keys(string keys)
		{
			string window = MainWindow();
			// --sync waits until focus arrives, so the keys reach the main window.
			XDoTool("windowfocus --sync " + window);
			foreach (string key in keys.Split(' ')) {
				XDoTool("key " + key);
				// The pause gives each menu time to open before the next key.
				Thread.Sleep(500);
			}
		}

		[Fact]
		public void StartTakesTheSpoolAndExitStopsTheDownloadAndSavesTheFiles()
		{
			using (SiteStub site = new SiteStub()) {
				string page = "http://www.yourfilehost.com/media.php?cat=video&file=big.wmv";
				// The stub serves the flv address with &ec_seek=0 appended as a 100 000 000-byte
				// body, so the transfer is still under way when exit is pressed.
				site.Page(page, "url: \"http://cdn.yourfilehost.com/big.flv\"");
				site.Page("http://cdn.yourfilehost.com/big.flv&ec_seek=0", new byte[100000000]);
				string dir = TempDir();
				string down = Path.Combine(dir, "down");
				Directory.CreateDirectory(down);
				ConfigData config = new ConfigData();
				config.DOWN_HOLDER = down;
				config.SaveFile(Path.Combine(dir, "Config.xml"));
				Directory.CreateDirectory(Path.Combine(dir, "Spool"));
				YFLSpooler.SpoolData spool = new YFLSpooler.SpoolData();
				spool.URL = page;
				spool.SaveFile(Path.Combine(dir, "Spool", "1213_10_00_000_0000.txt"));

				System.Diagnostics.Process program = Start(dir, "YourFileLinker.exe", site.Proxy);
				try {
					// An emptied Spool folder shows the program took the entry at start.
					Assert.True(Pump(() => Directory.GetFiles(Path.Combine(dir, "Spool")).Length == 0, 30000));
					Keys("alt+f t");
					Assert.True(Pump(() => File.Exists(Path.Combine(down, "big.flv")), 30000));
					Keys("alt+f x");
					Assert.True(program.WaitForExit(30000));
				}
				finally {
					// Kills mono when an assert failed before exit, so no process outlives the
					// test.
					if (!program.HasExited) program.Kill();
				}

				// After exit, the partly written big.flv must be gone.
				Assert.Empty(Directory.GetFiles(down));
				DownloadDataList list = new DownloadDataList();
				Assert.True(list.LoadFile(Path.Combine(dir, "DownloadList.xml")));
				Assert.Equal(page, list[0].URL);
				// The stopped entry is saved as waiting for the next run.
				Assert.Equal(DownloadData.STATUS_NEXT_WAIT, list[0].STATUS);
				Assert.True(new DownHistoryDataList().LoadFile(Path.Combine(dir, "History.xml")));
				Assert.True(config.LoadFile(Path.Combine(dir, "Config.xml")));
				Assert.Equal(down, config.DOWN_HOLDER);
			}
		}

		/// <summary>メニューの項目をマウスで押す (ＩＥ拡張の項目にはキーがない)</summary>
		static void Menu(int menuX, int itemY)
		{
			string window = MainWindow();
			// y = 10 hits the menu bar; the second click is 30 pixels right of it, at the item's
			// height.
			XDoTool("mousemove --window " + window + " " + menuX + " 10 click 1");
			Thread.Sleep(800);
			XDoTool("mousemove --window " + window + " " + (menuX + 30) + " " + itemY + " click 1");
		}

		[Fact]
		public void IEExtensionIsAddedRewrittenAtStartAfterAMoveAndDeleted()
		{
			string dir = TempDir();
			// With HOME set to dir by Start, Mono keeps its registry under dir/.mono; the key path
			// is in lower case.
			string key = Path.Combine(".mono", "registry", "CurrentUser", "software", "microsoft", "internet explorer", "menuext", "yourfilelinkerでダウンロードする(&l)", "values.xml");
			System.Diagnostics.Process program = Start(dir, "YourFileLinker.exe", null);
			try {
				Menu(203, 55);	// 設定 -> ＩＥ拡張 追加
				Assert.True(ClickOk(program));
				// The stored path uses a backslash, as a Windows path would.
				Assert.Contains(">" + dir + "\\HumExt.htm<", File.ReadAllText(Path.Combine(dir, key)));
				Assert.Contains("type=\"int\">51<", File.ReadAllText(Path.Combine(dir, key)));
				Assert.Contains(dir + "\\YFLSpooler.exe", File.ReadAllText(Path.Combine(dir, "HumExt.htm")));
				Menu(33, 231);	// ファイル -> 終了
				Assert.True(program.WaitForExit(30000));

				string moved = Path.Combine(dir, "moved");
				Directory.CreateDirectory(moved);
				// .mono moves too, so the registry still names the old folder when the program
				// starts from moved.
				Directory.Move(Path.Combine(dir, ".mono"), Path.Combine(moved, ".mono"));
				program = Start(moved, "YourFileLinker.exe", null);
				Assert.True(ClickOk(program));	// 実行パスが変更されています
				Assert.True(ClickOk(program));	// 再設定しました
				Assert.Contains(">" + moved + "\\HumExt.htm<", File.ReadAllText(Path.Combine(moved, key)));
				Assert.Contains(moved + "\\YFLSpooler.exe", File.ReadAllText(Path.Combine(moved, "HumExt.htm")));
				Menu(203, 74);	// 設定 -> ＩＥ拡張 削除
				Assert.True(ClickOk(program));
				// Deleting the extension removes the key's values.xml.
				Assert.False(File.Exists(Path.Combine(moved, key)));
				Menu(33, 231);	// ファイル -> 終了
				Assert.True(program.WaitForExit(30000));
			}
			finally {
				if (!program.HasExited) program.Kill();
			}
		}
	}
}

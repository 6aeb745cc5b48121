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
		static void Keys(string keys)
		{
			string window = "";
			Assert.True(Pump(() => (window = XDoTool("search --onlyvisible --name ^YourFileLinker$").Split('\n')[0]) != "", 30000));
			XDoTool("windowfocus --sync " + window);
			foreach (string key in keys.Split(' ')) {
				XDoTool("key " + key);
				Thread.Sleep(500);
			}
		}

		[Fact]
		public void StartTakesTheSpoolAndExitStopsTheDownloadAndSavesTheFiles()
		{
			using (SiteStub site = new SiteStub()) {
				string page = "http://www.yourfilehost.com/media.php?cat=video&file=big.wmv";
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
					Assert.True(Pump(() => Directory.GetFiles(Path.Combine(dir, "Spool")).Length == 0, 30000));
					Keys("alt+f t");
					Assert.True(Pump(() => File.Exists(Path.Combine(down, "big.flv")), 30000));
					Keys("alt+f x");
					Assert.True(program.WaitForExit(30000));
				}
				finally {
					if (!program.HasExited) program.Kill();
				}

				Assert.Empty(Directory.GetFiles(down));
				DownloadDataList list = new DownloadDataList();
				Assert.True(list.LoadFile(Path.Combine(dir, "DownloadList.xml")));
				Assert.Equal(page, list[0].URL);
				Assert.Equal(DownloadData.STATUS_NEXT_WAIT, list[0].STATUS);
				Assert.True(new DownHistoryDataList().LoadFile(Path.Combine(dir, "History.xml")));
				Assert.True(config.LoadFile(Path.Combine(dir, "Config.xml")));
				Assert.Equal(down, config.DOWN_HOLDER);
			}
		}
	}
}

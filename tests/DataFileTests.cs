using System;
using System.IO;
using System.Text;
using Xunit;
using YourFileLinker.Types;

namespace YourFileLinker.Tests
{
	/// <summary>The files the program writes and reads: .adl lists, the history text, Config.xml.</summary>
	public class DataFileTests
	{
		static DownHistoryData Entry(string url, DateTime time)
		{
			DownHistoryData data = new DownHistoryData();
			data.URL = url;
			data.FILENAME = url.Substring(url.Length - 1) + ".flv";
			data.DOWN_TIME = time;
			return data;
		}

		[Fact]
		public void DownloadListIsExportedAndReadBack()
		{
			DownloadDataList list = new DownloadDataList();
			// A multibyte name and a name with a comma: "two,2.flv" reads back whole, so only the
			// first comma splits URL from name.
			foreach (string name in new[] { "一.flv", "two,2.flv" }) {
				DownloadData data = new DownloadData();
				data.URL = "http://a/" + list.Count;
				data.FILENAME = name;
				list.Add(data);
			}
			string file = Path.Combine(TestSupport.TempDir(), "list.adl");
			DownloadListFile writer = new DownloadListFile();
			writer.AUTHOR = "作者";
			writer.AUTHOR_URL = "http://author/";
			writer.CREATE_DATE = new DateTime(2026, 12, 1, 10, 20, 30);
			Assert.True(writer.SaveAdditionalDownloadList(file, list));
			// A data line with no comma, added after the saved list, must be skipped without
			// failing the load.
			File.AppendAllText(file, "no comma here\r\n", Encoding.GetEncoding(932));

			DownloadListFile reader = new DownloadListFile();
			DownloadDataList read = new DownloadDataList();
			Assert.True(reader.LoadAdditionalDownloadList(file, read));
			Assert.Equal(new[] { "作者", "http://author/" }, new[] { reader.AUTHOR, reader.AUTHOR_URL });
			Assert.Equal(writer.CREATE_DATE, reader.CREATE_DATE);
			Assert.Equal(new[] { "http://a/0 一.flv", "http://a/1 two,2.flv" }, Array.ConvertAll(read.ToArray(), d => d.URL + " " + d.FILENAME));
			// A missing file gives false.
			Assert.False(reader.LoadAdditionalDownloadList(file + ".none", read));
		}

		[Fact]
		public void HistoryIsPrunedByDateWithOrWithoutBackupAndExportedAsText()
		{
			string dir = TestSupport.TempDir();
			string backup = Path.Combine(dir, "HistoryOld.txt");
			DownHistoryDataList history = new DownHistoryDataList();
			history.Add(Entry("http://a/1", DateTime.Now.AddDays(-40)));
			history.Add(Entry("http://a/2", DateTime.Now));
			history.Add(Entry("http://a/3", DateTime.Now.AddDays(-31)));
			// The entries 40 and 31 days old fall before the cutoff and go to the backup in list
			// order.
			history.DeleteBeforeHistory(DateTime.Now.AddDays(-30), true, backup);
			Assert.Equal(new[] { "http://a/1,1.flv", "http://a/3,3.flv" }, File.ReadAllLines(backup));

			history.Add(Entry("http://a/4", DateTime.Now.AddDays(-50)));
			// With backup off, the 50-day entry is dropped and the backup keeps its two lines: it
			// is neither appended to nor rewritten.
			history.DeleteBeforeHistory(DateTime.Now.AddDays(-30), false, backup);
			Assert.Equal(2, File.ReadAllLines(backup).Length);
			Assert.True(history.IsExistURL("http://a/2"));
			Assert.False(history.IsExistURL("http://a/4"));

			string text = Path.Combine(dir, "history.txt");
			Assert.True(history.WriteTextFile(text));
			Assert.Equal(new[] { "http://a/2,2.flv" }, File.ReadAllLines(text));
		}

		[Fact]
		public void ConfigIsSavedAndLoadedWithTheTaskCountKeptWithinOneToTen()
		{
			string file = Path.Combine(TestSupport.TempDir(), "Config.xml");
			ConfigData config = new ConfigData();
			config.DOWN_HOLDER = "/tmp/動画";
			config.HISTORY_PERIOD = 7;
			config.HISTORY_BACKUP = false;
			config.DOWNLOAD_TASK_COUNT = 15;
			Assert.True(config.SaveFile(file));
			ConfigData read = new ConfigData();
			Assert.True(read.LoadFile(file));
			Assert.Equal(new object[] { "/tmp/動画", 7, false, 10 }, new object[] { read.DOWN_HOLDER, read.HISTORY_PERIOD, read.HISTORY_BACKUP, read.DOWNLOAD_TASK_COUNT });

			// The saved file already holds 10, not 15, so the count is clamped before writing;
			// writing 0 by hand then shows LoadFile raising it to 1.
			File.WriteAllText(file, File.ReadAllText(file).Replace("<DOWNLOAD_TASK_COUNT>10<", "<DOWNLOAD_TASK_COUNT>0<"));
			Assert.True(read.LoadFile(file));
			Assert.Equal(1, read.DOWNLOAD_TASK_COUNT);
			Assert.False(read.LoadFile(file + ".none"));
		}
	}
}

/*
 * Runs YFLSpooler.exe in a fresh temp folder and checks the text files it leaves in a Spool
 * subfolder there. SpooledUrls reads them back through YFLSpooler.SpoolData in sorted file-name
 * order. The page test routes HTTP through a SiteStub proxy and counts the OK dialogs it closes.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace YourFileLinker.Tests
{
	/// <summary>YFLSpooler.exe run as a browser runs it, from a folder that holds it alone.</summary>
	public class SpoolerTests
	{
		/// <summary>
		/// Because the files are sorted by name, tests that spool several URLs depend on the names
		/// sorting in the order they were written.
		/// </summary>
		static string[] SpooledUrls(string dir)
		{
			string[] files = Directory.GetFiles(Path.Combine(dir, "Spool"), "*.txt");
			Array.Sort(files);
			return Array.ConvertAll(files, f => {
				YFLSpooler.SpoolData data = new YFLSpooler.SpoolData();
				// Every spool file must load; a false fails the test at that file.
				Assert.True(data.LoadFile(f));
				return data.URL;
			});
		}

		[Fact]
		public void VideoLinksAreSpooledInCodePage932()
		{
			string dir = TestSupport.TempDir();
			string wmv = "http://www.example.com/動画.wmv";
			// A null proxy leaves http_proxy unset, and WaitForExit returns false after 30 s,
			// which fails the test.
			Assert.True(TestSupport.Start(dir, "YFLSpooler.exe", null, wmv).WaitForExit(30000));
			string file = Directory.GetFiles(Path.Combine(dir, "Spool"))[0];
			// The bytes must match exactly: the URL in code page 932 followed by
			// Environment.NewLine, so another encoding or line ending fails.
			Assert.Equal(Encoding.GetEncoding(932).GetBytes(wmv + Environment.NewLine), File.ReadAllBytes(file));

			System.Threading.Thread.Sleep(200);	// ファイル名は 0.1 秒単位の時刻
			Assert.True(TestSupport.Start(dir, "YFLSpooler.exe", null, "http://www.YouTube.com/watch?v=abc").WaitForExit(30000));
			Assert.Equal(new[] { wmv, "http://www.YouTube.com/watch?v=abc" }, SpooledUrls(dir));
		}

		[Fact]
		public void NoArgumentSpoolsNothing()
		{
			string dir = TestSupport.TempDir();
			Assert.True(TestSupport.Start(dir, "YFLSpooler.exe", null).WaitForExit(30000));
			// With no argument, not even the Spool folder is created.
			Assert.False(Directory.Exists(Path.Combine(dir, "Spool")));
		}

		[Fact]
		public void PageLinksToYourFileHostVideosAreSpooled()
		{
			using (SiteStub site = new SiteStub()) {
				site.Page("http://blog.example/list.html",
					"<p>動画</p>www.yourfilehost.com/media.php?cat=video&file=a.wmv<br>\r\n" +
					"www.yourfilehost.com/media.php?cat=video&file=b.MPG<br>\r\n" +
					"<a href=\"http://other.example/c.wmv\">c</a>\r\n");
				string dir = TestSupport.TempDir();
				int dialogs = TestSupport.ClickOkUntilExit(TestSupport.Start(dir, "YFLSpooler.exe", site.Proxy, "http://blog.example/list.html"));
				// A successful run shows exactly one dialog.
				Assert.Equal(1, dialogs);
				Assert.Equal(new[] {
					"http://www.yourfilehost.com/media.php?cat=video&file=a.wmv",
					"http://www.yourfilehost.com/media.php?cat=video&file=b.MPG" }, SpooledUrls(dir));

				// 取得できないページ: 確認の後に失敗を告げ、何も書かない
				dir = TestSupport.TempDir();
				dialogs = TestSupport.ClickOkUntilExit(TestSupport.Start(dir, "YFLSpooler.exe", site.Proxy, "http://blog.example/none.html"));
				Assert.Equal(2, dialogs);
				Assert.False(Directory.Exists(Path.Combine(dir, "Spool")));
			}
		}
	}
}

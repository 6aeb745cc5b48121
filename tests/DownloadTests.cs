using System;
using System.IO;
using System.Windows.Forms;
using Xunit;
using YourFileLinker.Types;
using static YourFileLinker.Tests.TestSupport;
using static YourFileLinker.Tests.FormMainTests;

namespace YourFileLinker.Tests
{
	/// <summary>Downloads started by the main timer, as 開始 starts them, from pages the stand-in serves.</summary>
	public class DownloadTests
	{
		const string YFH_PAGE = "http://www.yourfilehost.com/media.php?cat=video&file=clip.wmv";

		/// <summary>
		/// The folder is set before 開始, so the main timer picks up waiting tasks with the test's
		/// folder.
		/// </summary>
		static FormMain Downloader(string folder)
		{
			FormMain form = NewForm();
			Get<ConfigData>(form, "config").DOWN_HOLDER = folder;
			Call(form, "menuDownStart_Click", form, EventArgs.Empty);
			return form;
		}

		/// <summary>
		/// A slot is null when no download thread holds it, so all null means nothing is running.
		/// </summary>
		static bool Idle(FormMain form)
		{
			return Array.TrueForAll(Get<System.Threading.Thread[]>(form, "downloadTaskThreads"), t => t == null);
		}

		static byte[] Bytes(int count)
		{
			byte[] data = new byte[count];
			// Seeded with the size, so the same size always gives the same bytes.
			new Random(count).NextBytes(data);
			return data;
		}

		[Fact]
		public void YourFileHostVideoIsSavedAndRecordedInTheHistory()
		{
			using (SiteStub site = new SiteStub()) {
				byte[] video = Bytes(30000);
				site.Page(YFH_PAGE, "<script>so.addVariable({ url: \"http://cdn.yourfilehost.com/v/clip.flv?key=9\" });</script>");
				// The stub serves the flv at the page's URL with "&ec_seek=0" appended, even
				// though that URL already has a query.
				site.Page("http://cdn.yourfilehost.com/v/clip.flv?key=9&ec_seek=0", video);
				site.Page("http://www.yourfilehost.com/media.php?cat=video&file=gone.wmv", "<p>no player here</p>");
				string folder = TempDir();
				FormMain form = Downloader(folder);
				Call(form, "AddDownloadURL", YFH_PAGE);
				Call(form, "AddDownloadURL", "http://www.yourfilehost.com/media.php?cat=video&file=gone.wmv");
				// Waits for the second task too: it leaves WAIT only once its page without a
				// player has been read.
				Assert.True(Pump(() => Tasks(form)[1].STATUS != DownloadData.STATUS_WAIT && Idle(form)));

				DownloadData done = Tasks(form)[0];
				Assert.Equal(DownloadData.STATUS_SUCCESS, done.STATUS);
				Assert.Equal(new[] { 30000, 30000 }, new[] { done.SIZE, done.FLV_SIZE });
				Assert.Equal(video, File.ReadAllBytes(Path.Combine(folder, "clip.flv")));
				Assert.True(Get<DownHistoryDataList>(form, "historyList").IsExistURL(YFH_PAGE));
				Assert.Equal(DownloadData.STATUS_ERROR, Tasks(form)[1].STATUS);
				// The failed page leaves no file behind.
				Assert.Equal(new[] { "clip.flv" }, Array.ConvertAll(Directory.GetFiles(folder), Path.GetFileName));
			}
		}

		[Fact]
		public void YouTubeVideoIsNamedAfterItsTitle()
		{
			using (SiteStub site = new SiteStub()) {
				byte[] video = Bytes(5000);
				// The title parameter is URL-decoded and its ':' becomes '_', so "My%3AClip" names
				// the file "My_Clip.flv".
				site.Page("http://www.youtube.com/watch?v=abc", "var fullscreenUrl = '/watch_fullscreen?BASE_YT_URL=http%3A%2F%2Fwww.youtube.com%2F&video_id=abc&t=TK1&title=My%3AClip';", "utf-8");
				site.Page("http://www.youtube.com/get_video?video_id=abc&t=TK1", video);
				string folder = TempDir();
				FormMain form = Downloader(folder);
				Call(form, "AddDownloadURL", "http://www.youtube.com/watch?v=abc");
				Assert.True(Pump(() => Tasks(form)[0].STATUS == DownloadData.STATUS_SUCCESS && Idle(form)));
				Assert.Equal("My_Clip.flv", Tasks(form)[0].FILENAME);
				Assert.Equal(video, File.ReadAllBytes(Path.Combine(folder, "My_Clip.flv")));
			}
		}

		[Fact]
		public void StopDeletesThePartialFileAndPostponesTheTask()
		{
			using (SiteStub site = new SiteStub()) {
				site.Page(YFH_PAGE, "url: \"http://cdn.yourfilehost.com/big.flv\"");
				// 60 MB, so the download is still running when stop is pressed.
				site.Page("http://cdn.yourfilehost.com/big.flv&ec_seek=0", new byte[60000000]);
				string folder = TempDir();
				FormMain form = Downloader(folder);
				Call(form, "AddDownloadURL", YFH_PAGE);
				Assert.True(Pump(() => Tasks(form)[0].SIZE > 0));
				Call(form, "menuDownStop_Click", form, EventArgs.Empty);
				Assert.True(Pump(() => Idle(form)));
				// A stopped task is put back as NEXT_WAIT, not ERROR, and its partial file is
				// deleted.
				Assert.Equal(DownloadData.STATUS_NEXT_WAIT, Tasks(form)[0].STATUS);
				Assert.Empty(Directory.GetFiles(folder));
			}
		}

		[Fact]
		public void MissingFolderIsShownAndUnknownSitesAreErrors()
		{
			string folder = Path.Combine(TempDir(), "later");
			FormMain form = Downloader(folder);
			Call(form, "AddDownloadURL", "http://www.example.com/a.wmv");
			StatusBarPanel panel = Get<StatusBarPanel>(form, "sPanel2");
			// With no folder the task stays WAIT and the timer keeps retrying, showing this
			// message.
			Assert.True(Pump(() => panel.Text == "ダウンロードフォルダを設定してください"));
			Assert.Equal(DownloadData.STATUS_WAIT, Tasks(form)[0].STATUS);

			Directory.CreateDirectory(folder);
			// Once the folder exists the task starts, and a site that is neither YourFileHost nor
			// YouTube fails it.
			Assert.True(Pump(() => Tasks(form)[0].STATUS == DownloadData.STATUS_ERROR));
			Assert.Equal("", panel.Text);
			Assert.Contains("タスクの開始に失敗しました", LogLines(form));
		}

		[Fact]
		public void PreviewPagesCarryTheFlashParameterOrTheEmbedCode()
		{
			using (SiteStub site = new SiteStub()) {
				site.Page(YFH_PAGE, "<object><param name=\"movie\" value=\"http://www.yourfilehost.com/flash/p.swf?video=a&amp;b=1\"></object>");
				// The embed code is HTML-escaped twice ("&amp;amp;"); the preview keeps it escaped
				// once ("&amp;hl=ja").
				site.Page("http://www.youtube.com/watch?v=abc", "<input id=\"embed_code\" name=\"embed_code\" type=\"text\" value='&lt;object width=\"425\" height=\"350\"&gt;&lt;param name=\"movie\" value=\"http://www.youtube.com/v/abc\"&gt;&lt;/param&gt;&lt;embed src=\"http://www.youtube.com/v/abc&amp;amp;hl=ja\" type=\"application/x-shockwave-flash\"&gt;&lt;/embed&gt;&lt;/object&gt;' />");
				site.Page("http://www.yourfilehost.com/media.php?cat=video&file=gone.wmv", "<p>This video has been removed. Go back to the <a href=\"http://www.yourfilehost.com/\">home page</a></p>");
				site.Page("http://www.youtube.com/watch?v=gone", "<p>This video isn't available. <a href='/'>Home</a></p>", "utf-8");
				FormPreview preview = new FormPreview();
				string html = Path.Combine(TempDir(), "Preview.html");
				Assert.True((bool)Call(preview, "MakePreviewPage", YFH_PAGE, html));
				Assert.Contains("<param name=\"movie\" value=\"http://www.yourfilehost.com/flash/p.swf?video=a&amp;b=1\" />", File.ReadAllText(html));
				Assert.True((bool)Call(preview, "MakePreviewPage", "http://www.youtube.com/watch?v=abc", html));
				// ページの Embed コードからは動画の URL だけを使う
				Assert.Contains("<body>\r\n<embed src=\"http://www.youtube.com/v/abc&amp;hl=ja\" type=\"application/x-shockwave-flash\" width=\"425\" height=\"350\" /><BR>\r\n<a href=", File.ReadAllText(html));
				// No page is served for v=none, so the fetch fails and false is returned.
				Assert.False((bool)Call(preview, "MakePreviewPage", "http://www.youtube.com/watch?v=none", html));
				// Removed videos have neither a player parameter nor embed code, so no preview
				// page is made.
				Assert.False((bool)Call(preview, "MakePreviewPage", "http://www.youtube.com/watch?v=gone", html));
				Assert.False((bool)Call(preview, "MakePreviewPage", "http://www.yourfilehost.com/media.php?cat=video&file=gone.wmv", html));
			}
		}
	}
}

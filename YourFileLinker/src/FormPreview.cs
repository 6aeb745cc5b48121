/*
 * Shows a video preview in an embedded web browser. MoviePlay builds a small HTML page, named by
 * CmnDefs.PREVIEW_FILE, in the application's startup folder and navigates the browser to it; the
 * builder is chosen by the URL type. Each builder downloads the video page, cuts out the player
 * address, and writes a page with a Flash embed for that address plus a link back to the page.
 * When the form closes, the listener set through SetCloseListener, if any, is told via
 * OnCloseingNotify.
 */
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Web;
using System.IO;

namespace YourFileLinker
{
	/// <summary>
	/// プレビューウィンドウクラス
	/// </summary>
	public class FormPreview : System.Windows.Forms.Form
	{
		private System.Windows.Forms.WebBrowser webMain;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Null until SetCloseListener is called; while null, closing the form notifies nobody.
		/// </summary>
		private ICloseingNotify closeingListener = null;

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナで生成されたコード 
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormPreview));
			this.webMain = new System.Windows.Forms.WebBrowser();
			this.SuspendLayout();
			// 
			// webMain
			// 
			this.webMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.webMain.Location = new System.Drawing.Point(0, 0);
			this.webMain.MinimumSize = new System.Drawing.Size(20, 20);
			this.webMain.Name = "webMain";
			this.webMain.Size = new System.Drawing.Size(560, 411);
			this.webMain.TabIndex = 0;
			// 
			// FormPreview
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(560, 411);
			this.Controls.Add(this.webMain);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormPreview";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "動画確認";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormPreview_FormClosed);
			this.ResumeLayout(false);

		}
		#endregion

		public FormPreview()
		{
			InitializeComponent();
		}

		/// <summary>
		/// ウィンドウクローズ送信リスナー登録処理
		/// </summary>
		/// <param name="listener"></param>
		public void SetCloseListener( ICloseingNotify listener )
		{
			this.closeingListener = listener;
		}

		/// <summary>
		/// ウィンドウが閉じた時の処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void FormPreview_FormClosed(object sender, FormClosedEventArgs e)
		{
			if( this.closeingListener != null )
			{
				// 閉じることを通知する
				this.closeingListener.OnCloseingNotify(this);
			}
		}

		/// <summary>
		/// 動画再生処理
		/// </summary>
		/// <param name="movieUrl">動画が記載されている画面のURL</param>
		/// <returns>処理結果(true:成功/false:失敗)</returns>
		public bool MoviePlay( string movieUrl )
		{
			try
			{
				// Every preview overwrites the same file beside the executable.
				string execPath = Application.StartupPath;
				string previewFile = execPath+"\\"+CmnDefs.PREVIEW_FILE;

				// When no page can be built, the browser is not navigated and keeps what it showed
				// before.
				if( ! this.MakePreviewPage(movieUrl, previewFile) )
				{
					return false;
				}

				// 動画再生表示
				webMain.Navigate( previewFile );
			}
			catch( System.Exception ex )
			{
				Utility.FileLog(ex.ToString());
				return false;
			}

			return true;
		}

		/// <summary>
		/// URLの種類に応じてプレビュー用のページを構築する
		/// </summary>
		/// <param name="movieUrl">動画が記載されている画面のURL</param>
		/// <param name="htmlFile">プレビュー用の一時ページファイル</param>
		/// <returns>処理結果(true:成功/false:失敗)</returns>
		private bool MakePreviewPage( string movieUrl, string htmlFile )
		{
			// Only the two URL types below get a page; any other type fails.
			switch( UrlDataTypeUtility.GetUrlDataType(movieUrl) )
			{
				case UrlDataTypeUtility.URL_DATA_TYPE_YOUR_FILE_HOST:
					return MakePreviewPage_YourFileHost(movieUrl,htmlFile);
				case UrlDataTypeUtility.URL_DATA_TYPE_YOU_TUBE:
					return MakePreviewPage_YouTube(movieUrl,htmlFile);
				default:
					return false;
			}
		}

		/// <summary>
		/// YourFileHostのURLからプレビュー用のページを構築する
		/// </summary>
		/// <param name="movieUrl">動画が記載されている画面のURL</param>
		/// <param name="htmlFile">プレビュー用の一時ページファイル</param>
		/// <returns>処理結果(true:成功/false:失敗)</returns>
		private bool MakePreviewPage_YourFileHost( string movieUrl, string htmlFile )
		{
			string response;

			try
			{
				// 対象ページのHTML取得
				response = Utility.getHttpData(movieUrl);
				// An empty response is treated as a network failure.
				if( response == "" )
				{
					// 通信エラー
					return false;
				}

				// 制限チェック
				int ichi = response.IndexOf("Bandwidth Allowance exceeded");
				if( ichi != -1 )
				{
					// 制限中
					return false;
				}

				// Flash部分のみ抽出
				const string PARAM = "<param name=\"movie\" value=\"";
				// The value of the first movie param tag, up to the next double quote, is taken as
				// the player address.
				int offset = PARAM.Length;
				int start = response.IndexOf( PARAM );
				if( start == -1 )
				{
					// 動画パラメータなし
					return false;
				}
				start += offset;
				int endd = response.IndexOf( "\"", start );
				string url = response.Substring( start, endd-start );
				// Decoding the page's entities and then attribute-encoding escapes them exactly
				// once in the new page: a.swf?x=1&amp;y=2 becomes a.swf?x=1&y=2 and is written
				// back as a.swf?x=1&amp;y=2.
				string urlAttr = HttpUtility.HtmlAttributeEncode( HttpUtility.HtmlDecode(url) );

				// プレビュー画像用HTML作成
				string htmlBody;
				// The page URL is encoded as well before it is used as the link target and text.
				htmlBody =
					"<html>\r\n" +
					"<body>\r\n" +
					"<object id=\"objectPlayer\" name=\"objectPlayer\" classid=\"clsid:d27cdb6e-ae6d-11cf-96b8-444553540000\" width=\"433\" height=\"334\"  codebase=\"http://fpdownload.macromedia.com/pub/shockwave/cabs/flash/swflash.cab#version=7,0,0,0\" >\r\n" +
					"\t\t<param name=\"allowScriptAccess\" value=\"sameDomain\" />\r\n"+
					"\t\t<param name=\"movie\" value=\"" + urlAttr + "\" />\r\n" +
					"\t\t<param name=\"menu\" value=\"false\" />\r\n" +
					"\t\t<param name=\"quality\" value=\"best\" />\r\n" +
					"\t\t<param name=\"bgcolor\" value=\"#ffffff\" />\r\n" +
					"\t\t<embed src=\"" + urlAttr + "\" menu=\"false\" quality=\"high\" bgcolor=\"#ffffff\" width=\"433\" height=\"334\" allowScriptAccess=\"sameDomain\" type=\"application/x-shockwave-flash\" pluginspage=\"http://www.macromedia.com/go/getflashplayer\" />\r\n" +
					"</object><br>\r\n" +
					"<a href=\""+HttpUtility.HtmlAttributeEncode(movieUrl)+"\">"+HttpUtility.HtmlEncode(movieUrl)+"</a>\r\n" +
					"</body>\r\n" +
					"</html>";

				// プレビュー画像用HTMLファイル作成
				StreamWriter sw = new StreamWriter(htmlFile,false,Encoding.GetEncoding(932));
				// Append is false, so any earlier preview is replaced; the text is encoded with
				// code page 932.
				sw.WriteLine( htmlBody );
				sw.Flush();
				sw.Close();
			}
			catch( System.Exception ex )
			{
				Utility.FileLog(ex.ToString());
				return false;
			}

			return true;
		}

		/// <summary>
		/// YouTubeのURLからプレビュー用のページを構築する
		/// </summary>
		/// <param name="movieUrl">動画が記載されている画面のURL</param>
		/// <param name="htmlFile">プレビュー用の一時ページファイル</param>
		/// <returns>処理結果(true:成功/false:失敗)</returns>
		private bool MakePreviewPage_YouTube( string movieUrl, string htmlFile )
		{
			string response;

			try
			{
				// YouTube上の対象ページのHTML取得
				response = Utility.getHttpData(movieUrl);
				if( response == "" )
				{
					// 通信エラー
					return false;
				}

				// プレビュー用のEmbedコード抽出
				const string PARAM = "<input id=\"embed_code\" name=\"embed_code\" type=\"text\" value='";
				int offset = PARAM.Length;
				// The single-quoted value of the embed_code input is cut out and HTML-decoded,
				// giving markup whose src attribute is read next.
				int start = response.IndexOf( PARAM );
				if( start == -1 )
				{
					// Embedコードなし
					return false;
				}
				start += offset;
				int endd = response.IndexOf( "'", start );
				string url = response.Substring( start, endd-start );
				url = HttpUtility.HtmlDecode(url);

				// Embedコードからは動画のURLだけを使う
				url = Utility.cutText( url, "src=\"", "\"" );
				// Only the src value is used; an empty result fails the build.
				if( url == "" )
				{
					return false;
				}
				// The src value is decoded again before attribute-encoding, so entities left
				// inside the snippet are escaped only once.
				string urlAttr = HttpUtility.HtmlAttributeEncode( HttpUtility.HtmlDecode(url) );

				// プレビュー画像用HTML作成
				string htmlBody;
				htmlBody =
					"<html>\r\n" +
					"<body>\r\n" +
					"<embed src=\"" + urlAttr + "\" type=\"application/x-shockwave-flash\" width=\"425\" height=\"350\" /><BR>\r\n" +
					"<a href=\""+HttpUtility.HtmlAttributeEncode(movieUrl)+"\">"+HttpUtility.HtmlEncode(movieUrl)+"</a>\r\n" +
					"</body>\r\n" +
					"</html>";

				// プレビュー画像用HTMLファイル作成
				StreamWriter sw = new StreamWriter(htmlFile,false,Encoding.GetEncoding(932));
				sw.WriteLine( htmlBody );
				sw.Flush();
				sw.Close();
			}
			catch( System.Exception ex )
			{
				Utility.FileLog(ex.ToString());
				return false;
			}

			return true;
		}
	}
}

/*
 * Downloads one YouTube video on a worker thread. ThreadWorker reads the task's page URL,
 * searchVideoURL scrapes that page for its fullscreenUrl value to build a get_video address and a
 * title, and downloadFile streams that address into a file in the save folder. The task record and
 * history list are shared with other threads, so this class touches them only inside
 * lock(lockObject). Every exit from ThreadWorker posts WM_TASK_END with the task ID and a
 * TaskResult to the main window. searchVideoURL must run before the file name is chosen, because
 * it sets flvTitle.
 */
using System;
using System.Net;
using System.IO;
using System.Web;
using YourFileLinker.Types;

namespace YourFileLinker
{
	/// <summary>
	/// YouTubeダウンロードタスククラス
	/// </summary>
	class DownloadTaskYouTube
	{
		// スレッド間共有変数
		private DownloadData downData;
		private DownHistoryDataList historyList;
		private IntPtr mainWnd;
		/// <summary>
		/// Sent with WM_TASK_END so the receiver can tell which task finished.
		/// </summary>
		private int taskID;
		/// <summary>
		/// Folder the .flv is written into; the task fails with status ERROR if it does not exist.
		/// </summary>
		private string saveHolder;
		private DownloadTaskControler controler;

		private object lockObject;

		// スレッド専用変数
		private string flvTitle;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="wndHandle">メインウィンドウハンドル</param>
		/// <param name="data">ダウンロードタスクデータ</param>
		/// <param name="history">ダウンロード履歴リスト</param>
		public DownloadTaskYouTube( IntPtr wndHandle, int taskNo, DownloadData data,
			DownHistoryDataList history, string holder, DownloadTaskControler ctrl, object locker )
		{
			this.mainWnd = wndHandle;
			this.taskID = taskNo;
			this.downData = data;
			this.historyList = history;
			this.saveHolder = holder;
			this.controler = ctrl;

			this.lockObject = locker;

			this.flvTitle = "";
		}

		/// <summary>
		/// スレッド処理
		/// </summary>
		public void ThreadWorker()
		{
			try
			{
				string url;
				string fileName;
				string flvURL;

				// 共有変数読込
				lock(this.lockObject)
				{
					url = this.downData.URL;
				}

				// 保存先ホルダの存在確認
				if( ! Directory.Exists(this.saveHolder) )
				{
					Utility.PushLog(url+" : [Error] 保存先のフォルダが存在しません");
					lock(this.lockObject)
					{
						this.downData.STATUS = DownloadData.STATUS_ERROR;	// 中断処理
					}
					Utility.PostMessage( this.mainWnd, CmnDefs.WM_TASK_END, this.taskID, TaskResult.FAILURE );
					return;
				}

				// FLV解析
				Utility.PushLog(url+" : FLV 検索開始");
				// Any scrape failure comes back as an empty string, which IsURL rejects.
				flvURL = this.searchVideoURL(url);
				if( ! Utility.IsURL(flvURL) )
				{
					Utility.PushLog(url+" : [ERROR]FLV検索に失敗");
					lock(this.lockObject)
					{
						this.downData.STATUS = DownloadData.STATUS_ERROR;	// 中断処理
					}
					Utility.PostMessage( this.mainWnd, CmnDefs.WM_TASK_END, this.taskID, TaskResult.FAILURE );
					return;
				}
				Utility.PushLog(url+" : FLV 検出");
				lock(this.lockObject)
				{
					this.downData.FLV_URL = flvURL;

					// With no stored file name, the scraped title plus .flv is used and written
					// back into the task: title Foo gives <saveHolder>\Foo.flv and FILENAME
					// Foo.flv. From here on url only labels log lines.
					if(this.downData.FILENAME.CompareTo("")==0)
					{
						fileName = this.saveHolder+"\\"+this.flvTitle+".flv";
						this.downData.FILENAME = this.flvTitle+".flv";
						url = this.flvTitle+".flv";
					}
					else
					{
						fileName = this.saveHolder + "\\" + this.downData.FILENAME;
						url = this.downData.FILENAME+".flv";
					}
				}

				// An abort before connecting sets the status back to WAIT rather than ERROR.
				if( this.controler.DOWN_TASK_ABORT )
				{
					Utility.PushLog(url+" : 処理を中断しました");
					lock(this.lockObject)
					{
						this.downData.STATUS = DownloadData.STATUS_WAIT;							// 中断処理
					}
					Utility.PostMessage( this.mainWnd, CmnDefs.WM_TASK_END, this.taskID, TaskResult.FAILURE );
					return;
				}

				// ダウンロード開始
				Utility.PushLog(url+" : ダウンロード開始");
				// downloadFile returns false both when aborted and on any exception; either way
				// SIZE is reset to 0 and the status to WAIT.
				if( this.downloadFile(flvURL,fileName) )
				{
					Utility.PushLog(url+" : ダウンロード完了");
					// 成功
					lock(this.lockObject)
					{
						this.downData.STATUS = DownloadData.STATUS_SUCCESS;							// 終了通知

						// The history records the page URL, not the FLV address, and skips a URL
						// it already holds.
						if( ! this.historyList.IsExistURL(this.downData.URL) )
						{
							DownHistoryData wkData;

							wkData = new DownHistoryData();
							wkData.DOWN_TIME = DateTime.Now;
							wkData.URL = this.downData.URL;
							wkData.FILENAME = this.downData.FILENAME;
							this.historyList.Add(wkData);
						}
					}
				}
				else
				{
					Utility.PushLog(url+" : ダウンロード中断");
					lock(this.lockObject)
					{
						this.downData.SIZE = 0;
						this.downData.STATUS = DownloadData.STATUS_WAIT;							// 中断処理
					}
					Utility.PostMessage( this.mainWnd, CmnDefs.WM_TASK_END, this.taskID, TaskResult.FAILURE );
					return;
				}
			}
			catch(Exception ex)
			{
				Utility.PushLog(ex.ToString());
				Utility.PostMessage( this.mainWnd, CmnDefs.WM_TASK_END, this.taskID, TaskResult.FAILURE );
				return;
			}

			Utility.PushLog("");
			
			Utility.PostMessage( this.mainWnd, CmnDefs.WM_TASK_END, this.taskID, TaskResult.SUCCESS );
		}

		/// <summary>
		/// FLVURL抽出
		/// </summary>
		/// <param name="url">YouTubeのURL</param>
		/// <returns>flvURL(失敗時空白)</returns>
		private string searchVideoURL(string url)
		{
			const string REQUEST_FULLSCREEN_URL = "fullscreenUrl = '";
			const string REQUEST_BASE_URL = "BASE_YT_URL=";
			const string REQUEST_VIDEO_ID = "video_id=";
			const string REQUEST_T = "t=";
			const string REQUEST_TITLE = "title=";

			try
			{
				// YouTubeの動画HTML取得
				string videoHTML = Utility.getHttpData(url,"utf-8");
				if( videoHTML == "" )
				{
					return "";
				}

				// fullscreenUrlの抽出
				int offset;
				int start;
				int end;
				offset = REQUEST_FULLSCREEN_URL.Length;
				start = videoHTML.IndexOf(REQUEST_FULLSCREEN_URL);
				if( start == -1 )
				{
					return "";
				}
				start += offset;
				end = videoHTML.IndexOf("'",start);
				string fullscreenURLText = videoHTML.Substring(start,end-start);
				string fullscreenURL = HttpUtility.UrlDecode(fullscreenURLText);
				// The appended & lets the last key's value end at an & like the others.
				fullscreenURL += "&";

				// BASE_URLの抽出
				offset = REQUEST_BASE_URL.Length;
				start = fullscreenURL.IndexOf( REQUEST_BASE_URL );
				start += offset;
				end = fullscreenURL.IndexOf( "&", start );
				string baseURL = fullscreenURL.Substring(start,end-start);

				// VIDEO_IDの抽出
				offset = REQUEST_VIDEO_ID.Length;
				// Each key is searched from the previous key's value, so the query must hold
				// BASE_YT_URL, video_id, t and title in that order.
				start = fullscreenURL.IndexOf( REQUEST_VIDEO_ID, start );
				start += offset;
				end = fullscreenURL.IndexOf( "&", start );
				string requestVideoID = fullscreenURL.Substring(start,end-start);

				// TICKの抽出
				offset = REQUEST_T.Length;
				start = fullscreenURL.IndexOf( REQUEST_T, start );
				start += offset;
				end = fullscreenURL.IndexOf( "&", start );
				string requestT = fullscreenURL.Substring(start,end-start);

				// タイトルの抽出
				offset = REQUEST_TITLE.Length;
				start = fullscreenURL.IndexOf( REQUEST_TITLE, start );
				start += offset;
				end = fullscreenURL.IndexOf( "&", start );
				this.flvTitle = fullscreenURL.Substring(start,end-start);
				// A title with characters IsUseableFileName rejects is replaced by
				// ModifyUseableFileName's result, and the change is logged.
				if( ! Utility.IsUseableFileName(this.flvTitle) )
				{
					this.flvTitle = Utility.ModifyUseableFileName(this.flvTitle);
					Utility.PushLog(this.flvTitle+" : 保存名称一部修正");
				}

				// 再生URLの作成
				string flvURL = baseURL
					+ "get_video?video_id="
					+ requestVideoID
					+ "&t="
					+ requestT;

				return flvURL;
			}
			catch(Exception ex)
			{
				Utility.PushLog(ex.ToString());
				return "";
			}
		}

		/// <summary>
		/// Flvダウンロード
		/// </summary>
		/// <param name="url">再生URL</param>
		/// <param name="fileName">保存ファイル名</param>
		/// <returns>処理結果(true=成功/false=失敗)</returns>
		private bool downloadFile(string url,string fileName)
		{
			try
			{
				// GetResponse throws on an error HTTP status, which the catch turns into false.
				HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
				using( WebResponse response = req.GetResponse() )
				{
					// FLVファイルサイズ抽出
					int flvSize = this.GetFlvFileSize( response.Headers.ToString() );
					lock(this.lockObject)
					{
						this.downData.FLV_SIZE = flvSize;
					}

					// 通信準備
					Stream res = response.GetResponseStream();
					BufferedStream bres = new BufferedStream( res );

					using( FileStream fStream = new FileStream(fileName,FileMode.Create,FileAccess.Write) )
					{
						BufferedStream bout = new BufferedStream( fStream );

						// ダウンロード処理
						int data;
						int count;
						int dispCount;

						count = 0;
						dispCount = 0;
						// Copies byte by byte through buffered streams; dispCount is the running
						// total and count the bytes since SIZE was last published.
						while( (data = bres.ReadByte()) != -1 )
						{
							// データに問題なし
							dispCount ++;
							bout.WriteByte( (byte)data );
							count ++;
							// Publishes SIZE once count exceeds 10240, that is every 10241 bytes,
							// so the lock is not taken for each byte.
							if( count > 10 * 1024 )
							{
								// 10KBごとに状態を共有変数にコピー
								lock(this.lockObject)
								{
									this.downData.SIZE = dispCount;
								}
								count = 0;
							}

							// On abort the file stream is closed before File.Delete so the partial
							// file is no longer held open, then false is returned.
							if( this.controler.DOWN_TASK_ABORT )
							{
								// ダウンロード中断
								fStream.Close();
								res.Close();
								File.Delete(fileName);
								return false;
							}
						}

						bout.Flush();

						lock(this.lockObject)
						{
							this.downData.SIZE = dispCount;
						}

						fStream.Close();
						res.Close();

						return true;
					}
				}
			}
			catch( Exception ex)
			{
				Utility.PushLog(ex.ToString());
				// 失敗
				return false;
			}
		}

		/// <summary>
		/// 応答ヘッダからファイルサイズ抽出
		/// </summary>
		/// <param name="header">応答ヘッダ</param>
		/// <returns>サイズ(失敗時0)</returns>
		private int GetFlvFileSize(string header)
		{
			string tmp;
			tmp = Utility.cutText(header,"Content-Length:","\r\n");
			if( tmp == "" )
			{
				return 0;
			}
			try
			{
				// int.Parse allows surrounding whitespace; a non-numeric value or a length above
				// int.MaxValue (over 2 GB) throws and yields 0.
				return int.Parse(tmp);
			}
			catch(Exception ex)
			{
				Utility.PushLog(ex.ToString());
				return 0;
			}
		}
	}
}

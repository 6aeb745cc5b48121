/*
 * Downloads one video from a yourfilehost.com page. The constructor captures the window handle,
 * task number, shared entry, history list, save folder, cancel flag and lock. ThreadWorker then
 * checks the folder, calls searchVideoURL to pull the video address out of the page HTML, and
 * hands that address to downloadFile, which streams it to disk. controler.DOWN_TASK_ABORT is read
 * without the lock, both between the search and the download and after each byte received. The
 * cookie container belongs to the instance, so the requests of one instance share cookies and
 * separate instances do not.
 */
using System;
using System.Net;
using System.IO;
using YourFileLinker.Types;

namespace YourFileLinker
{
	/// <summary>
	/// Runs one download on a worker thread. downData and historyList are changed under lockObject,
	/// which other threads share. It posts WM_TASK_END with taskID: FAILURE on an early exit, an
	/// exception or an interrupted download, and SUCCESS when the file is saved.
	/// </summary>
	internal class DownloadTaskYourFileHost
	{
		// ダウンロードデータ
		private DownloadData downData;
		// ダウンロード履歴
		private DownHistoryDataList historyList;
		// メインウィンドウへのハンドル
		private IntPtr mainWnd;
		// タスク番号
		private int taskID;
		// 保存フォルダ
		private string saveHolder;
		// タスクのターミネイト要求
		// （ダウンロードキャンセル）
		private DownloadTaskControler controler;
		// ロックオブジェクト
		private object lockObject;
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="wndHandle">メインウィンドウのハンドル</param>
		/// <param name="taskNo">タスク番号</param>
		/// <param name="data">DownloadData型のデータ</param>
		/// <param name="history">DownHistoryDataList型のデータ</param>
		/// <param name="holder">保存フォルダ</param>
		/// <param name="ctrl">DOWN_TASK_ABORTフラグ</param>
		/// <param name="locker">ロックオブジェクト</param>
		public DownloadTaskYourFileHost(
			IntPtr wndHandle,
			int taskNo,
			DownloadData data,
			DownHistoryDataList history,
			string holder,
			DownloadTaskControler ctrl,
			Object locker)
		{
			this.mainWnd = wndHandle;
			this.taskID = taskNo;
			this.downData = data;
			this.historyList = history;
			this.saveHolder = holder;
			this.controler = ctrl;
			this.lockObject = locker;
		}
		/// <summary>
		/// ワーカー
		/// </summary>
		public void ThreadWorker()
		{
			try
			{
				// 対象URL
				string url;
				// 保存ファイル
				string fileName;
				// ファイル名
				string targetFileName = downData.FILENAME;

				// ロック
				lock(this.lockObject){
					url = this.downData.URL;
					// The save path is the folder and the entry's FILENAME joined by a backslash:
					// folder "D:\flv" and name "a.flv" give "D:\flv\a.flv". Both strings are read
					// under the lock together with URL.
					fileName = this.saveHolder + "\\" + this.downData.FILENAME;
				}

				// 保存先が存在しない
				if(!System.IO.Directory.Exists(saveHolder)){
					Utility.PushLog(targetFileName + " : [Error] 保存先のフォルダが存在しません");
					lock(this.lockObject){
						downData.STATUS = DownloadData.STATUS_ERROR;
					}
					// メインウィンドウにエラー終了を通知
					Utility.PostMessage(mainWnd,CmnDefs.WM_TASK_END,taskID,TaskResult.FAILURE);
					return;
				}

				Utility.PushLog(targetFileName + " : FLV 検索開始");
				// FLV動画URL調査
				string flvURL = this.searchVideoURL(url);

				// 検索に失敗したら
				if(!Utility.IsURL(flvURL)){

					// searchVideoURL returns "#1" or an empty string when it finds no address.
					// ThreadWorker tests the result only with Utility.IsURL, so any result it
					// rejects ends here and marks the entry as an error.
					Utility.PushLog(targetFileName + " : [ERROR]FLV検索に失敗");
					lock(this.lockObject){
						downData.STATUS =DownloadData.STATUS_ERROR;
					}
					Utility.PostMessage(mainWnd,CmnDefs.WM_TASK_END,taskID,TaskResult.FAILURE);


					return;
				}
	
				Utility.PushLog(targetFileName + " : FLV 検出");
				// ダウンロードデータ更新
				lock(this.lockObject){
					// FLV_URL is stored before the cancel check, so the found address stays on the
					// entry even when the task is then stopped.
					downData.FLV_URL = flvURL;
				}
				// タスク中断状態なら、ここで中止
				if(controler.DOWN_TASK_ABORT){
					// A cancel between the search and the download puts the entry back to
					// STATUS_WAIT rather than the error status. No output file has been opened yet
					// at this point.
					Utility.PushLog(targetFileName + " : 処理を中断しました");
					lock(this.lockObject){
						downData.STATUS = DownloadData.STATUS_WAIT;
					}
					// メインウィンドウにエラー終了を通知
					Utility.PostMessage(mainWnd,CmnDefs.WM_TASK_END,taskID,TaskResult.FAILURE);
					// タスク強制終了
					return;
				}

				Utility.PushLog(targetFileName + " : ダウンロード開始");
				// ダウンロード処理
				if(this.downloadFile(flvURL ,fileName)){

					Utility.PushLog(targetFileName + " : ダウンロード完了");
					// ダウンロードデータ更新
					lock(this.lockObject){
						// The success status and the history record are written in one lock, so a
						// thread holding the same lock sees both changes or neither.
						downData.STATUS = DownloadData.STATUS_SUCCESS;
						// ダウンロード履歴に、未登録なら登録
						if(!historyList.IsExistURL(downData.URL)){
							DownHistoryData wkData = new DownHistoryData();
							wkData.DOWN_TIME = System.DateTime.Now;
							wkData.URL = downData.URL;
							wkData.FILENAME = downData.FILENAME;
							historyList.Add(wkData);
						}
					}
				}
				else{
					// downloadFile returns false both on a cancel and on any caught exception, so
					// both end here: progress is reset to 0 and the entry goes to
					// STATUS_NEXT_WAIT, not STATUS_ERROR.
					Utility.PushLog(targetFileName + " : ダウンロード中断");
					lock(this.lockObject){
						downData.SIZE = 0;
						downData.STATUS = DownloadData.STATUS_NEXT_WAIT;
					}
					Utility.PostMessage(mainWnd,CmnDefs.WM_TASK_END,taskID,TaskResult.FAILURE);
					return;
				}
			}
			catch(Exception ex){
				// An exception leaves downData.STATUS as it was; only the log and the FAILURE
				// message record it.
				Utility.PushLog(ex.ToString());
				// メインウィンドウにエラー終了を通知
				Utility.PostMessage(mainWnd,CmnDefs.WM_TASK_END,taskID,TaskResult.FAILURE);
				return;
			}
			// Reached only when downloadFile returned true, because every other path has already
			// returned.
			Utility.PushLog("");
			// メインウィンドウに終了を通知
			Utility.PostMessage(mainWnd,CmnDefs.WM_TASK_END,taskID,TaskResult.SUCCESS);
			
			return;
		}

		#region yourfilehost.com 処理
		// yourfilehost.comクッキー
		private CookieContainer cc = new CookieContainer();

		/// <summary>
		/// yourfilehost.comの動画URLを検索する
		/// </summary>
		/// <param name="url">http://....* の形</param>
		/// <returns>動画URL</returns>
		private string searchVideoURL(string url){

			try{
				string wkHTML = Utility.getHttpData(url);
				if(wkHTML == "")return "#1";

				// 帯域超過チェック
				int errPos = wkHTML.IndexOf("Bandwidth Allowance exceeded");
				// A page reporting exceeded bandwidth gets the same "#1" result as a page without
				// the tag.
				if (errPos != -1)
				{
					return "#1";
				}

				string targetTag = "url: \"http://cdn.yourfilehost.com/";
				int targetTagLen = targetTag.Length;
				int poss = wkHTML.IndexOf(targetTag);
				if(poss < 0)return "#1";
				poss += targetTagLen;
				int pose = wkHTML.IndexOf("\"",poss);
				string targetMeat = wkHTML.Substring(poss,pose - poss);

				string outStr = "http://cdn.yourfilehost.com/" + targetMeat + "&ec_seek=0";
			
				return outStr;
			}
			catch(Exception ex){
				Utility.PushLog(ex.ToString() );
				// An exception is logged and gives an empty string instead of "#1"; the caller
				// handles both the same way.
				return "";
			}
		}
		/// <summary>
		/// ファイルダウンロード処理
		/// </summary>
		/// <param name="url"></param>
		/// <param name="fileName"></param>
		/// <returns>終了フラグ True=終了 False=中断</returns>
		private bool downloadFile(string url ,string fileName){

			// The request reuses the instance cookie container and sends a fixed player Referer
			// plus Accept and Accept-Language headers.
			try{
				// 指定したURIを表すWebRequestを作成
				//対象となるurlを指定して、WebRequestクラスのインスタンスを作る
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

				// クッキーを使用して接続するように作る
				request.CookieContainer = this.cc;
				// Accept-Languageヘッダを追加する
				request.Headers.Add("Accept-Language", "ja-JP");
				// 受け入れるデータの種類を設定 */*なら全部
				request.Accept= "*/*";
				// リファレを設定、必須な事もあるのでつけとく
				request.Referer = "http://www.yourfilehost.com/flash/flvplayer7.swf?autoStart=1&no_skin_menu=1&video=http%3A%2F%2Fwww.yourfilehost.com%2Fvideo-embed.php%3Fvidl";

				//WebResponseクラスのインスタンスを返す
				using(WebResponse res = request.GetResponse()){
					// ファイルサイズをデータに送る
					int fileSize = this.GetFlvFileSize(res.Headers.ToString());
					// ロック
					lock(this.lockObject){
						// FLV_SIZE comes from Content-Length and is 0 when that header is missing
						// or cannot be parsed, so a reader of it must allow for an unknown total.
						downData.FLV_SIZE = fileSize;
					}
					//ダウンロード作業
					// BufferedStreamとBlockSizeを大きくすると大容量ダウンロードが速くなる
					Stream downStream = res.GetResponseStream();
					// Bytes are read and written one at a time, but through BufferedStream on both
					// sides, so most ReadByte and WriteByte calls are served from memory buffers.
					BufferedStream bStream = new BufferedStream(downStream);
				

					// FileMode.Create replaces any existing file of the same name.
					using(FileStream outFileStream = new FileStream(fileName, FileMode.Create, FileAccess.Write)){
						BufferedStream bouts = new BufferedStream(outFileStream);
						int b;
						int counter=0;
						int poss = 0;
						while((b = bStream.ReadByte())!=-1)
						{
							poss++;
							bouts.WriteByte((byte)b);
							counter++;
							// counter exceeds 10240 only after 10241 bytes, so SIZE is published
							// at 10241, 20482, 30723 bytes and so on, while poss keeps the running
							// total.
							if(counter > 1024*10){
								// ロック
								lock(this.lockObject){
									downData.SIZE = poss;
								}
								counter = 0;
							}
							// タスク中断状態なら、ここで中止
							if(controler.DOWN_TASK_ABORT){
								// ストリームを閉じて
								outFileStream.Close();
								// On cancel the partial file is closed and deleted, so no
								// truncated file remains under the target name.
								downStream.Close();
								// ファイル削除
								File.Delete(fileName);
								return false;
							}
						}
						// ファイルに書き込み終了
						bouts.Flush();
						// ロック
						lock(this.lockObject){
							// Needed because the final stretch of fewer than 10241 bytes is never
							// published inside the loop.
							downData.SIZE = poss;
						}
						outFileStream.Close();
						downStream.Close();
					}
				}
			}
			catch(Exception ex){
				Utility.PushLog(ex.ToString());
				// Any network or file error is logged and reported as an interruption, the same as
				// a cancel.
				return false;
			}
			return true;
		}
		/// <summary>
		/// HTTPヘッダからFLVのファイルサイズを取得する
		/// </summary>
		/// <param name="header"></param>
		/// <returns></returns>
		private int GetFlvFileSize(string header){

			// Utility.cutText is given the header dump with "Content-Length:" and the line break
			// as its delimiters.
			string word  = Utility.cutText(header,"Content-Length:", "\r\n");
			if(word == "")return 0;
				try{
				// int.Parse accepts surrounding spaces, so a value such as " 52428800" parses. A
				// length above int.MaxValue throws and yields 0.
				return int.Parse(word);
			}
			catch(Exception ex){
				Utility.PushLog(ex.ToString());
				return 0;
			}
		}

		#endregion


		
	}
}

/*
 * Holds the state of one queued download: its status code, page URL, target file name, video
 * address, bytes received and expected size. The download task updates these fields under a shared
 * lock, and getSTATUS_DispName turns a status into its display label.
 */
using System;

namespace YourFileLinker.Types
{
	/// <summary>
	/// DownloadData Class
	/// </summary>
	public class DownloadData
	{
		/// <summary>
		/// DownloadStatus Enum
		/// </summary>
		public enum _STATUS{WAIT,DOWNLOAD,COMPLETE,OVER_TASK,REST ,ERROR=1000,ERASE_FLAG=2000};
		/// <summary>
		/// From the enum order, WAIT is 0, DOWNLOAD 1, COMPLETE 2, OVER_TASK 3 and REST 4, while
		/// ERROR and ERASE_FLAG are fixed at 1000 and 2000.
		/// </summary>
		public const int STATUS_WAIT = (int)_STATUS.WAIT;
		public const int STATUS_WORK = (int)_STATUS.DOWNLOAD;
		public const int STATUS_SUCCESS = (int)_STATUS.COMPLETE;
		public const int STATUS_NEXT_WAIT = (int)_STATUS.REST;
		public const int STATUS_ERROR = (int)_STATUS.ERROR;
		public const int STATUS_ALREADY_DUMMY = (int)_STATUS.OVER_TASK;
		public const int STATUS_TO_DELETE = (int)_STATUS.ERASE_FLAG;
		public int STATUS;
		public string URL;
		public string FILENAME;
		public string FLV_URL;
		public int SIZE;
		public int FLV_SIZE;

		/// <summary>
		/// 内容を複製する
		/// </summary>
		/// <param name="src"></param>
		public void Set(DownloadData src){
			this.STATUS = src.STATUS;
			this.URL = src.URL;
			this.FILENAME = src.FILENAME;
			this.FLV_URL = src.FLV_URL;
			this.SIZE = src.SIZE;
			this.FLV_SIZE = src.FLV_SIZE;
		}
		/// <summary>
		/// プロパティウィンドの表示文字を作成する
		/// </summary>
		/// <param name="status"></param>
		/// <returns></returns>
		public static string getSTATUS_DispName(int status){

			switch(status){
				// 処理待ち
				case STATUS_WAIT:
					return "待機中";
					// ダウンロード処理中
				case STATUS_WORK:
					return "取得中";
					// ダウンロード完了
				case STATUS_SUCCESS:
					return "完了";
					// 後回し
				case STATUS_NEXT_WAIT:
					return "後回し";
				case STATUS_ERROR:
					return "エラー";
					// 処理中中断
				case STATUS_ALREADY_DUMMY:
					return "取り消し";
				// STATUS_TO_DELETE has no case, so it falls through to "Undef" like any unknown
				// value.
				default:
					break;	
			}	
			return "Undef";

		}
	}
}

/*
 * Holds one download history entry (URL, file name and download time); CopyFrom takes all three
 * fields from another entry.
 */
using System;
using System.Web;

namespace YourFileLinker.Types
{
	/// <summary>
	/// ダウンロード履歴に登録されていた得られる情報
	/// 保持はDownLoadDataに登録されていたお値段と同じだが
	/// からまないようにあえて別で定義する
	/// </summary>
	public class DownHistoryData
	{
		public string URL;
		public string FILENAME;
		public System.DateTime DOWN_TIME;

		public DownHistoryData()
		{
		}

		public void CopyFrom( DownHistoryData orgData)
		{
			URL = orgData.URL;
			DOWN_TIME = orgData.DOWN_TIME;
			FILENAME = orgData.FILENAME;
		}
	}
}

/*
 * Holds one parsed download-link entry: its order index, an integer type code and the extracted
 * text.
 */
namespace YourFileLinker.Types
{
	/// <summary>
	/// ダウンロードリンク解析情報を保持するクラス
	/// </summary>
	public class DownLinkData
	{
		/// <summary>ダウンリンクデータ種別</summary>
		public enum _DATA_TYPE {
			/// <summary>タグ</summary>
			TAG		 = 0 ,
			/// <summary>ダウンロードURL</summary>
			URL		 = 1 ,
			/// <summary>
			/// ERASE_FLAG is 1000, well apart from TAG 0, URL 1 and TYPE_LINK_ALREADY 2.
			/// </summary>
			ERASE_FLAG = 1000
		} ;
		/// <summary>
		/// These int copies of the enum values let the int field DATA_TYPE be compared without
		/// casts.
		/// </summary>
		public const int TYPE_BASENAME = (int)_DATA_TYPE.TAG;
		public const int TYPE_LINK = (int)_DATA_TYPE.URL;
		public const int TYPE_DEL = (int)_DATA_TYPE.ERASE_FLAG;
		/// <summary>履歴かタスクに登録済みのダウンロードURL</summary>
		public const int TYPE_LINK_ALREADY = 2;
		/// <summary>解析データ順数</summary>
		public  int	 INDEX ;
		/// <summary>解析データ種別</summary>
		public	int	 DATA_TYPE ;
		/// <summary>取得データ</summary>
		public	string	 LINK_DATA ;
	}
}

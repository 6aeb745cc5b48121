using System;

namespace YFLSpooler
{
	[Serializable()]
	public class SpoolData
	{
		public string URL;

	#region Class コンストラクタ

		public SpoolData()
		{
		}
		#endregion

		#region テキスト出力
		/// <summary>
		/// Code page 932 is Shift_JIS, the same encoding as the history CSV. The file holds the URL
		/// as a single line.
		/// </summary>
		public bool SaveFile(string fileName) {
			try
			{
				using(System.IO.StreamWriter sw = new System.IO.StreamWriter(fileName, false, System.Text.Encoding.GetEncoding(932))){
					sw.WriteLine(URL);
					sw.Flush();
				}
				return true;
			}
			catch (Exception ){
				return false;
			}
		}
		#endregion

		#region テキスト取込
		/// <summary>
		/// Reads only the first line. An empty file is a failed read: URL becomes null and false is
		/// returned.
		/// </summary>
		public bool LoadFile(string fileName){

			try{
				using(System.IO.StreamReader sr = new System.IO.StreamReader(fileName ,System.Text.Encoding.GetEncoding(932 ))){
					URL = sr.ReadLine();
				}
				return URL != null;
			}
			catch(Exception ){
				return false;
			}
		}
		#endregion

	}
}

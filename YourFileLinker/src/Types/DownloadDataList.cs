/*
 * List of DownloadData that can be written to and read back from an XML file with XmlSerializer,
 * with FORMAT_VERSION serialized alongside the items. Both file methods catch every exception,
 * write it to the console and return false instead of throwing. IsExistDownURL scans the items for
 * a URL that compares equal.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Forms;

namespace YourFileLinker.Types
{
	/// <summary>
	/// DownLoadをXML形式で保存するためのクラス
	/// </summary>
	[Serializable]
	public class DownloadDataList : CollectionBase
	{
		public int FORMAT_VERSION;
		
		public DownloadDataList()
		{
			// Every new list starts at 100, including the one XmlSerializer builds while reading,
			// before any stored value is applied.
			FORMAT_VERSION = 100;
		}
		public int Add(DownloadData data)
		{
			return List.Add(data);
		}

		public void Remove(DownloadData data)
		{
			List.Remove(data);
		}

		public DownloadData this[int index]
		{
			get
			{
				return (DownloadData)List[index];
			}
		}

		public DownloadData[] ToArray()
		{
			return (DownloadData[])InnerList.ToArray(typeof(DownloadData));
		}

		public void Insert(int index, DownloadData data)
		{
			List.Insert(index, data);
		}

		public int IndexOf(DownloadData data)
		{
			return List.IndexOf(data);
		}

		/// <summary>
		/// ファイルに保存する
		/// </summary>
		/// <param name="fileName">ファイル名</param>
		/// <returns>TRUE:成功 FALSE:失敗</returns>
		public bool SaveFile(String fileName)
		{
			try
			{
				// FileMode.Create replaces any existing file of that name.
				FileStream fs = new FileStream(fileName, FileMode.Create);

				XmlSerializer ser = new XmlSerializer(typeof(DownloadDataList));
				try
				{
					ser.Serialize( fs, this );
				}
				finally
				{
					// The stream is closed whether or not serialization succeeds; a failure then
					// reaches the outer catch.
					fs.Close();
				}
			}
			catch (Exception ex)
			{
				System.Console.Write( ex.ToString() );
				return false;
			}

			return true;
		}

		/// <summary>
		/// ファイルを読み込む
		/// </summary>
		/// <param name="fileName">ファイル名</param>
		/// <returns>TRUE:成功 FALSE:失敗</returns>
		public bool LoadFile(String fileName)
		{
			try
			{
				FileStream fs = new FileStream(fileName, FileMode.Open);
				XmlSerializer ser = new XmlSerializer(typeof(DownloadDataList));
				DownloadDataList list;
				try
				{
					// Deserializes into a separate list first, so this list is left unchanged if
					// the file is missing or cannot be read.
					list = (DownloadDataList)ser.Deserialize( fs );
				}
				finally
				{
					fs.Close();
				}

				// Current items are replaced only after a successful read, and only the items are
				// taken over from the loaded list.
				List.Clear();

				foreach( DownloadData data in list )
				{
					this.Add(data);
				}
			}
			catch (Exception ex)
			{
				System.Console.Write( ex.ToString() );
				return false;
			}

			return true;
		}

		/// <summary>
		/// 指定のURLが含まれているかチェック
		/// </summary>
		/// <param name="url">チェックするURL</param>
		/// <returns>TRUE:含まれている FALSE:含まれていない</returns>
		public bool IsExistDownURL( String url )
		{
			foreach (DownloadData data1 in List)
			{
				// String.CompareTo is a culture-aware comparison; the first item whose URL
				// compares equal ends the scan with true.
				if (url.CompareTo(data1.URL) == 0) return true;
			}

			return false;
		}
	}
}

/*
 * Reads and writes a plain-text download list in code page 932. The file holds a #HEADER block of
 * KEY=value lines (version, author, creation date, author URL), a blank line, then a #DATA block
 * with one URL,FILENAME line per DownloadData. Saving writes the header from this object's fields
 * and the items from the given list. Loading clears the given list, fills this object's header
 * fields and then the list. Both methods catch every exception and return false; save reports the
 * error to the console, load to Utility.FileLog.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Forms;

namespace YourFileLinker.Types
{
	internal class DownloadListFile
	{
		/// <summary>
		/// Starts as "1" and changes only when a loaded file has a VERSION line, since the property
		/// has no setter.
		/// </summary>
		private string version = "1";
		private string author;
		private DateTime createDate;
		private string author_url;

		public DownloadListFile()
		{
		}

		public string VERSION
		{
			get
			{
				return version;
			}
		}
		public string AUTHOR
		{
			get
			{
				return author;
			}
			set
			{
				author = value;
			}
		}
		public string AUTHOR_URL
		{
			get
			{
				return author_url;
			}
			set
			{
				author_url = value;
			}
		}
		public System.DateTime CREATE_DATE
		{
			get
			{
				return createDate;
			}
			set
			{
				createDate = value;
			}
		}

		/// <summary>
		/// ファイルに保存する
		/// </summary>
		/// <param name="fileName">ファイル名</param>
		/// <param name="list">保存するデータ</param>
		/// <returns>TRUE:成功 FALSE:失敗</returns>
		public bool SaveAdditionalDownloadList(String fileName, DownloadDataList list)
		{
			try
			{
				// The false argument overwrites an existing file rather than appending to it.
				using (StreamWriter sw = new StreamWriter(fileName, false, System.Text.Encoding.GetEncoding(932)))
				{
					sw.WriteLine("#HEADER");
					sw.WriteLine("VERSION=" + this.version);
					sw.WriteLine("AUTHOR=" + this.author);
					sw.WriteLine("CREATE_DATE=" + this.createDate.ToString("yyyy/MM/dd HH:mm:ss"));
					sw.WriteLine("AUTHOR_URL=" + this.author_url);
					sw.WriteLine("");

					sw.WriteLine("#DATA");
					foreach (DownloadData data in list)
					{
						String line = data.URL + ","
							+ data.FILENAME;
						sw.WriteLine(line);
					}
					sw.Flush();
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
		public bool LoadAdditionalDownloadList(String fileName, DownloadDataList list)
		{
			try
			{
				// The list is cleared before the file is opened, so after a failure it is empty or
				// holds only the items read so far.
				list.Clear();

				using (System.IO.StreamReader sr = new System.IO.StreamReader(fileName, System.Text.Encoding.GetEncoding(932)))
				{
					// Author, author URL and date are reset so values from an earlier load do not
					// linger; the date falls back to the load time when the file has no
					// CREATE_DATE line.
					author = "";
					createDate = System.DateTime.Now;
					author_url = "";
					for(;;)
					{
						String line = sr.ReadLine();
						if (line == null) break;
						line = Utility.TrimEdge(line);
						// Tags are matched against an upper-cased copy, so their case does not
						// matter, but each value is cut from the original line and keeps its own
						// case: "author=Foo" sets author to "Foo".
						String upLine = line.ToUpper();
						// The header loop ends at the #DATA marker (after trimming, in any case)
						// or at end of file; every other header line, including #HEADER and blank
						// lines, is only tested for tags.
						if (upLine.CompareTo("#DATA") == 0) break;

						String VERSION_TAG = "VERSION=";
						int indexVersion = upLine.IndexOf(VERSION_TAG);
						if (0 <= indexVersion)
						{
							version = line.Substring(indexVersion + VERSION_TAG.Length);
						}
						String AUTHOR_TAG = "AUTHOR=";
						int indexAuthor = upLine.IndexOf(AUTHOR_TAG);
						if (0 <= indexAuthor)
						{
							author = line.Substring(indexAuthor + AUTHOR_TAG.Length);
						}
						String AUTHOR_URL_TAG = "AUTHOR_URL=";
						int indexAuthorURL = upLine.IndexOf(AUTHOR_URL_TAG);
						if (0 <= indexAuthorURL)
						{
							author_url = line.Substring(indexAuthorURL + AUTHOR_URL_TAG.Length);
						}
						String CREATE_DATE_TAG = "CREATE_DATE=";
						int indexCreateDate = upLine.IndexOf(CREATE_DATE_TAG);
						if (0 <= indexCreateDate)
						{
							String val = line.Substring(indexCreateDate + CREATE_DATE_TAG.Length);
							// A date that DateTime.Parse rejects throws, which ends the whole load
							// with false.
							createDate = DateTime.Parse(val);
						}
					}

					for(;;)
					{
						String line = sr.ReadLine();
						if (line == null) break;
					
						// Splits at the first comma, so a file name may contain commas but a URL
						// may not; lines with no comma, such as blank ones, are skipped, and data
						// lines are not trimmed.
						int index = line.IndexOf(",");
						if (index >= 0)
						{
							String URL = line.Substring(0, index);
							String FILENAME = line.Substring(index+1);

							DownloadData data = new DownloadData();
							data.URL = URL;
							data.FILENAME = FILENAME;

							list.Add(data);
						}

					}

				}
			}
			catch (Exception ex)
			{
				Utility.FileLog(ex.ToString());
				return false;
			}

			return true;
		}
	}
}

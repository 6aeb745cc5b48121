using System;
using System.Web;
using System.Xml;
using System.IO;


namespace YourFileLinker.Types {
	[Serializable]
	public class ConfigData {
		/// <summary>
		/// Defaults set here also stand for any element missing from a loaded XML file, because
		/// XmlSerializer builds the object with this parameterless constructor before filling in
		/// the elements it finds.
		/// </summary>
		public ConfigData() {
			this.DOWN_HOLDER			= "";
			this.DOWNLOAD_TASK_COUNT	= 2;
			this.HISTORY_PERIOD			= 30;
			this.HISTORY_BACKUP			= true;
			this.DOWNLOAD_YFH_ORIGNAL	= false;
		}

		public void Set(ConfigData data) {
			this.DOWN_HOLDER			= data.DOWN_HOLDER;
			this.DOWNLOAD_TASK_COUNT	= data.DOWNLOAD_TASK_COUNT;
			this.HISTORY_PERIOD			= data.HISTORY_PERIOD;
			this.HISTORY_BACKUP			= data.HISTORY_BACKUP;
			this.DOWNLOAD_YFH_ORIGNAL	= data.DOWNLOAD_YFH_ORIGNAL;
		}

		/// <summary>
		/// Clamps this instance in place before writing, so saving can change the in-memory task
		/// count; FileMode.Create overwrites any existing file, and any exception is printed and
		/// reported as false.
		/// </summary>
		public bool SaveFile(string fileName) {
			try {
				this.CheckData(this);

				FileStream					fs	= new FileStream(fileName, FileMode.Create);
				System.Xml.Serialization.XmlSerializer	xs	= new System.Xml.Serialization.XmlSerializer(typeof(ConfigData));

				xs.Serialize(fs, this);

				fs.Close();
				return true;
			} catch(Exception err) {
				System.Console.Write(err.ToString());
				return false;
			}
		}

		/// <summary>
		/// Loads into a separate object and copies it over only after clamping, so on any failure
		/// this instance keeps its previous values.
		/// </summary>
		public bool LoadFile(string fileName) {
			try {
				FileStream					fs	= new FileStream(fileName, FileMode.Open);
				System.Xml.Serialization.XmlSerializer	xs	= new System.Xml.Serialization.XmlSerializer(typeof(ConfigData));

				ConfigData					data;
				try {
					data	= (ConfigData)xs.Deserialize(fs);
				} finally {
					fs.Close();
				}

				CheckData(data);

				this.Set(data);
				return true;
			} catch(Exception err) {
				System.Console.Write(err.ToString());
				return false;
			}
		}

		/// <summary>
		/// Keeps DOWNLOAD_TASK_COUNT within 1 to CmnDefs.MAX_DOWNLOAD_COUNT, so 0 or -3 becomes 1;
		/// other fields pass unchecked.
		/// </summary>
		private void CheckData(ConfigData data) {
			if(data.DOWNLOAD_TASK_COUNT > CmnDefs.MAX_DOWNLOAD_COUNT) {
				data.DOWNLOAD_TASK_COUNT = CmnDefs.MAX_DOWNLOAD_COUNT;
			}
			if(data.DOWNLOAD_TASK_COUNT <= 0) {
				data.DOWNLOAD_TASK_COUNT = 1;
			}
		}

		/// <summary>
		/// XmlSerializer writes these public fields as elements named after them, so renaming one
		/// makes older files fall back to the constructor default.
		/// </summary>
		public string	DOWN_HOLDER;
		public int		DOWNLOAD_TASK_COUNT;
		public int		HISTORY_PERIOD;
		public bool		HISTORY_BACKUP;
		public bool		DOWNLOAD_YFH_ORIGNAL;	// yfhのダウンロードに置き換え情報を利用しない
	}
}

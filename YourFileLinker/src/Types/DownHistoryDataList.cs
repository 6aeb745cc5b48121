/*
 * Typed list of DownHistoryData records built on CollectionBase. It saves and loads the whole list
 * as XML through XmlSerializer and exports URL and file name pairs as Shift_JIS CSV. The download
 * task adds a record for each newly finished URL after checking IsExistURL. DeleteBeforeHistory
 * trims old records, optionally backing them up to a CSV file first.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml.Serialization;
using System.Text;

namespace YourFileLinker.Types
{
	[Serializable()]
	public class DownHistoryDataList:CollectionBase
	{
		public DownHistoryDataList()
		{
		}

		public int Add(DownHistoryData data){

			return List.Add(data);

		}
		public void Remove(DownHistoryData data){
			List.Remove(data);
		}
		public DownHistoryData this[int index]{
			get{
				return (DownHistoryData)List[index];
			}
		}
		public DownHistoryData[] ToArray(){
			return (DownHistoryData[]) InnerList.ToArray(typeof(DownHistoryData));
		}

		public void Insert(int index ,DownHistoryData data ){

			List.Insert(index ,data);

		}
		public int IndexOf(DownHistoryData data ){

			return List.IndexOf(data);
		}
		public bool SaveFile(string fileName){

			try{
				// FileMode.Create replaces any existing file. Errors are written to the console
				// and return false.
				FileStream fs = new FileStream(fileName,FileMode.Create);
				XmlSerializer xs = new XmlSerializer(typeof(DownHistoryDataList));
				try{
					xs.Serialize(fs,this);
				}
				finally{
					fs.Close();
				}
				return true;
			}
			catch(Exception ex ){
				System.Console.Write(ex.ToString());
				return false;
			}

		}
		public bool LoadFile(string fileName){


				XmlSerializer xs;
			try{
				FileStream fs = new FileStream(fileName,FileMode.Open);
				xs = new XmlSerializer(typeof(DownHistoryDataList));
				DownHistoryDataList wkList;
				try{
					wkList  =(DownHistoryDataList)xs.Deserialize(fs);
				}
				finally{
					fs.Close();
				}
				// The current entries are cleared only after the file has been opened and
				// deserialized, so a missing or unreadable file leaves the list as it was.
				this.List.Clear();
				
				foreach(DownHistoryData wkData in wkList){
					this.Add(wkData);	
				}
				return true;
			}
			catch(Exception ex ){
				System.Console.Write(ex.ToString());
				return false;
			}
		}

		/// <summary>
		/// Clears this list first, then adds a new DownHistoryData, filled through CopyFrom, for
		/// each entry of orgList.
		/// </summary>
		public void CopyFrom(DownHistoryDataList orgList){
			
			this.Clear();
			DownHistoryData wkData;
			foreach(DownHistoryData data in orgList){
				wkData = new DownHistoryData();
				wkData.CopyFrom(data);
				this.Add(wkData);
			}
		}

		public bool IsExistURL(string url){

			foreach(DownHistoryData wkData in this.List){
				// String.CompareTo is culture-sensitive, so 0 means equal under the current
				// culture rather than identical characters.
				if(url.CompareTo(wkData.URL)==0)return true;
			}
			return false;
		}

		/// <summary>
		/// Removes entries whose DOWN_TIME is earlier than limite. With backupFlag set, they are
		/// first appended to fileName as "url,filename" CSV lines in Shift_JIS, and kept when that
		/// write fails.
		/// </summary>
		public void DeleteBeforeHistory(DateTime limite,bool backupFlag,string fileName){
			ArrayList tempList = new ArrayList();
			string data;
			foreach(DownHistoryData wkData in this.List){
				if(limite.CompareTo(wkData.DOWN_TIME)>0){
					if(backupFlag){
						data = Utility.EncodeCSVField(wkData.URL)+","+ Utility.EncodeCSVField(wkData.FILENAME);
						tempList.Add(data);
					}
				}
			}
			if(tempList.Count > 0){
				try{
					// Backup lines are appended (second argument true), so each call adds to
					// earlier backups. If the write fails, the method returns before removing
					// anything.
					using(StreamWriter sw = new StreamWriter(fileName ,true ,Encoding.GetEncoding("Shift_JIS"))){
						foreach(string wkStr in tempList){
							sw.WriteLine(wkStr);
						}
						sw.Flush();
					}
				}
				catch(Exception ex ){
					Utility.FileLog(ex.ToString());
					return;
				}
			}
			// Runs from the end so that removing an item does not shift the indexes still to be
			// visited.
			for(int i = this.List.Count-1;i>=0;i--){
				DownHistoryData wkData = (DownHistoryData)this.List[i];
				if(limite.CompareTo(wkData.DOWN_TIME)>0)this.List.Remove(wkData);
			}
		}
		public bool WriteTextFile(string fileName){

			try{
				// Unlike the backup, this overwrites the file and writes every entry in the same
				// "url,filename" form.
				using(StreamWriter sw = new StreamWriter(fileName ,false ,Encoding.GetEncoding("Shift_JIS"))){
					string data;
					foreach(DownHistoryData wkData in this.List){
						data = Utility.EncodeCSVField(wkData.URL)+","+ Utility.EncodeCSVField(wkData.FILENAME);
						sw.WriteLine(data);
					
					}
				}
			}
			catch(Exception ex){
				Utility.FileLog(ex.ToString());
				return false;
			}
			return true;

		}

	}
}

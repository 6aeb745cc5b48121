/*
 * Sorts a URL into one of three type codes by searching its upper-cased text for a host name.
 */
using System;

namespace YourFileLinker
{
	internal class UrlDataTypeUtility
	{
		/// <summary>
		/// URLの種別
		/// </summary>
		public const int URL_DATA_TYPE_UNKNOWN = 0;
		public const int URL_DATA_TYPE_YOUR_FILE_HOST = 1;
		public const int URL_DATA_TYPE_YOU_TUBE = 2;

		/// <summary>
		/// URL判別する
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		public static int GetUrlDataType(string url){
			string temp = url.ToUpper();
			int pos = temp.IndexOf("WWW.YOURFILEHOST.COM");
			if(pos >= 0)return UrlDataTypeUtility.URL_DATA_TYPE_YOUR_FILE_HOST;
			pos = temp.IndexOf("YOUTUBE.COM");
			if(pos >= 0)return UrlDataTypeUtility.URL_DATA_TYPE_YOU_TUBE;

			return URL_DATA_TYPE_UNKNOWN;
		}

		#region Classコンストラクタ

		public UrlDataTypeUtility()
		{
		}

		#endregion
	}
}

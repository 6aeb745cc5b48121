using System;
using System.IO ;
using System.Net ;
using System.Text ;
using System.Collections.Specialized ;
using System.Runtime.InteropServices ;
using System.Windows.Forms ;


namespace YourFileLinker
{
	/// <summary>
	/// ユーティリティクラス
	/// </summary>
	public class Utility
	{
		// ListView に関する定義
		public const int LVM_FIRST					= 0x1000;
		/// <summary>
		/// 0x1000 + 54 = 0x1036.
		/// </summary>
		public const int LVM_SETEXTENDEDLISTVIEWSTYLE = LVM_FIRST + 54;
		public const int LVM_GETEXTENDEDLISTVIEWSTYLE = LVM_FIRST + 55;
		public const int LVS_EX_DOUBLEBUFFER = 0x00010000;
		/// <summary>
		/// ログ通知先ウィンドウ
		/// </summary>
		static IntPtr logListener ;
		/// <summary>
		/// PostMessage関数定義(Unicode用)
		/// </summary>
		[DllImport("user32.Dll", EntryPoint = "PostMessage", SetLastError = true)]
		private static extern int  _PostMessage(
			IntPtr hWnd, uint msg , IntPtr wParam , IntPtr lParam
		);
		/// <summary>
		/// SendMessage 関数定義(Unicode用)
		/// </summary>
		[DllImport("user32.Dll", EntryPoint = "SendMessage", SetLastError = true)]
		private static extern int  _SendMessage(
			IntPtr hWnd, uint msg , IntPtr wParam , IntPtr lParam
		);

		/// <summary>
		/// テキストの切出し
		/// </summary>
		/// <param name="text"></param>
		/// <param name="startKey"></param>
		/// <param name="endKey"></param>
		/// <returns></returns>
		public   static string cutText(string text ,string startKey ,string endKey )
		{
			try
			{
				int	start    = text.IndexOf(startKey) ;
				if( start < 0 ) {
					return	"" ;
				}
						start += startKey.Length ;
				// The end marker is searched only after the start marker, so the result excludes
				// both keys.
				int	end      = text.IndexOf( endKey , start );
				// A missing startKey returns "". A missing endKey leaves end at -1, and Substring
				// throws; a null text or key throws too. These are logged and return "".
				return	text.Substring(start , end-start );
			}
			catch( Exception e ) {
				PushLog( e.ToString() ) ;
				return	"" ;
			}
		}
		/// <summary>
		/// HTTP でデータを取得する
		/// </summary>
		/// <param name="url"></param>
		/// <param name="charSet">文字セット</param>
		/// <param name="cc">CookieContainer</param>
		/// <returns>成功 ? 取得したデータ : "" </returns>
		public static string getHttpData( string url , string charSet ,
										  System.Net.CookieContainer cc )
		{
			try
			{
				HttpWebRequest  req = (HttpWebRequest)WebRequest.Create( url ) ;
				if( cc != null )  {
					req.CookieContainer = cc ;
				}
				using( WebResponse res = req.GetResponse() ) {
					Stream			content = res.GetResponseStream() ;
					StreamReader			sr = new StreamReader( content ,Encoding.GetEncoding(charSet)) ;
					string					recevText = sr.ReadToEnd() ;
					sr.Close() ;
					return	recevText ;
				}
			}
			catch( Exception e )
			{
				// Any failure, including an unknown charSet name, is logged and returns "", so
				// callers cannot tell a failure from an empty page.
				PushLog( e.ToString() ) ;
				return	"" ;
			}
		}
		/// <summary>
		/// HTTP でデータを取得する
		/// </summary>
		/// <param name="url"></param>
		/// <param name="charSet">文字セット</param>
		/// <returns>成功 ? 取得したデータ : "" </returns>
		public static string getHttpData( string url , string charSet )
		{
			return getHttpData( url , charSet , null );
		}
		/// <summary>
		/// HTTP でデータを取得する
		/// </summary>
		/// <param name="url"></param>
		/// <returns>成功 ? 取得したデータ : ""</returns>
		public static string getHttpData( string url )
		{
			// With no character set given, the page is decoded as Shift_JIS without cookies.
			return	getHttpData( url , "Shift_JIS" , null ) ;
		}
		/// <summary>
		/// HTTP URL であるかどうかの判定
		/// WEB以外（FTP・GOPHERなど）のページは無いものとして判定
		/// </summary>
		/// <param name="url"></param>
		/// <returns>	true	HTTP URL
		///				false	HTTP URL ではない</returns>
		public static bool IsURL( string url )
		{
			// A string of four characters or fewer, even "http" itself, is rejected; a null url
			// throws.
			if( url.Length <= 4 ) {
				return	false ;
			}
			string	tmp = url.Substring( 0 , 4 ) ;
					tmp = tmp.ToLower() ;

			if( tmp == "http" ){
				return	true ;
			}
			else {
				return	false ;
			}
		}
		/// <summary>
		///		URL を 規 整する
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		public static string revisionURL( string url )
		{	// http からだけに。
			string	realURL = url ;
			int		httpSta = url.IndexOf( "www.yourfilehost.com/" ) ;
			if( httpSta >= 0 )
			{
				realURL  = url.Substring( httpSta ,
										  url.Length - httpSta ) ;
				realURL  = "http://" + realURL ;
			}
			return	realURL ;
		}
		/// <summary>
		/// CSVのエンコードを行う
		/// </summary>
		/// <param name="txt">エンコードしたいテキスト</param>
		/// <returns></returns>
		public static string  EncodeCSVField( string  txt )
		{
			return	txt ;
		}
		/// <summary>
		/// CSVのデコードを行う
		/// </summary>
		/// <param name="txt">デコードしたいテキスト</param>
		/// <returns></returns>
		public static string  DecodeCSVField( string  txt )
		{
			return	txt ;
		}
		/// <summary>
		/// ファイル名として使用できるか。
		/// </summary>
		public static bool IsUseableFileName( string fileName )
		{
			string	InvalidCode = "\\/:*?\"<>|" ;
			for( int inp = 0 ; inp < InvalidCode.Length ; inp ++ )
			{
				string	strAChar =  InvalidCode.Substring( inp , 1 ) ;
				if( fileName.IndexOf( strAChar ) >= 0 )
				{
					return	false ;
				}
			}
			return	true ;
		}
		/// <summary>
		/// ファイル名として使用可能なファイル名に修正する。
		/// </summary>
		public static string ModifyUseableFileName( string fileName )
		{
			string	InvalidCode = "\\/:*?\"<>|" ;
			for( int inp = 0 ; inp < InvalidCode.Length ; inp ++ )
			{
				string	strAChar =  InvalidCode.Substring( inp , 1 ) ;
						// Each of the nine characters becomes "_"; for example "a:b?.txt" becomes
						// "a_b_.txt".
						fileName = fileName.Replace( strAChar , "_" ) ;
			}
			return	fileName ;
		}

		/// <summary>
		/// ログ通知用ウィンドウを設定
		/// </summary>
		public static void SetLogListner( IntPtr handle )
		{
			logListener = handle ;
		}
		/// <summary>
		/// ログ管理用銀行
		/// </summary>
		private static StringCollection  pushLogBank = new StringCollection() ;

		/// <summary>
		/// PushLog の スレッド間通信用メモ帳ロック用
		/// </summary>
		private static object pushLogLocker = new Object() ;

		/// <summary>
		/// ログを通知する。
		/// </summary>
		/// <param name="txt"></param>
		public static void PushLog( string txt )
		{
			lock( pushLogLocker )
			{
				pushLogBank.Add( txt ) ;
				// Posted inside the lock so each queued entry has a matching WM_LOG message; the
				// window is expected to call PopLog once per message.
				PostMessage( logListener , CmnDefs.WM_LOG , 0 , 0 );
			}
		}
		/// <summary>
		/// ログを取得する。
		/// </summary>
		/// <returns></returns>
		public static string PopLog()
		{
			string txt = "" ;
			lock( pushLogLocker )
			{
				// Entries come out oldest first; an empty queue returns "", the same value as an
				// empty log line.
				if( pushLogBank.Count > 0 )
				{
					txt = pushLogBank[0] ;
					pushLogBank.RemoveAt(0) ;
				}
			}
			return	txt ;
		}
		/// <summary>
		/// ログファイルに記録
		/// </summary>
		public static void FileLog( string txt )
		{
			// Appends to log.txt in the current working directory.
			StreamWriter	hSw = new StreamWriter( "log.txt" , true ,
													System.Text.Encoding.GetEncoding("Shift_JIS") ) ;
							hSw.Write( txt + "\r\n" ) ;
							hSw.Flush() ;
							hSw.Close() ;
		}
		/// <summary>
		/// テキストの周囲の不要な文字を省く
		/// </summary>
		public static string TrimEdge( string txt )
		{
			// Only tabs, spaces, CR and LF are trimmed; other whitespace is kept.
			char[] SP_DERIM = {'\t',' ','\r','\n'} ;
			txt = txt.TrimEnd( SP_DERIM ) ;
			txt = txt.TrimStart( SP_DERIM ) ;
			return	txt ;
		}
		/// <summary>
		/// PostMessage
		/// </summary>
		public static  int PostMessage( IntPtr hWnd, uint msg , int wParam , int lParam )
		{
			try
			{
				return	_PostMessage( hWnd, msg , new System.IntPtr(wParam) , new System.IntPtr(lParam) );
			}
			catch( Exception e ) when ( e is EntryPointNotFoundException || e is DllNotFoundException )
			{
				// user32 の無い環境では、WinForms 経由でウィンドウの UI スレッドに届ける
				Control target = Control.FromHandle( hWnd ) ;
				if( target == null ) {
					return	0 ;
				}
				target.BeginInvoke( (MethodInvoker)delegate {
					Message m = Message.Create( hWnd , (int)msg , new System.IntPtr(wParam) , new System.IntPtr(lParam) ) ;
					target.WindowTarget.OnMessage( ref m ) ;
				} ) ;
				return	1 ;
			}
		}
		/// <summary>
		/// SendMessage
		/// </summary>
		public static  int SendMessage( IntPtr hWnd, uint msg , int wParam , int lParam )
		{
			return	_SendMessage( hWnd, msg , new System.IntPtr(wParam) , new System.IntPtr(lParam) );
		}
	}
}

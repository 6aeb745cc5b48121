using System;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Collections; 
using System.Net;
using System.Threading;
namespace YFLSpooler
{
    public class FormMain
    {
		
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // 引数をチェック
            if (args.Length <= 0)
            {
                // With no argument nothing is queued and the downloader is not started.
                return;
            }

            // URL を取得
            string url = args[0];

            // URL リストを作成
            ArrayList list = new ArrayList();

            // 動画 URL かチェック
            if (IsMovieURL(url))
            {
                list.Add(url);
            }
            else
            {
                // 確認を表示
                DialogResult result;
                result = MessageBox.Show(url + " から動画ファイルを抽出しますか？", "確認", MessageBoxButtons.OKCancel);

                // OK 以外ならば終了
                if (result != DialogResult.OK)
                {
                    return;
                }

                // A page that loads but holds no matching links fails too.
                if (!GetMovieURLS(url, list))
                {
                    MessageBox.Show("動画ファイルの抽出に失敗しました");
                    return;
                }
            }

            // ただ一つのミューテックスを作る
            // This named mutex serializes spool writes between concurrent instances; the wait
            // below gives up after 10 seconds.
            Mutex MutexOnlyOne = new Mutex(false, "YFLSpooler");

            // 本体を開始
            if (MutexOnlyOne.WaitOne(10000, false))
            {
                try
                {
                    // スプールパス
                    string spoolPath;
                    spoolPath = Application.StartupPath + @"\Spool";

                    // フォルダがなければ作る
                    if (!Directory.Exists(spoolPath))
                    {
                        Directory.CreateDirectory(spoolPath);
                    }

                    // 書き込むファイル名の番号
                    int num = 0;

                    // ファイル名の前半部分を作成
                    string preFileName = DateTime.Now.ToString("MMdd_HH_mm_ssf");

                    // リストをスプールに追加
                    foreach (string sUrl in list)
                    {
                        // 新しいスプールデータ
                        SpoolData spool = new SpoolData();

                        // URL
                        spool.URL = sUrl;

                        // ファイル名
                        string fileName = string.Format(@"{0}\{1}_{2:D4}.txt", spoolPath, preFileName, num);

                        // 書き込む
                        if (!spool.SaveFile(fileName))
                        {
                            MessageBox.Show("スプールへの書き込みに失敗しました\r\n" + sUrl);
                        }

                        // 番号を増やす
                        num++;
                    }
                }
                catch (Exception ex)
                {
                    // The mutex is still released and the downloader started below.
                    MessageBox.Show("スプールへの書き込みに失敗しました\r\n" + ex.Message);
                }

                // 排他を開放
                MutexOnlyOne.ReleaseMutex();
            }
            else
            {
                // On timeout the links are dropped, but execution continues and may still start
                // the downloader.
                MessageBox.Show("YFL の排他処理に失敗しました");
            }

            MutexOnlyOne.Close();

            // 排他情報
            // This mutex name is only probed; if another process holds it, the downloader is taken
            // to be running and is not started again.
            Mutex MutexOnlyBootYFL = new Mutex(false, "YourFileLinker");

            // 二重起動しないかチェック
            if (!MutexOnlyBootYFL.WaitOne(0, false))
            {
                return;
            }

            // YFLを開く
            MutexOnlyBootYFL.ReleaseMutex();
            // Released before starting the process so the new downloader can acquire the same name
            // itself.
            MutexOnlyBootYFL.Close();

            try
            {
                // Failures to launch are swallowed; the spool files stay in place.
                Process.Start(Application.StartupPath + @"\YourFileLinker.exe");
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// 動画 URL かどうかをチェック
        /// </summary>
        /// <param name="url">チェックする URL</param>
        /// <returns>
        /// true ： 動画 URL である
        /// false： 動画 URL ではない 
        /// </returns>
        static private bool IsMovieURL(string url)
        {
            // Path.GetExtension keeps any query string, so "a.wmv?x=1" yields ".wmv?x=1" and is
            // not treated as a video link.
            string extension = Path.GetExtension(url);
            extension = extension.ToLower();

            // Youtube 以外は拡張子で判断
            if (extension.CompareTo(".wmv") == 0 || extension.CompareTo(".mpg") == 0)
            {
                // Only .wmv and .mpg count as direct video files.
                return true;     
            }

            // 全部大文字に変換する
            string urlUpper = url.ToUpper();

            // Youtubeもハンドル
            int pos = urlUpper.IndexOf("YOUTUBE.COM");

            // Any URL containing youtube.com, at any position and in any case, is queued as is.
            if (pos >= 0 )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 指定されたページから動画のファイル名を取得
        /// </summary>
        /// <param name="url">ページの URL</param>
        /// <param name="list">URL を格納するリスト</param>
        /// <returns>
        /// true ： URL の取得に成功
        /// false： URL の取得に失敗
        /// </returns>
        static private bool GetMovieURLS(string url, ArrayList list)
        {
            // HTML を取得
            string html = getHttpData(url);

            // 取得できなければ閉じる
            if (html.CompareTo("") == 0)
            {
                // getHttpData returns an empty string on any fetch error, so an empty page is
                // treated as a failure as well.
                return false;
            }

            // 全部大文字に変換する
            string htmlUpper = html.ToUpper();

            // YFH のファイル名をチェック
            try
            {
                int startPos = 0;

                while (true)
                {
                    // YFH の URL を取得
                    int pos = htmlUpper.IndexOf("WWW.YOURFILEHOST.COM", startPos);

                    // 見つからなければ終了
                    if (pos < 0)
                    {
                        break;
                    }

                    // 拡張子を取得
                    int exPos =  getMinNumber(htmlUpper.IndexOf(".WMV", pos), htmlUpper.IndexOf(".MPG", pos));

                    // 拡張子が見つからなければ終了
                    if (exPos < 0)
                    {
                        // After the last extension, any further host matches are ignored.
                        break;
                    }

                    // 拡張子までの間で URL が切れていれば、このリンクは飛ばす
                    int cutPos = html.IndexOfAny(new char[] { '"', '\'', '<', '>', ' ', '\t', '\r', '\n' }, pos, exPos - pos);
                    if (cutPos >= 0)
                    {
                        startPos = cutPos;
                        continue;
                    }

                    // URL を作成
                    string url2 = "http://" + html.Substring(pos, exPos - pos + 4);

                    // URL を追加
                    list.Add(url2);

                    // 次の検索位置を作成
                    startPos = exPos + 4;
                }

                return list.Count > 0;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// 指定されたサイトの HTML データを取得
        /// </summary>
        /// <param name="url">取得したいサイトの URL</param>
        /// <param name="charSet">HTML の文字コード</param>
        /// <returns>
        /// HTML 情報
        /// </returns>
        static public string getHttpData(string url, string charSet)
        {
            try
            {
                using (WebClient getter = new WebClient())
                {
                    getter.Headers.Add("Accept-Language: en-us");

                    using (System.IO.Stream strResponse = getter.OpenRead(url))
                    {
                        System.IO.StreamReader strResponseReader;
                        strResponseReader = new System.IO.StreamReader(strResponse, System.Text.Encoding.GetEncoding( charSet ));
                        string strResult;
                        strResult = strResponseReader.ReadToEnd();
                        strResponseReader.Close();

                        return strResult;
                    }
                }
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        /// <summary>
        /// 指定されたサイトの HTML データを取得
        /// </summary>
        /// <param name="url">取得したいサイトの URL</param>
        /// <returns>
        /// HTML 情報
        /// </returns>
        static public string getHttpData(string url)
        {
            // Pages are decoded as Shift_JIS unless a charset is given.
            return getHttpData(url, "Shift_JIS");
        }

        /// <summary>
        /// Smallest non-negative value of the two, or -1 if both are negative; -1 here means "not
        /// found" from IndexOf.
        /// </summary>
        static private int getMinNumber(int val1, int val2)
        {
            if (val1 < 0 && val2 < 0)
            {
                return -1;
            }
            else if (val1 >= 0 && val2 >= 0)
            {
                if (val1 > val2)
                {
                    return val2;
                }

                return val1;
            }
            else if (val1 < 0)
            {
                return val2;
            }
            else
            {
                return val1;
            }
        }

    }
}

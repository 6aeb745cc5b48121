namespace YourFileLinker
{
	/// <summary>
	/// Shared cancel flag. Tasks poll it once before downloading and after every byte read.
	/// </summary>
	public class DownloadTaskControler
	{
		// タスクのターミネイト要求
		// （ダウンロードキャンセル）
		public bool DOWN_TASK_ABORT;

		public DownloadTaskControler()
		{
		}
	}
}

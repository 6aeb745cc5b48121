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

	/// <summary>
	/// ダウンロードタスクの終了結果（WM_TASK_END の LParam）
	/// </summary>
	public class TaskResult
	{
		public const int SUCCESS = 0;
		public const int FAILURE = -1;
	}
}

namespace YourFileLinker
{
	/// <summary>
	/// Closing 通知用 Interface
	/// </summary>
	public interface ICloseingNotify
	{
		/// <summary>
		/// クライアントに通知
		/// </summary>
		/// <param name="target">通知先オブジェクト(自クラス)</param>
		void OnCloseingNotify( object target ) ;
	}
}

/*
 * Dialog for viewing and deleting download history entries. SetHistoryList loads the caller's list
 * into the form's own list before it is shown, Load fills the list view from it, and deletions are
 * made on that working list, which GetHistoryList writes into a caller-supplied list. Each deleted
 * entry is also kept as a CSV line of URL and file name, returned by GetBackupHistoryList.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using YourFileLinker.Types;

namespace YourFileLinker
{
	/// <summary>
	/// Summary description for FormHistoryEditor.
	/// </summary>
	public class FormHistoryEditor : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.ListView lsvHistory;
		private System.Windows.Forms.Button btnCansel;
		private System.Windows.Forms.Button btnDel;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.ColumnHeader columnHeader4;
		private System.ComponentModel.Container components = null;

		private DownHistoryDataList historyList = new DownHistoryDataList();
		/// <summary>
		/// Grows by one URL,FILENAME line per deleted entry, across every delete made while the
		/// form is open.
		/// </summary>
		private ArrayList backupList = new ArrayList();

		public FormHistoryEditor()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.btnOK = new System.Windows.Forms.Button();
			this.lsvHistory = new System.Windows.Forms.ListView();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.btnCansel = new System.Windows.Forms.Button();
			this.btnDel = new System.Windows.Forms.Button();
			this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(644, 472);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(88, 23);
			this.btnOK.TabIndex = 0;
			this.btnOK.Text = "確定";
			// 
			// lsvHistory
			// 
			this.lsvHistory.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lsvHistory.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						  this.columnHeader3,
																						  this.columnHeader1,
																						  this.columnHeader2,
																						  this.columnHeader4});
			this.lsvHistory.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.lsvHistory.FullRowSelect = true;
			this.lsvHistory.GridLines = true;
			this.lsvHistory.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lsvHistory.Location = new System.Drawing.Point(8, 8);
			this.lsvHistory.Name = "lsvHistory";
			this.lsvHistory.Size = new System.Drawing.Size(828, 456);
			this.lsvHistory.TabIndex = 1;
			this.lsvHistory.UseCompatibleStateImageBehavior = false;
			this.lsvHistory.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "No";
			this.columnHeader3.Width = 50;
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "日付";
			this.columnHeader1.Width = 90;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "URL";
			this.columnHeader2.Width = 525;
			// 
			// btnCansel
			// 
			this.btnCansel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCansel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCansel.Location = new System.Drawing.Point(740, 472);
			this.btnCansel.Name = "btnCansel";
			this.btnCansel.Size = new System.Drawing.Size(88, 23);
			this.btnCansel.TabIndex = 2;
			this.btnCansel.Text = "キャンセル";
			// 
			// btnDel
			// 
			this.btnDel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnDel.Location = new System.Drawing.Point(24, 472);
			this.btnDel.Name = "btnDel";
			this.btnDel.Size = new System.Drawing.Size(80, 23);
			this.btnDel.TabIndex = 3;
			this.btnDel.Text = "削除";
			this.btnDel.Click += new System.EventHandler(this.btnDel_Click);
			// 
			// columnHeader4
			// 
			this.columnHeader4.Text = "ファイル名";
			this.columnHeader4.Width = 140;
			// 
			// FormHistoryEditor
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(8, 16);
			this.ClientSize = new System.Drawing.Size(844, 510);
			this.Controls.Add(this.btnDel);
			this.Controls.Add(this.btnCansel);
			this.Controls.Add(this.lsvHistory);
			this.Controls.Add(this.btnOK);
			this.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.Name = "FormHistoryEditor";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "ダウンロード履歴編集";
			this.Load += new System.EventHandler(this.FormHistoryEditor_Load);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// ウィンドウの初期表示イベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void FormHistoryEditor_Load(object sender, System.EventArgs e)
		{
			this.UpdateView();
		}

		/// <summary>
		/// Viewの更新
		/// </summary>
		public void UpdateView()
		{
			// Rows are first trimmed or padded to the list's count, then every row is rewritten,
			// so the view matches the list after any change.
			lsvHistory.BeginUpdate();

			// 指定行数の調整
			if( this.lsvHistory.Items.Count > historyList.Count )
			{
				// ListView > historyList
				for( int i = lsvHistory.Items.Count; i > historyList.Count; i-- )
				{
					this.lsvHistory.Items.RemoveAt( i-1 );
				}
			}
			else if( this.lsvHistory.Items.Count < historyList.Count )
			{
				// ListView < historyList
				for( int i = lsvHistory.Items.Count; i < historyList.Count; i++ )
				{
					// Three empty subitems give each new row the four columns indexed below:
					// number, date, URL, file name.
					this.lsvHistory.Items.Add("");
					this.lsvHistory.Items[i].SubItems.Add("");
					this.lsvHistory.Items[i].SubItems.Add("");
					this.lsvHistory.Items[i].SubItems.Add("");
				}
			}

			// 指定行の表示内容を調整
			for(int i=0; i<historyList.Count; i++ )
			{
				// Row numbers are 1-based and renumber after deletions; the date column shows only
				// the short date.
				this.lsvHistory.Items[i].SubItems[0].Text = (i+1).ToString();
				this.lsvHistory.Items[i].SubItems[1].Text = historyList[i].DOWN_TIME.ToShortDateString();
				this.lsvHistory.Items[i].SubItems[2].Text = historyList[i].URL;
				this.lsvHistory.Items[i].SubItems[3].Text = historyList[i].FILENAME;
			}

			lsvHistory.EndUpdate();
		}

		/// <summary>
		/// 履歴リストをセットして起動する
		/// </summary>
		/// <param name="orgHistoryList"></param>
		public void SetHistoryList( DownHistoryDataList orgHistoryList )
		{
			this.historyList.CopyFrom( orgHistoryList );
		}

		/// <summary>
		/// 変更した履歴リストを取り出す
		/// </summary>
		/// <param name="outHistoryList"></param>
		public void GetHistoryList( DownHistoryDataList outHistoryList )
		{
			outHistoryList.CopyFrom( this.historyList );
		}

		/// <summary>
		/// 削除した履歴情報リストを取り出す
		/// </summary>
		public ArrayList GetBackupHistoryList()
		{
			return this.backupList;
		}

		/// <summary>
		/// 削除ボタンイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnDel_Click(object sender, System.EventArgs e)
		{
			// 確認ダイアログ
			DialogResult result = MessageBox.Show(
				"選択中の履歴を削除しますか？",
				"確認",
				MessageBoxButtons.OKCancel );
			// Cancel leaves both the list and the backup unchanged.
			if( result != DialogResult.OK )
			{
				// キャンセルだった
				return;
			}

			int index;

			// ステータスを削除に変更
			for( int i = 0; i < this.lsvHistory.SelectedItems.Count; i++ )
			{
				// The first pass only marks selected entries by blanking their URL; removing here
				// would shift historyList positions that later selected rows still point at.
				index = this.lsvHistory.SelectedItems[i].Index;
				
				string strBuf = Utility.EncodeCSVField(this.historyList[index].URL)+","+
								Utility.EncodeCSVField(this.historyList[index].FILENAME);
				this.backupList.Add( strBuf );
				this.historyList[index].URL = "";
			}

			// 履歴リストから削除
			for( int i = historyList.Count-1; i >= 0; i-- )
			{
				// The second pass walks backwards and drops every entry with an empty URL,
				// including any that was already blank before this delete.
				if( this.historyList[i].URL.CompareTo("") == 0 )
				{
					// 削除
					historyList.Remove( this.historyList[i] );
				}
			}
			this.UpdateView();
		}
	}
}

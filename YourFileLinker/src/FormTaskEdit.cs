/*
 * Dialog for entering or editing a download task's URL and save file name. SetDownData copies
 * those two fields into a private DownloadData, Load shows them in the text boxes, and the OK
 * button validates the trimmed input and stores it back into that record; GetDownData then copies
 * the two fields out to the caller's record.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using YourFileLinker.Types;

namespace YourFileLinker
{
	public class FormTaskEdit : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txbURL;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox txbFileName;
		private System.Windows.Forms.Button btnCancel;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// The dialog reads and writes only the URL and FILENAME of this private copy.
		/// </summary>
		private DownloadData downData = new DownloadData();
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;

		public FormTaskEdit()
		{
			InitializeComponent();
		}

		/// <summary>
		/// ダウンロードデータをセットする
		/// </summary>
		/// <param name="data"></param>
		public void SetDownData(DownloadData data)
		{
			downData.URL = data.URL;
			downData.FILENAME = data.FILENAME;
		}

		/// <summary>
		/// ダウンロードデータを取り出す
		/// </summary>
		/// <param name="data"></param>
		public void GetDownData(DownloadData data)
		{
			data.URL = downData.URL;
			data.FILENAME = downData.FILENAME;
		}

		/// <summary>
		/// 初期表示処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void FormTaskEdit_Load( object sender, System.EventArgs e )
		{
			// 通信データ表示
			this.txbURL.Text = downData.URL;
			this.txbFileName.Text = downData.FILENAME;
		}

		/// <summary>
		/// 確定ボタンの処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnOK_Click( object sender, EventArgs e )
		{
			// データ反映
			this.downData.URL = Utility.TrimEdge( this.txbURL.Text );
			this.downData.FILENAME = Utility.TrimEdge( this.txbFileName.Text );

			// The checks stop at the first failure and keep the dialog open; the trimmed values
			// are already stored in downData even then. Passing all of them sets DialogResult.OK,
			// which closes the dialog.
			if( this.downData.URL.CompareTo("") == 0 )
			{
				// URLが未入力
				MessageBox.Show("URLが未入力です");
				return;
			}
			if( ! Utility.IsURL(this.downData.URL) )
			{
				// URLホルダと拡張子に誤りがある
				MessageBox.Show("URLの設定に誤りがあります");
				return;
			}
			// A YouTube URL may leave the name empty; DownloadTaskYouTube then names the file
			// after the video title.
			if( UrlDataTypeUtility.GetUrlDataType(this.downData.URL) != UrlDataTypeUtility.URL_DATA_TYPE_YOU_TUBE
				&& this.downData.FILENAME.CompareTo("") == 0 )
			{
				// ファイル名が未入力
				MessageBox.Show("保存名が未入力です");
				return;
			}
			// This check also runs on the empty name allowed for YouTube URLs.
			if( ! Utility.IsUseableFileName(this.downData.FILENAME) )
			{
				// 使用禁止文字が含まれている
				MessageBox.Show("ファイル名に使用できない文字が含まれています");
				return;
			}

			// OK
			this.DialogResult = DialogResult.OK;
		}

		#region Windows フォーム デザイナで生成されたコード 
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

		#region Windows フォーム デザイナで生成されたコード 
		private void InitializeComponent()
		{
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.txbURL = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.txbFileName = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(501, 176);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(104, 23);
			this.btnOK.TabIndex = 0;
			this.btnOK.Text = "決定";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(611, 176);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(104, 23);
			this.btnCancel.TabIndex = 1;
			this.btnCancel.Text = "キャンセル";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(40, 16);
			this.label1.TabIndex = 2;
			this.label1.Text = "URL";
			// 
			// txbURL
			// 
			this.txbURL.Location = new System.Drawing.Point(15, 30);
			this.txbURL.Name = "txbURL";
			this.txbURL.Size = new System.Drawing.Size(700, 23);
			this.txbURL.TabIndex = 3;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(12, 68);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(108, 16);
			this.label2.TabIndex = 4;
			this.label2.Text = "保存ファイル名";
			// 
			// txbFileName
			// 
			this.txbFileName.Location = new System.Drawing.Point(15, 89);
			this.txbFileName.Name = "txbFileName";
			this.txbFileName.Size = new System.Drawing.Size(700, 23);
			this.txbFileName.TabIndex = 5;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.ForeColor = System.Drawing.Color.Blue;
			this.label3.Location = new System.Drawing.Point(12, 125);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(535, 16);
			this.label3.TabIndex = 6;
			this.label3.Text = "・YouTubeの時、保存ファイル名を空白にしておくと作品タイトルで保存されます";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.ForeColor = System.Drawing.Color.Blue;
			this.label4.Location = new System.Drawing.Point(12, 145);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(525, 16);
			this.label4.TabIndex = 7;
			this.label4.Text = "・タスクを複数選択した状態で編集ボタンを押すとベースネームが設定できます";
			// 
			// FormTaskEdit
			// 
			this.ClientSize = new System.Drawing.Size(733, 214);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.txbFileName);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.txbURL);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormTaskEdit";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "タスクの編集";
			this.Load += new System.EventHandler(this.FormTaskEdit_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		#endregion
	}
}

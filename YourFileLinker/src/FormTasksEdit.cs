using System;
using System.Windows.Forms;

namespace YourFileLinker
{
	/// <summary>
	/// 複数タスクの共通ベース名を編集するダイアログ
	/// </summary>
	public class FormTasksEdit : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txbCmnName;

		private string cmnName = "";

		public FormTasksEdit()
		{
			InitializeComponent();
		}

		/// <summary>
		/// 共通ベース名をセットする
		/// </summary>
		public void SetCmnName(string name)
		{
			cmnName = name;
		}

		/// <summary>
		/// 共通ベース名を取り出す
		/// </summary>
		public string GetCmnName()
		{
			return cmnName;
		}

		private void FormTasksEdit_Load( object sender, System.EventArgs e )
		{
			// Load runs when the form is first shown, so SetCmnName must be called before
			// ShowDialog.
			this.txbCmnName.Text = cmnName;
		}

		/// <summary>
		/// 確定ボタンの処理
		/// </summary>
		private void btnOK_Click( object sender, EventArgs e )
		{
			// The trimmed text is what gets checked and stored, so a name of only spaces or tabs
			// counts as empty.
			string name = Utility.TrimEdge( this.txbCmnName.Text );
			if( name.CompareTo("") == 0 )
			{
				// ベース名が未入力
				MessageBox.Show("ベース名が未入力です");
				// Returning without setting DialogResult keeps the dialog open, because btnOK has
				// no DialogResult of its own.
				return;
			}
			if( ! Utility.IsUseableFileName(name) )
			{
				// 使用禁止文字が含まれている
				MessageBox.Show("ファイル名に使用できない文字が含まれています");
				return;
			}
			// cmnName changes only after both checks pass. Cancel leaves it as SetCmnName set it.
			this.cmnName = name;

			// OK
			this.DialogResult = DialogResult.OK;
		}

		#region Windows フォーム デザイナで生成されたコード 
		private void InitializeComponent()
		{
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.txbCmnName = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(281, 80);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(104, 23);
			this.btnOK.TabIndex = 2;
			this.btnOK.Text = "決定";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(391, 80);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(104, 23);
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "キャンセル";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 9);
			this.label1.Name = "label1";
			this.label1.TabIndex = 0;
			this.label1.Text = "ベース名";
			// 
			// txbCmnName
			// 
			this.txbCmnName.Location = new System.Drawing.Point(15, 30);
			this.txbCmnName.Name = "txbCmnName";
			this.txbCmnName.Size = new System.Drawing.Size(480, 23);
			this.txbCmnName.TabIndex = 1;
			// 
			// FormTasksEdit
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(513, 118);
			this.Controls.Add(this.txbCmnName);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormTasksEdit";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "タスクの一括編集";
			this.Load += new System.EventHandler(this.FormTasksEdit_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}

/*
 * Modal settings dialog that edits a ConfigData. The caller passes settings in with SetConfigData
 * before showing the form. Load fills the download-count list and pushes every value into the
 * controls through UpdateView. Each control's event handler then writes its change straight back
 * into configSetting. The OK and Cancel buttons only set DialogResult, and the caller reads the
 * edited values back with GetConfigData.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using YourFileLinker.Types;

namespace YourFileLinker
{
	public class FormConfig : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txbDownHolder;
		private System.Windows.Forms.Button btnDownHolder;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox cmbDownCount;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox txbHistorySpan;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.CheckBox ckbOrignalFile;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.CheckBox ckbHistoryBackup;
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Working settings that the controls edit; SetConfigData fills it and GetConfigData reads
		/// it out, both through ConfigData.Set.
		/// </summary>
		private ConfigData configSetting = new ConfigData();

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public FormConfig()
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.txbDownHolder = new System.Windows.Forms.TextBox();
			this.btnDownHolder = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.cmbDownCount = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.txbHistorySpan = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.ckbOrignalFile = new System.Windows.Forms.CheckBox();
			this.label7 = new System.Windows.Forms.Label();
			this.ckbHistoryBackup = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// button1
			// 
			this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button1.Location = new System.Drawing.Point(387, 306);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(88, 23);
			this.button1.TabIndex = 4;
			this.button1.Text = "キャンセル";
			// 
			// button2
			// 
			this.button2.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button2.Location = new System.Drawing.Point(291, 306);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(88, 23);
			this.button2.TabIndex = 3;
			this.button2.Text = "設定";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(160, 23);
			this.label1.TabIndex = 2;
			this.label1.Text = "○ 保存先フォルダ";
			// 
			// txbDownHolder
			// 
			this.txbDownHolder.Location = new System.Drawing.Point(16, 40);
			this.txbDownHolder.Name = "txbDownHolder";
			this.txbDownHolder.ReadOnly = true;
			this.txbDownHolder.Size = new System.Drawing.Size(432, 23);
			this.txbDownHolder.TabIndex = 3;
			this.txbDownHolder.TabStop = false;
			// 
			// btnDownHolder
			// 
			this.btnDownHolder.Location = new System.Drawing.Point(456, 40);
			this.btnDownHolder.Name = "btnDownHolder";
			this.btnDownHolder.Size = new System.Drawing.Size(24, 23);
			this.btnDownHolder.TabIndex = 0;
			this.btnDownHolder.Text = "...";
			this.btnDownHolder.Click += new System.EventHandler(this.btnDownHolder_Click);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(5, 232);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(160, 23);
			this.label2.TabIndex = 5;
			this.label2.Text = "○ 多重ダウンロード数";
			// 
			// cmbDownCount
			// 
			this.cmbDownCount.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbDownCount.Location = new System.Drawing.Point(13, 264);
			this.cmbDownCount.Name = "cmbDownCount";
			this.cmbDownCount.Size = new System.Drawing.Size(72, 24);
			this.cmbDownCount.TabIndex = 2;
			this.cmbDownCount.SelectedValueChanged += new System.EventHandler(this.cmbDownCount_SelectedValueChanged);
			// 
			// label3
			// 
			this.label3.Font = new System.Drawing.Font("MS UI Gothic", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.label3.ForeColor = System.Drawing.Color.Blue;
			this.label3.Location = new System.Drawing.Point(101, 264);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(216, 24);
			this.label3.TabIndex = 7;
			this.label3.Text = "大人の事情で今は2以下にしてください。";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 139);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(397, 23);
			this.label4.TabIndex = 8;
			this.label4.Text = "○ ダウンロード履歴 【2重ダウンロード防止機能】";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(16, 171);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(80, 23);
			this.label5.TabIndex = 9;
			this.label5.Text = "保持日数";
			// 
			// txbHistorySpan
			// 
			this.txbHistorySpan.ImeMode = System.Windows.Forms.ImeMode.Disable;
			this.txbHistorySpan.Location = new System.Drawing.Point(104, 171);
			this.txbHistorySpan.MaxLength = 5;
			this.txbHistorySpan.Name = "txbHistorySpan";
			this.txbHistorySpan.Size = new System.Drawing.Size(88, 23);
			this.txbHistorySpan.TabIndex = 1;
			this.txbHistorySpan.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.txbHistorySpan.Leave += new System.EventHandler(this.txbHistorySpan_Leave);
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(200, 171);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(32, 23);
			this.label6.TabIndex = 11;
			this.label6.Text = "日";
			// 
			// ckbOrignalFile
			// 
			this.ckbOrignalFile.AutoSize = true;
			this.ckbOrignalFile.Enabled = false;
			this.ckbOrignalFile.Location = new System.Drawing.Point(19, 105);
			this.ckbOrignalFile.Name = "ckbOrignalFile";
			this.ckbOrignalFile.Size = new System.Drawing.Size(386, 20);
			this.ckbOrignalFile.TabIndex = 12;
			this.ckbOrignalFile.Text = "YourFileHost は オリジナルファイルでダウンロードする";
			this.ckbOrignalFile.UseVisualStyleBackColor = true;
			this.ckbOrignalFile.CheckedChanged += new System.EventHandler(this.ckbOrignalFile_CheckedChanged);
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(8, 79);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(69, 16);
			this.label7.TabIndex = 13;
			this.label7.Text = "○その他";
			// 
			// ckbHistoryBackup
			// 
			this.ckbHistoryBackup.AutoSize = true;
			this.ckbHistoryBackup.Location = new System.Drawing.Point(19, 200);
			this.ckbHistoryBackup.Name = "ckbHistoryBackup";
			this.ckbHistoryBackup.Size = new System.Drawing.Size(377, 20);
			this.ckbHistoryBackup.TabIndex = 14;
			this.ckbHistoryBackup.Text = "保持期間を超えた物を HistoryOld.txt に保存する";
			this.ckbHistoryBackup.UseVisualStyleBackColor = true;
			this.ckbHistoryBackup.CheckedChanged += new System.EventHandler(this.ckbHistoryBackup_CheckedChanged);
			// 
			// FormConfig
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(8, 16);
			this.ClientSize = new System.Drawing.Size(490, 352);
			this.Controls.Add(this.ckbHistoryBackup);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.ckbOrignalFile);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.txbHistorySpan);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.cmbDownCount);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.btnDownHolder);
			this.Controls.Add(this.txbDownHolder);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button1);
			this.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormConfig";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "基本設定";
			this.Load += new System.EventHandler(this.FormConfig_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Call this before the form loads, because UpdateView copies these values into the
		/// controls only from Load and the folder button.
		/// </summary>
		public void SetConfigData(ConfigData config)
		{
			configSetting.Set(config);
		}
		public void GetConfigData(ConfigData config)
		{
			config.Set(configSetting);
		}

		/// <summary>
		/// Only an OK result changes the folder; the text box is read-only, so this dialog is the
		/// only way to set DOWN_HOLDER here.
		/// </summary>
		private void btnDownHolder_Click(object sender, System.EventArgs e)
		{
			Microsoft.Samples.WinForms.Extras.FolderBrowser dlg = new Microsoft.Samples.WinForms.Extras.FolderBrowser();
			if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				configSetting.DOWN_HOLDER = dlg.DirectoryPath;
				UpdateView();
			}
		}

		/// <summary>
		/// Setting the controls raises their CheckedChanged and SelectedValueChanged handlers,
		/// which write the same values back into configSetting.
		/// </summary>
		private void UpdateView()
		{
			txbDownHolder.Text = configSetting.DOWN_HOLDER;
			txbHistorySpan.Text = configSetting.HISTORY_PERIOD.ToString();
			ckbHistoryBackup.Checked = configSetting.HISTORY_BACKUP;
			// The list holds 1..MAX_DOWNLOAD_COUNT at indexes 0..max-1, so a count of 2 selects
			// index 1; the stored count must lie in that range for the index to be valid.
			cmbDownCount.SelectedIndex = configSetting.DOWNLOAD_TASK_COUNT-1;
			ckbOrignalFile.Checked = configSetting.DOWNLOAD_YFH_ORIGNAL;
		}

		private void FormConfig_Load(object sender, System.EventArgs e)
		{
			// Items are added before UpdateView runs because setting SelectedIndex needs them in
			// place.
			cmbDownCount.Items.Clear();
			for (int i=0; i < CmnDefs.MAX_DOWNLOAD_COUNT; i++)
			{
				cmbDownCount.Items.Add(i+1);
			}
			UpdateView();
		}

		private void cmbDownCount_SelectedValueChanged(object sender, System.EventArgs e)
		{
			configSetting.DOWNLOAD_TASK_COUNT = cmbDownCount.SelectedIndex + 1;
		}

		/// <summary>
		/// Runs when focus leaves the box. Text that fails to parse, or parses to zero or less,
		/// keeps the previous period: with 30 stored, "abc" or "0" both redisplay 30, while "45"
		/// stores 45.
		/// </summary>
		private void txbHistorySpan_Leave(object sender, System.EventArgs e)
		{
			int period = configSetting.HISTORY_PERIOD;
			try
			{
				period = Int32.Parse(txbHistorySpan.Text);
				if (period <= 0) period = configSetting.HISTORY_PERIOD;
				configSetting.HISTORY_PERIOD = period;
			}
			catch (Exception ex)
			{
				System.Console.Write( ex.ToString() );
			}
			// Rewrites the box in every case, so it shows the value that is actually held.
			txbHistorySpan.Text = period.ToString();
		}

		private void ckbOrignalFile_CheckedChanged(object sender, System.EventArgs e)
		{
			configSetting.DOWNLOAD_YFH_ORIGNAL = ckbOrignalFile.Checked;
		}

		private void ckbHistoryBackup_CheckedChanged(object sender, System.EventArgs e)
		{
			configSetting.HISTORY_BACKUP = ckbHistoryBackup.Checked;
		}
	}
}

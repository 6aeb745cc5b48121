/*
 * Modal dialog that gathers download URLs and an optional base name. The add button joins the text
 * box lines and passes them to expandConsecutiveURL. That method trims each line, runs
 * Utility.revisionURL on it, and expands a numeric range written as <start-end> into one URL per
 * number. The result goes into InputData, and USE_BASE_NAME and BASE_NAME come from the check box
 * and the name box; all three hold the result once DialogResult is OK.
 */
using System;
using System.Windows.Forms;
using System.Drawing;


namespace YourFileLinker
{
	public class FormAddURL : System.Windows.Forms.Form
	{

		private string inData;
		public string InputData{
			get{
				return inData;
			}
			set{
				inData = value;
			}
		}
		/// <summary>
		/// Set only by btnOK_Click. BASE_NAME keeps its empty default unless the box was ticked and
		/// the name passed both checks.
		/// </summary>
		public bool USE_BASE_NAME;
		public string BASE_NAME="";

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txbInput;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.CheckBox chbBaseName;
		private System.Windows.Forms.TextBox txbBaseName;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Button btnHelp;
		private System.Windows.Forms.Button btn_Temp1;
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;

		public FormAddURL()
		{
			//
			// Windows フォーム ヘルプ サポートに必要です。
			//
			InitializeComponent();

		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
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

		#region Windows フォーム ヘルプ サポートで生成されたコード
		/// <summary>
		/// Windows Form Designer 使用のサポートメソッドです。
		/// コードエディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.txbInput = new System.Windows.Forms.TextBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.chbBaseName = new System.Windows.Forms.CheckBox();
			this.txbBaseName = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.btnHelp = new System.Windows.Forms.Button();
			this.btn_Temp1 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// txbInput
			// 
			this.txbInput.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right;
			this.txbInput.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.txbInput.Location = new System.Drawing.Point(8, 8);
			this.txbInput.MaxLength = 0;
			this.txbInput.Multiline = true;
			this.txbInput.Name = "txbInput";
			this.txbInput.Size = new System.Drawing.Size(600, 213);
			this.txbInput.TabIndex = 0;
			// 
			// btnOK
			// 
			this.btnOK.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.btnOK.Location = new System.Drawing.Point(408, 334);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(88, 23);
			this.btnOK.TabIndex = 1;
			this.btnOK.Text = "追加";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(512, 334);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(88, 23);
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "キャンセル";
			// 
			// label1
			// 
			this.label1.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.label1.ForeColor = System.Drawing.Color.Blue;
			this.label1.Location = new System.Drawing.Point(5, 224);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(242, 23);
			this.label1.TabIndex = 3;
			this.label1.Text = "複数のＵＲＬ入力が可能です";
			// 
			// chbBaseName
			// 
			this.chbBaseName.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.chbBaseName.Location = new System.Drawing.Point(16, 302);
			this.chbBaseName.Name = "chbBaseName";
			this.chbBaseName.Size = new System.Drawing.Size(160, 24);
			this.chbBaseName.TabIndex = 4;
			this.chbBaseName.Text = "ベース名を使用する";
			this.chbBaseName.Click += new System.EventHandler(this.chbBaseName_Click);
			// 
			// txbBaseName
			// 
			this.txbBaseName.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.txbBaseName.Enabled = false;
			this.txbBaseName.Location = new System.Drawing.Point(184, 302);
			this.txbBaseName.Name = "txbBaseName";
			this.txbBaseName.Size = new System.Drawing.Size(200, 23);
			this.txbBaseName.TabIndex = 5;
			// 
			// label2
			// 
			this.label2.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.label2.ForeColor = System.Drawing.Color.Blue;
			this.label2.Location = new System.Drawing.Point(5, 247);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(293, 23);
			this.label2.TabIndex = 6;
			this.label2.Text = "ttp:// は http://に補完されます";
			// 
			// label3
			// 
			this.label3.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.label3.ForeColor = System.Drawing.Color.Blue;
			this.label3.Location = new System.Drawing.Point(5, 270);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(451, 23);
			this.label3.TabIndex = 7;
			this.label3.Text = "URLの連番は拡張表記可能";
			// 
			// btnHelp
			// 
			this.btnHelp.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.btnHelp.Image = global::YourFileLinker.Properties.Resources.Help;
			this.btnHelp.Location = new System.Drawing.Point(565, 224);
			this.btnHelp.Name = "btnHelp";
			this.btnHelp.Size = new System.Drawing.Size(43, 43);
			this.btnHelp.TabIndex = 8;
			this.btnHelp.UseVisualStyleBackColor = true;
			this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
			// 
			// btn_Temp1
			// 
			this.btn_Temp1.Location = new System.Drawing.Point(277, 224);
			this.btn_Temp1.Name = "btn_Temp1";
			this.btn_Temp1.Size = new System.Drawing.Size(282, 23);
			this.btn_Temp1.TabIndex = 9;
			this.btn_Temp1.Text = "YourFileHost URLテンプレート";
			this.btn_Temp1.UseVisualStyleBackColor = true;
			this.btn_Temp1.Click += new System.EventHandler(this.btn_Temp1_Click);
			// 
			// FormAddURL
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(8, 16);
			this.ClientSize = new System.Drawing.Size(616, 372);
			this.Controls.Add(this.btn_Temp1);
			this.Controls.Add(this.btnHelp);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.txbBaseName);
			this.Controls.Add(this.chbBaseName);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.txbInput);
			this.Font = new System.Drawing.Font("MS UI Gothic", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.Name = "FormAddURL";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "ダウンロードURL追加";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// InputData is assigned before the base name is checked, so it is already filled even
			// when the dialog stays open for a correction.
			inData = this.expandConsecutiveURL(string.Join("\r\n", this.txbInput.Lines));
			this.USE_BASE_NAME = this.chbBaseName.Checked;
			if(USE_BASE_NAME){
				string wkData = Utility.TrimEdge(this.txbBaseName.Text);
				if(wkData == ""){
					MessageBox.Show("ベース名が設定されていません","報告",System.Windows.Forms.MessageBoxButtons.OK );
					return;
				}
				// A name with unusable characters is replaced in the box by the corrected text and
				// the dialog stays open, so the user confirms it by pressing the button again.
				if(!Utility.IsUseableFileName(wkData)){
					MessageBox.Show("ファイル名として使用できない文字が含まれています\r\n自動修正しますので確認ください","報告",System.Windows.Forms.MessageBoxButtons.OK );
					this.txbBaseName.Text = Utility.ModifyUseableFileName(wkData);
					return;
				}
				BASE_NAME = wkData;
			}
			// Reached only when every check passed; the earlier returns leave the dialog open.
			DialogResult = DialogResult.OK ;
		}

		private void chbBaseName_Click(object sender, System.EventArgs e)
		{
			
			this.txbBaseName.Enabled = this.chbBaseName.Checked ;
		}
		/// <summary>
		/// 連番のURLを展開する
		/// </summary>
		/// <param name="orgURLList"></param>
		/// <returns></returns>
		private string expandConsecutiveURL(string orgURLList){

			
			string outStr ="";
			int startIndex = 0;
			// The added CRLF gives the last line a delimiter, so the loop cuts it like the others
			// and stops once no CRLF remains.
			orgURLList = orgURLList + "\r\n";
			while(true){
				int cutIndex;
				cutIndex = orgURLList.IndexOf("\r\n",startIndex);
				if(cutIndex <0 )break;
				string url;
				url = orgURLList.Substring(startIndex, cutIndex - startIndex);
				// The +2 skips the CRLF pair. The box's lines arrive joined with CRLF, whatever ends them.
				startIndex = cutIndex +2;
				url = Utility.TrimEdge(url);
				// Blank lines are dropped. Text that is not a URL is passed through unchanged, one
				// entry per line.
				if(url == "")continue;
				url = Utility.revisionURL(url);
				if(!Utility.IsURL(url)){
					outStr = outStr + url + "\r\n";
					continue;
				}
				// Only the first <...> in a line is expanded, and a line without a closing > is
				// passed through as written.
				int expStartPos = url.IndexOf("<");
				if(expStartPos < 0){
					outStr = outStr + url + "\r\n";
					continue;
				}
				expStartPos ++;
				int expEndPos = url.IndexOf(">",expStartPos);
				if(expEndPos < 0){
					outStr = outStr + url + "\r\n";
					continue;
				}
				string expCmd = url.Substring(expStartPos, expEndPos - expStartPos);
				string before = url.Substring( 0 , expStartPos - 1 );
				string after = url.Substring( expEndPos +1 );
				#region 書き換えルーチン
				int start = this.GetStartNum(expCmd);
				int end = this.GetEndNum(expCmd);
				int digit = this.GetNumDigit(expCmd);
				// A range that fails to parse keeps the line as written. If start exceeds end, the
				// loop runs zero times and the line yields no output.
				if(start < 0 || end < 0){
					outStr = outStr + url + "\r\n";
					continue;
				}
				for(int i = start ; i <= end ; i++ ){
					string expURL = this.makeExpURL(before , after , i ,digit);
					outStr = outStr + expURL + "\r\n";
				}

				#endregion
			}
			return outStr;
		}
		/// <summary>
		/// 連番展開URLを作成する。
		/// </summary>
		/// <param name="before"></param>
		/// <param name="after"></param>
		/// <param name="no"></param>
		/// <param name="digit"></param>
		/// <returns></returns>
		private string makeExpURL(string before ,string after ,int no ,int digit){
			string outStr = before;
			// A digit below zero means no padding. Otherwise zeros are added in front until the
			// number has digit characters, and longer numbers are not cut: digit 2 with 100 gives
			// "100".
			if(digit < 0){
				outStr += no.ToString();
			}
			else{
				string numStr = no.ToString();
				for(int i = numStr.Length; i < digit ; i ++){
					numStr = "0" + numStr;
				}
				outStr += numStr;
			}
			outStr += after;
			return outStr;
		}
		private int GetStartNum(string expCmd){
			int startNo = -1;
			try{
				int cutPos = expCmd.IndexOf("-");
				// Without a dash there is no range. A non-numeric start part throws, is logged and
				// leaves -1.
				if(cutPos < 0)return -1;
				string startWord = expCmd.Substring(0,cutPos);
				startNo = int.Parse(startWord);
			}
			catch(Exception ex ){
				Utility.FileLog(ex.ToString() );
			}
			return startNo;
		}
		private int GetEndNum(string expCmd){
			int endNo = -1;
			try{
				int cutPos = expCmd.IndexOf("-");
				if(cutPos < 0)return -1;
				// Everything after the first dash is the end value, so "3-5" gives 5, while "3-x"
				// is logged and gives -1.
				string endWord = expCmd.Substring(cutPos +1);
				endNo = int.Parse(endWord);
			}
			catch(Exception ex ){
				Utility.FileLog(ex.ToString() );
			}
			return endNo;
		}
		private int GetNumDigit(string expCmd){
			int digit = -1;
			try{
				int cutPos = expCmd.IndexOf("-");
				if(cutPos < 0)return -1;
				string digitWord = expCmd.Substring(0,cutPos);
				// The padding width is the length of the start text, used only when that text
				// begins with "0" and has more than one character. "001-100" gives 3, while "1-10"
				// and "0-9" give -1.
				digit = digitWord.Length ;
				string firstChar = expCmd.Substring(0,1);
				if(firstChar.CompareTo("0")!=0){
					digit = -1;
				}
				else if(digit ==1){
					digit = -1;
				}
			}
			catch(Exception ex ){
				Utility.FileLog(ex.ToString() );
			}
			return digit;
		}
		#region ヘルプボタン処理

		private void btnHelp_Click(object sender, System.EventArgs e)
		{
			Help.ShowHelp(this ,"YFLHelp.chm" ,HelpNavigator.KeywordIndex, "連番");
		}

		#endregion
		/// <summary>
		/// YourFileHost URLテンプレート
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btn_Temp1_Click(object sender, System.EventArgs e)
		{
			// Appends the template prefix and a line break to whatever is already in the box.
			this.txbInput.Text = this.txbInput.Text +  
				"http://www.yourfilehost.com/media.php?cat=video&file=" +
				"\r\n";
		}


	}
}

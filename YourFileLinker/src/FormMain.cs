/*
 * Main window of a queued downloader. It keeps a list of DownloadData entries, shows them in an
 * owner-drawn list view and hands each waiting entry to a worker thread. A one-second timer drives
 * the work: it pulls URLs from the spool folder, looks for a free slot in downloadTaskThreads,
 * picks the first STATUS_WAIT entry and starts a worker for it. Workers report back by posting
 * private window messages, and WndProc turns these into log lines, task-end cleanup or shutdown
 * steps on the UI thread. downList and historyList are shared with the workers, and every change
 * made to them here happens under TaskListLock. Config, the queue and the history are loaded on
 * Load and saved when the form closes with no worker running.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Net.Mail;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using YourFileLinker.Types;
using Microsoft.Win32;
using System.Collections.Generic;


namespace YourFileLinker
{
	/// <summary>
	/// FormMain の概要の説明です。
	/// </summary>
	#region class FormMain

	public class FormMain : System.Windows.Forms.Form, ICloseingNotify
	{
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Supplies DOWN_HOLDER, DOWNLOAD_TASK_COUNT and the history settings. It is loaded in
		/// LoadStatus, edited in place by FormConfig and written back in SaveStatus.
		/// </summary>
		private ConfigData config = new ConfigData();
		/// <summary>
		/// The download queue. List view row i is drawn from downList[i], and the selection
		/// handlers rely on that because the view is never sorted.
		/// </summary>
		private DownloadDataList downList = new DownloadDataList();
		/// <summary>
		/// Shared with every worker. Stop and closing set its DOWN_TASK_ABORT flag and Play clears
		/// it, and timerMain_Tick also stops starting tasks while the flag is set.
		/// </summary>
		private DownloadTaskControler taskCtr = new DownloadTaskControler();

		/// <summary>
		/// The user's play state. The timer starts workers only while this is true, and
		/// UpdateViewOfToolButton mirrors it onto the buttons and menu items.
		/// </summary>
		private bool bTaskPlay = false;
		/// <summary>
		/// Lock object that is also passed to each worker. It guards downList, historyList and the
		/// DownloadData entries in them.
		/// </summary>
		private object TaskListLock = new object();
		/// <summary>
		/// URLs already downloaded. New URLs are checked against it before they are queued, and
		/// workers receive it so they can add to it.
		/// </summary>
		private DownHistoryDataList historyList = new DownHistoryDataList();
		/// <summary>
		/// Assigned in Main, before the form exists, to the Spool subfolder of the startup folder.
		/// CheckSpoolHolder polls it on every tick.
		/// </summary>
		private static string SPOOL_HOLDER = "";
		/// <summary>
		/// True when the IEEXTKEY registry key exists. InitIEExt sets it at startup, the add and
		/// delete menus flip it, and menuSetting_Popup uses it to choose which menu item is
		/// enabled.
		/// </summary>
		private static bool USE_IE_EXTENTION = false;
		private const string IEEXTKEY = "Software\\Microsoft\\Internet Explorer\\MenuExt\\YourFileLinkerでダウンロードする(&L)";
		/// <summary>
		/// The single preview window. GetPreviewDialog creates it lazily, OnCloseingNotify clears
		/// it, and OnUserClose keeps reposting until it is null.
		/// </summary>
		private FormPreview previewForm = null;
		/// <summary>
		/// One slot per worker, and a non-null entry marks the slot busy. The slot index is also
		/// the thread ID handed to the worker, which comes back as WParam of WM_TASK_END.
		/// </summary>
		private System.Threading.Thread[] downloadTaskThreads = new Thread[CmnDefs.MAX_DOWNLOAD_COUNT];
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuAbout;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.ListBox lsbLog;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.ColumnHeader columnHeader4;
		private System.Windows.Forms.MenuItem menuSetting;
		private System.Windows.Forms.ToolBarButton btnAddURL;
		private System.Windows.Forms.ToolBarButton btnDelLine;
		private System.Windows.Forms.ImageList toolBtnImages;
		private System.Windows.Forms.ColumnHeader columnHeader5;
		private System.Windows.Forms.ListView lstDownloadList;
		private System.Windows.Forms.MenuItem menuAddURL;
		private System.Windows.Forms.MenuItem menuDelTask;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.MenuItem menuExit;
		private System.Windows.Forms.Timer timerMain;
		private System.Windows.Forms.MenuItem menuConfig;
		private System.Windows.Forms.StatusBar statusBar;
		private System.Windows.Forms.ToolBarButton btnLogClear;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuLogClear;
		private System.Windows.Forms.ToolBarButton btnPlay;
		private System.Windows.Forms.ToolBarButton btnStop;
		private System.Windows.Forms.ToolBarButton Sep1;
		private System.Windows.Forms.ToolBarButton Sep2;
		private System.Windows.Forms.ToolBarButton btnReload;
		private System.Windows.Forms.ToolBarButton btnTaskUp;
		private System.Windows.Forms.ToolBarButton btnTaskDown;
		private System.Windows.Forms.ToolBarButton Sep3;
		private System.Windows.Forms.MenuItem menuAutoErotube;
		private System.Windows.Forms.MenuItem menuHistoryEdit;
		private System.Windows.Forms.MenuItem menuFile;
		private System.Windows.Forms.MenuItem menuAuto;
		private System.Windows.Forms.ColumnHeader columnHeader6;
		private System.Windows.Forms.ToolBarButton Sep4;
		private System.Windows.Forms.ToolBarButton btnAuto;
		private System.Windows.Forms.ToolBarButton btnReduce;
		private System.Windows.Forms.MenuItem menuReduce;
		private System.Windows.Forms.StatusBarPanel sPanel1;
		private System.Windows.Forms.StatusBarPanel sPanel2;
		private System.Windows.Forms.ContextMenu popMenuList;
		private System.Windows.Forms.MenuItem popMenuListDelete;
		private System.Windows.Forms.MenuItem menuEdit;
		private System.Windows.Forms.MenuItem menuBaseName;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuIEExtAdd;
		private System.Windows.Forms.MenuItem menuIEExtDel;
		private System.Windows.Forms.ToolBarButton btnTaskEdit;
		private System.Windows.Forms.ToolBarButton Sep5;
		private System.Windows.Forms.ToolBarButton btnPreview;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.MenuItem menuExport;
		private System.Windows.Forms.MenuItem menuOutDownloadHistory;
		private System.Windows.Forms.MenuItem menuInport;
		private System.Windows.Forms.MenuItem menuPreview;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem menuExpDownloadList;
		private System.Windows.Forms.MenuItem menuItem8;
		private System.Windows.Forms.MenuItem menuInpDownloadList;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuDownStart;
		private System.Windows.Forms.MenuItem menuDownStop;
		private MenuItem menuHelp;
    private MenuItem menuItem9;
    private ToolBar toolBarMain;
    /// <summary>
    /// Started once in FormMain_Load to run threadVersionCheck in the background.
    /// </summary>
    private Thread versionCheckThread;

		#region FormMain()

		/// <summary>
		/// The loop sets every slot to null explicitly. IsRunning and GetExistDownloadFreeThread
		/// treat null as a free slot, so all slots start out free.
		/// </summary>
		public FormMain()
		{
			InitializeComponent();

			for(int ii=0; ii<downloadTaskThreads.Length; ii++) {
				downloadTaskThreads[ii] = null;
			}
		}

		#endregion



		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region コンポーネント デザイナ生成コード

		/// <summary>
		/// デザイナ サポートに必要なメソッドです。
		/// このメソッドの内容をコード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container ();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager (typeof(FormMain));
			this.mainMenu1 = new System.Windows.Forms.MainMenu (this.components);
			this.menuFile = new System.Windows.Forms.MenuItem ();
			this.menuAddURL = new System.Windows.Forms.MenuItem ();
			this.menuDelTask = new System.Windows.Forms.MenuItem ();
			this.menuReduce = new System.Windows.Forms.MenuItem ();
			this.menuItem3 = new System.Windows.Forms.MenuItem ();
			this.menuDownStart = new System.Windows.Forms.MenuItem ();
			this.menuDownStop = new System.Windows.Forms.MenuItem ();
			this.menuItem5 = new System.Windows.Forms.MenuItem ();
			this.menuPreview = new System.Windows.Forms.MenuItem ();
			this.menuItem6 = new System.Windows.Forms.MenuItem ();
			this.menuExport = new System.Windows.Forms.MenuItem ();
			this.menuExpDownloadList = new System.Windows.Forms.MenuItem ();
			this.menuItem8 = new System.Windows.Forms.MenuItem ();
			this.menuOutDownloadHistory = new System.Windows.Forms.MenuItem ();
			this.menuInport = new System.Windows.Forms.MenuItem ();
			this.menuInpDownloadList = new System.Windows.Forms.MenuItem ();
			this.menuItem4 = new System.Windows.Forms.MenuItem ();
			this.menuLogClear = new System.Windows.Forms.MenuItem ();
			this.menuItem7 = new System.Windows.Forms.MenuItem ();
			this.menuExit = new System.Windows.Forms.MenuItem ();
			this.menuEdit = new System.Windows.Forms.MenuItem ();
			this.menuHistoryEdit = new System.Windows.Forms.MenuItem ();
			this.menuBaseName = new System.Windows.Forms.MenuItem ();
			this.menuAuto = new System.Windows.Forms.MenuItem ();
			this.menuAutoErotube = new System.Windows.Forms.MenuItem ();
			this.menuSetting = new System.Windows.Forms.MenuItem ();
      this.menuConfig = new System.Windows.Forms.MenuItem ();
			this.menuItem1 = new System.Windows.Forms.MenuItem ();
			this.menuIEExtAdd = new System.Windows.Forms.MenuItem ();
			this.menuIEExtDel = new System.Windows.Forms.MenuItem ();
      this.menuItem2 = new System.Windows.Forms.MenuItem ();
			this.menuHelp = new System.Windows.Forms.MenuItem ();
			this.menuItem9 = new System.Windows.Forms.MenuItem ();
      this.menuAbout = new System.Windows.Forms.MenuItem ();
      this.statusBar = new System.Windows.Forms.StatusBar ();
			this.sPanel1 = new System.Windows.Forms.StatusBarPanel ();
			this.sPanel2 = new System.Windows.Forms.StatusBarPanel ();
			this.toolBarMain = new System.Windows.Forms.ToolBar ();
			this.btnAddURL = new System.Windows.Forms.ToolBarButton ();
			this.btnTaskEdit = new System.Windows.Forms.ToolBarButton ();
			this.btnDelLine = new System.Windows.Forms.ToolBarButton ();
			this.Sep5 = new System.Windows.Forms.ToolBarButton ();
			this.btnReduce = new System.Windows.Forms.ToolBarButton ();
			this.Sep1 = new System.Windows.Forms.ToolBarButton ();
			this.btnPlay = new System.Windows.Forms.ToolBarButton ();
			this.btnStop = new System.Windows.Forms.ToolBarButton ();
			this.btnReload = new System.Windows.Forms.ToolBarButton ();
			this.Sep2 = new System.Windows.Forms.ToolBarButton ();
			this.btnTaskUp = new System.Windows.Forms.ToolBarButton ();
			this.btnTaskDown = new System.Windows.Forms.ToolBarButton ();
			this.Sep3 = new System.Windows.Forms.ToolBarButton ();
			this.btnAuto = new System.Windows.Forms.ToolBarButton ();
			this.Sep4 = new System.Windows.Forms.ToolBarButton ();
			this.btnLogClear = new System.Windows.Forms.ToolBarButton ();
			this.btnPreview = new System.Windows.Forms.ToolBarButton ();
			this.toolBtnImages = new System.Windows.Forms.ImageList (this.components);
			this.lsbLog = new System.Windows.Forms.ListBox ();
			this.splitter1 = new System.Windows.Forms.Splitter ();
			this.lstDownloadList = new System.Windows.Forms.ListView ();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader ();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader ();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader ();
			this.columnHeader6 = new System.Windows.Forms.ColumnHeader ();
			this.columnHeader4 = new System.Windows.Forms.ColumnHeader ();
			this.columnHeader5 = new System.Windows.Forms.ColumnHeader ();
			this.popMenuList = new System.Windows.Forms.ContextMenu ();
			this.popMenuListDelete = new System.Windows.Forms.MenuItem ();
			this.timerMain = new System.Windows.Forms.Timer (this.components);
			((System.ComponentModel.ISupportInitialize)(this.sPanel1)).BeginInit ();
			((System.ComponentModel.ISupportInitialize)(this.sPanel2)).BeginInit ();
			this.SuspendLayout ();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange (new System.Windows.Forms.MenuItem[] {
            this.menuFile,
            this.menuEdit,
            this.menuAuto,
            this.menuSetting,
            this.menuItem2});
			// 
			// menuFile
			// 
			this.menuFile.Index = 0;
			this.menuFile.MenuItems.AddRange (new System.Windows.Forms.MenuItem[] {
            this.menuAddURL,
            this.menuDelTask,
            this.menuReduce,
            this.menuItem3,
            this.menuDownStart,
            this.menuDownStop,
            this.menuItem5,
            this.menuPreview,
            this.menuItem6,
            this.menuExport,
            this.menuInport,
            this.menuItem4,
            this.menuLogClear,
            this.menuItem7,
            this.menuExit});
			this.menuFile.Text = "ファイル(&F)";
			// 
			// menuAddURL
			// 
			this.menuAddURL.Index = 0;
			this.menuAddURL.Text = "URL追加(&A)";
			this.menuAddURL.Click += new System.EventHandler (this.menuAddURL_Click);
			// 
			// menuDelTask
			// 
			this.menuDelTask.Index = 1;
			this.menuDelTask.Text = "指定ダウンロードタスクを削除(&D)";
			this.menuDelTask.Click += new System.EventHandler (this.menuDelTask_Click);
			// 
			// menuReduce
			// 
			this.menuReduce.Index = 2;
			this.menuReduce.Text = "不要タスクの削除(&S)";
			this.menuReduce.Click += new System.EventHandler (this.menuReduce_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 3;
			this.menuItem3.Text = "-";
			// 
			// menuDownStart
			// 
			this.menuDownStart.Index = 4;
			this.menuDownStart.Text = "ダウンロード開始(&T)";
			this.menuDownStart.Click += new System.EventHandler (this.menuDownStart_Click);
			// 
			// menuDownStop
			// 
			this.menuDownStop.Index = 5;
			this.menuDownStop.Text = "ダウンロード停止(&P)";
			this.menuDownStop.Click += new System.EventHandler (this.menuDownStop_Click);
			// 
			// menuItem5
			// 
			this.menuItem5.Index = 6;
			this.menuItem5.Text = "-";
			// 
			// menuPreview
			// 
			this.menuPreview.Index = 7;
			this.menuPreview.Text = "動画のプレビュー(&P)";
			this.menuPreview.Click += new System.EventHandler (this.menuPreview_Click);
			// 
			// menuItem6
			// 
			this.menuItem6.Index = 8;
			this.menuItem6.Text = "-";
			// 
			// menuExport
			// 
			this.menuExport.Index = 9;
			this.menuExport.MenuItems.AddRange (new System.Windows.Forms.MenuItem[] {
            this.menuExpDownloadList,
            this.menuItem8,
            this.menuOutDownloadHistory});
			this.menuExport.Tag = "ファイルの出力";
			this.menuExport.Text = "エクスポート(&O)";
			// 
			// menuExpDownloadList
			// 
			this.menuExpDownloadList.Index = 0;
			this.menuExpDownloadList.Text = "ダウンロードリスト(&L)";
			this.menuExpDownloadList.Click += new System.EventHandler (this.menuExpDownloadList_Click);
			// 
			// menuItem8
			// 
			this.menuItem8.Index = 1;
			this.menuItem8.Text = "-";
			// 
			// menuOutDownloadHistory
			// 
			this.menuOutDownloadHistory.Index = 2;
			this.menuOutDownloadHistory.Text = "ダウンロード履歴(&H)";
			this.menuOutDownloadHistory.Click += new System.EventHandler (this.menuOutDownloadHistory_Click);
			// 
			// menuInport
			// 
			this.menuInport.Index = 10;
			this.menuInport.MenuItems.AddRange (new System.Windows.Forms.MenuItem[] {
            this.menuInpDownloadList});
			this.menuInport.Tag = "ファイルの取り込み";
			this.menuInport.Text = "インポート(&I)";
			// 
			// menuInpDownloadList
			// 
			this.menuInpDownloadList.Index = 0;
			this.menuInpDownloadList.Text = "ダウンロードリスト(&L)";
			this.menuInpDownloadList.Click += new System.EventHandler (this.menuInpDownloadList_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 11;
			this.menuItem4.Text = "-";
			// 
			// menuLogClear
			// 
			this.menuLogClear.Index = 12;
			this.menuLogClear.Text = "ログをクリア(&C)";
			this.menuLogClear.Click += new System.EventHandler (this.menuLogClear_Click);
			// 
			// menuItem7
			// 
			this.menuItem7.Index = 13;
			this.menuItem7.Text = "-";
			// 
			// menuExit
			// 
			this.menuExit.Index = 14;
			this.menuExit.Text = "終了(&X)";
			this.menuExit.Click += new System.EventHandler (this.menuExit_Click);
			// 
			// menuEdit
			// 
			this.menuEdit.Index = 1;
			this.menuEdit.MenuItems.AddRange (new System.Windows.Forms.MenuItem[] {
            this.menuHistoryEdit,
            this.menuBaseName});
			this.menuEdit.Text = "編集(&E)";
			// 
			// menuHistoryEdit
			// 
			this.menuHistoryEdit.Index = 0;
			this.menuHistoryEdit.Text = "ダウンロード履歴(&H)";
			this.menuHistoryEdit.Click += new System.EventHandler (this.menuHistoryEdit_Click);
			// 
			// menuBaseName
			// 
			this.menuBaseName.Index = 1;
			this.menuBaseName.Text = "タスク設定(&T)";
			this.menuBaseName.Click += new System.EventHandler (this.menuBaseName_Click);
			// 
			// menuAuto
			// 
			this.menuAuto.Index = 2;
			this.menuAuto.MenuItems.AddRange (new System.Windows.Forms.MenuItem[] {
            this.menuAutoErotube});
			this.menuAuto.Text = "自動巡回(&A)";
			// 
			// menuAutoErotube
			// 
			this.menuAutoErotube.Index = 0;
			this.menuAutoErotube.Text = "★巡回ブログ★さん(&1)";
			this.menuAutoErotube.Click += new System.EventHandler (this.menuAutoErotube_Click);
			// 
			// menuSetting
			// 
			this.menuSetting.Index = 3;
			this.menuSetting.MenuItems.AddRange (new System.Windows.Forms.MenuItem[] {
            this.menuConfig,
            this.menuItem1,
            this.menuIEExtAdd,
            this.menuIEExtDel});
			this.menuSetting.Text = "設定(&S)";
			this.menuSetting.Popup += new System.EventHandler (this.menuSetting_Popup);
			// 
			// menuConfig
			// 
			this.menuConfig.Index = 0;
			this.menuConfig.Text = "基本設定(&B)";
			this.menuConfig.Click += new System.EventHandler (this.menuConfig_Click);
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 1;
			this.menuItem1.Text = "-";
			// 
			// menuIEExtAdd
			// 
			this.menuIEExtAdd.Index = 2;
			this.menuIEExtAdd.Text = "ＩＥ拡張 追加";
			this.menuIEExtAdd.Click += new System.EventHandler (this.menuIEExtAdd_Click);
			// 
			// menuIEExtDel
			// 
			this.menuIEExtDel.Index = 3;
			this.menuIEExtDel.Text = "ＩＥ拡張 削除";
			this.menuIEExtDel.Click += new System.EventHandler (this.menuIEExtDel_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 4;
			this.menuItem2.MenuItems.AddRange (new System.Windows.Forms.MenuItem[] {
            this.menuHelp,
            this.menuItem9,
            this.menuAbout});
			this.menuItem2.Text = "ヘルプ(&H)";
			// 
			// menuHelp
			// 
			this.menuHelp.Index = 0;
			this.menuHelp.Text = "ヘルプ(&C)";
			this.menuHelp.Click += new System.EventHandler (this.menuHelp_Click);
			// 
			// menuItem9
			// 
			this.menuItem9.Index = 1;
			this.menuItem9.Text = "-";
			// 
			// menuAbout
			// 
			this.menuAbout.Index = 2;
			this.menuAbout.Text = "バージョン情報(&A)";
			this.menuAbout.Click += new System.EventHandler (this.menuAbout_Click);
			// 
			// statusBar
			// 
			this.statusBar.Location = new System.Drawing.Point (0, 443);
			this.statusBar.Name = "statusBar";
			this.statusBar.Panels.AddRange (new System.Windows.Forms.StatusBarPanel[] {
            this.sPanel1,
            this.sPanel2});
			this.statusBar.ShowPanels = true;
			this.statusBar.Size = new System.Drawing.Size (1032, 22);
			this.statusBar.TabIndex = 0;
			// 
			// sPanel1
			// 
			this.sPanel1.MinWidth = 200;
			this.sPanel1.Name = "sPanel1";
			this.sPanel1.Width = 200;
			// 
			// sPanel2
			// 
			this.sPanel2.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.sPanel2.Name = "sPanel2";
			this.sPanel2.Width = 815;
			// 
			// toolBarMain
			// 
			this.toolBarMain.Buttons.AddRange (new System.Windows.Forms.ToolBarButton[] {
            this.btnAddURL,
            this.btnTaskEdit,
            this.btnDelLine,
            this.Sep5,
            this.btnReduce,
            this.Sep1,
            this.btnPlay,
            this.btnStop,
            this.btnReload,
            this.Sep2,
            this.btnTaskUp,
            this.btnTaskDown,
            this.Sep3,
            this.btnAuto,
            this.Sep4,
            this.btnLogClear,
            this.btnPreview});
			this.toolBarMain.DropDownArrows = true;
			this.toolBarMain.ImageList = this.toolBtnImages;
			this.toolBarMain.Location = new System.Drawing.Point (0, 0);
			this.toolBarMain.Name = "toolBarMain";
			this.toolBarMain.ShowToolTips = true;
			this.toolBarMain.Size = new System.Drawing.Size (1032, 44);
			this.toolBarMain.TabIndex = 1;
			this.toolBarMain.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler (this.toolBarMain_ButtonClick);
			// 
			// btnAddURL
			// 
			this.btnAddURL.ImageIndex = 0;
			this.btnAddURL.Name = "btnAddURL";
			this.btnAddURL.ToolTipText = "URL追加";
			// 
			// btnTaskEdit
			// 
			this.btnTaskEdit.ImageIndex = 10;
			this.btnTaskEdit.Name = "btnTaskEdit";
			this.btnTaskEdit.ToolTipText = "タスク編集 - 複数選択でベースネームが設定できます";
			// 
			// btnDelLine
			// 
			this.btnDelLine.ImageIndex = 1;
			this.btnDelLine.Name = "btnDelLine";
			this.btnDelLine.ToolTipText = "削除";
			// 
			// Sep5
			// 
			this.Sep5.Name = "Sep5";
			this.Sep5.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// btnReduce
			// 
			this.btnReduce.ImageIndex = 9;
			this.btnReduce.Name = "btnReduce";
			this.btnReduce.ToolTipText = "タスク整理 - ダウン済タスクやキャンセルタスクを削除します";
			// 
			// Sep1
			// 
			this.Sep1.Name = "Sep1";
			this.Sep1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// btnPlay
			// 
			this.btnPlay.ImageIndex = 3;
			this.btnPlay.Name = "btnPlay";
			this.btnPlay.ToolTipText = "ダウンロード開始";
			// 
			// btnStop
			// 
			this.btnStop.ImageIndex = 4;
			this.btnStop.Name = "btnStop";
			this.btnStop.ToolTipText = "ダウンロード停止";
			// 
			// btnReload
			// 
			this.btnReload.ImageIndex = 5;
			this.btnReload.Name = "btnReload";
			this.btnReload.ToolTipText = "再取得";
			// 
			// Sep2
			// 
			this.Sep2.Name = "Sep2";
			this.Sep2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// btnTaskUp
			// 
			this.btnTaskUp.ImageIndex = 6;
			this.btnTaskUp.Name = "btnTaskUp";
			this.btnTaskUp.ToolTipText = "タスクの優先度を上げる";
			// 
			// btnTaskDown
			// 
			this.btnTaskDown.ImageIndex = 7;
			this.btnTaskDown.Name = "btnTaskDown";
			this.btnTaskDown.ToolTipText = "タスクの優先度を下げる";
			// 
			// Sep3
			// 
			this.Sep3.Name = "Sep3";
			this.Sep3.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// btnAuto
			// 
			this.btnAuto.ImageIndex = 8;
			this.btnAuto.Name = "btnAuto";
			this.btnAuto.ToolTipText = "自動巡回";
			// 
			// Sep4
			// 
			this.Sep4.Name = "Sep4";
			this.Sep4.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// btnLogClear
			// 
			this.btnLogClear.ImageIndex = 2;
			this.btnLogClear.Name = "btnLogClear";
			this.btnLogClear.ToolTipText = "ログの消去";
			// 
			// btnPreview
			// 
			this.btnPreview.ImageIndex = 11;
			this.btnPreview.Name = "btnPreview";
			this.btnPreview.ToolTipText = "動画のプレビューを見ます";
			// 
			// toolBtnImages
			// 
			this.toolBtnImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject ("toolBtnImages.ImageStream")));
			this.toolBtnImages.TransparentColor = System.Drawing.Color.Transparent;
			this.toolBtnImages.Images.SetKeyName (0, "");
			this.toolBtnImages.Images.SetKeyName (1, "");
			this.toolBtnImages.Images.SetKeyName (2, "");
			this.toolBtnImages.Images.SetKeyName (3, "");
			this.toolBtnImages.Images.SetKeyName (4, "");
			this.toolBtnImages.Images.SetKeyName (5, "");
			this.toolBtnImages.Images.SetKeyName (6, "");
			this.toolBtnImages.Images.SetKeyName (7, "");
			this.toolBtnImages.Images.SetKeyName (8, "");
			this.toolBtnImages.Images.SetKeyName (9, "");
			this.toolBtnImages.Images.SetKeyName (10, "");
			this.toolBtnImages.Images.SetKeyName (11, "Preview.bmp");
			// 
			// lsbLog
			// 
			this.lsbLog.BackColor = System.Drawing.Color.FromArgb (((int)(((byte)(192)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
			this.lsbLog.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.lsbLog.Font = new System.Drawing.Font ("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.lsbLog.ItemHeight = 12;
			this.lsbLog.Location = new System.Drawing.Point (0, 307);
			this.lsbLog.Name = "lsbLog";
			this.lsbLog.Size = new System.Drawing.Size (1032, 136);
			this.lsbLog.TabIndex = 2;
			this.lsbLog.TabStop = false;
			this.lsbLog.UseTabStops = false;
			// 
			// splitter1
			// 
			this.splitter1.BackColor = System.Drawing.Color.FromArgb (((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
			this.splitter1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.splitter1.Location = new System.Drawing.Point (0, 302);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size (1032, 5);
			this.splitter1.TabIndex = 3;
			this.splitter1.TabStop = false;
			// 
			// lstDownloadList
			// 
			this.lstDownloadList.Columns.AddRange (new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader6,
            this.columnHeader4,
            this.columnHeader5});
			this.lstDownloadList.ContextMenu = this.popMenuList;
			this.lstDownloadList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lstDownloadList.Font = new System.Drawing.Font ("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.lstDownloadList.FullRowSelect = true;
			this.lstDownloadList.GridLines = true;
			this.lstDownloadList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lstDownloadList.Location = new System.Drawing.Point (0, 44);
			this.lstDownloadList.Name = "lstDownloadList";
			this.lstDownloadList.OwnerDraw = true;
			this.lstDownloadList.Size = new System.Drawing.Size (1032, 258);
			this.lstDownloadList.TabIndex = 4;
			this.lstDownloadList.UseCompatibleStateImageBehavior = false;
			this.lstDownloadList.View = System.Windows.Forms.View.Details;
			this.lstDownloadList.DrawColumnHeader += new System.Windows.Forms.DrawListViewColumnHeaderEventHandler (this.lstDownloadList_DrawColumnHeader);
			this.lstDownloadList.DrawItem += new System.Windows.Forms.DrawListViewItemEventHandler (this.lstDownloadList_DrawItem);
			this.lstDownloadList.DoubleClick += new System.EventHandler (this.lstDownloadList_DoubleClick);
			this.lstDownloadList.DrawSubItem += new System.Windows.Forms.DrawListViewSubItemEventHandler (this.lstDownloadList_DrawSubItem);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "状態";
			this.columnHeader1.Width = 58;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "ＵＲＬ";
			this.columnHeader2.Width = 500;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "サイズ";
			this.columnHeader3.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.columnHeader3.Width = 120;
			// 
			// columnHeader6
			// 
			this.columnHeader6.Text = "%";
			this.columnHeader6.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// columnHeader4
			// 
			this.columnHeader4.Text = "ファイル名";
			this.columnHeader4.Width = 150;
			// 
			// columnHeader5
			// 
			this.columnHeader5.Text = "FLV URL";
			this.columnHeader5.Width = 350;
			// 
			// popMenuList
			// 
			this.popMenuList.MenuItems.AddRange (new System.Windows.Forms.MenuItem[] {
            this.popMenuListDelete});
			// 
			// popMenuListDelete
			// 
			this.popMenuListDelete.Index = 0;
			this.popMenuListDelete.Text = "削除(&D)";
			this.popMenuListDelete.Click += new System.EventHandler (this.popMenuListDelete_Click);
			// 
			// timerMain
			// 
			this.timerMain.Enabled = true;
			this.timerMain.Interval = 1000;
			this.timerMain.Tick += new System.EventHandler (this.timerMain_Tick);
			// 
			// FormMain
			// 
			this.AllowDrop = true;
			this.AutoScaleBaseSize = new System.Drawing.Size (8, 16);
			this.ClientSize = new System.Drawing.Size (1032, 465);
			this.Controls.Add (this.lstDownloadList);
			this.Controls.Add (this.splitter1);
			this.Controls.Add (this.lsbLog);
			this.Controls.Add (this.toolBarMain);
			this.Controls.Add (this.statusBar);
			this.Font = new System.Drawing.Font ("MS UI Gothic", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.Icon = ((System.Drawing.Icon)(resources.GetObject ("$this.Icon")));
			this.KeyPreview = true;
			this.Menu = this.mainMenu1;
			this.Name = "FormMain";
			this.Text = "YourFileLinker";
			this.Load += new System.EventHandler (this.FormMain_Load);
			this.DragDrop += new System.Windows.Forms.DragEventHandler (this.FormMain_DragDrop);
			this.Closing += new System.ComponentModel.CancelEventHandler (this.FormMain_Closing);
			this.DragEnter += new System.Windows.Forms.DragEventHandler (this.FormMain_DragEnter);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler (this.FormMain_KeyDown);
			((System.ComponentModel.ISupportInitialize)(this.sPanel1)).EndInit ();
			((System.ComponentModel.ISupportInitialize)(this.sPanel2)).EndInit ();
			this.ResumeLayout (false);
			this.PerformLayout ();

		}
		#endregion

		#region Main


    [STAThread]
		static void Main()
		{
			// 多重起動チェック
			// The named mutex allows only one running instance. WaitOne(0) tests it without
			// blocking, and the mutex is released only after the message loop ends.
			System.Threading.Mutex appMutex = new Mutex(false, "YourFileLinker");
			if(appMutex.WaitOne(0, false)==true) {
        

				// スプールフォルダ 取得
				SPOOL_HOLDER = Application.StartupPath+"\\Spool\\";
                
				// 拡張機能初期化
				InitIEExt();
				
				// The static setup (spool path and extension check) runs before the form is
				// created. Run blocks until the main window closes.
				Application.Run(new FormMain());
				appMutex.ReleaseMutex();
			}
			else {
				// A second instance only shows this message. It never creates a form or touches
				// the shared files.
				System.Windows.Forms.MessageBox.Show("既に YourFileLinker が起動しています");
			}
			appMutex.Close();
		}

    #endregion

		#region OnFormLoad

		/// <summary>
		/// The handle is registered with Utility before the version-check thread starts. That
		/// thread logs through Utility.PushLog, and WndProc's WM_LOG branch drains the text with
		/// PopLog on the UI thread. LoadStatus writes straight to the list box, which is why it
		/// runs here after the handle exists.
		/// </summary>
		private void FormMain_Load(object sender, System.EventArgs e)
		{
			//--- LOG 関与窓ハンドル アサイン
			Utility.SetLogListner(Handle);

			//--- 状態ロード
			LoadStatus();

			UpdateViewOfToolButton();
			UpdateViewOfDownloadList();
      

			//--- バージョンチェック
			this.versionCheckThread = new System.Threading.Thread(threadVersionCheck);
			// Handle is read on the UI thread and passed in as the thread argument. The worker
			// unboxes it for PostMessage.
			this.versionCheckThread.Start(Handle);


		}

		/// <summary>
		/// Play and Stop, on the toolbar and in the menu, are always enabled as a pair: only one of
		/// the two actions is available at a time.
		/// </summary>
		private void UpdateViewOfToolButton()
		{
			if(bTaskPlay) {
				btnPlay.Enabled = false;
				btnStop.Enabled = true;
				menuDownStart.Enabled = false;
				menuDownStop.Enabled = true;
			}
			else {
				btnPlay.Enabled = true;
				btnStop.Enabled = false;
				menuDownStart.Enabled = true;
				menuDownStop.Enabled = false;
			}
		}

		#endregion

		#region バージョンチェック

		/// <summary>
		/// This runs on a background thread, so it never touches controls. It logs through Utility
		/// and tells the form about a newer version by posting WM_NEW_VERSION to mainWnd, the form's handle
		/// taken on the UI thread.
		/// </summary>
		private void threadVersionCheck(object mainWnd)
		{
			try {
				//--- ログ
				Utility.PushLog("Version check start.");

				//--- バージョンチェック
				string indata = Utility.getHttpData("http://updates.example/soft/yourfileversion.htm");
				// getHttpData returning an empty string counts as a failed fetch. The thread ends
				// after logging it.
				if(indata=="") {
					Utility.PushLog(">> 取得失敗");
					return;
				}
				// Takes the text between the two markers; for example "Late Version:123<br>"
				// yields "123". A non-numeric result makes int.Parse throw, and the catch below
				// logs it.
				string newVersionNo = Utility.cutText(indata, "Late Version:", "<br>");
				if(newVersionNo=="") {
					Utility.PushLog(">> 取得失敗");
					return;
				}

				//--- ログ
				Utility.PushLog("Late version:"+newVersionNo);
				int newVersion = int.Parse(newVersionNo);

				//--- 本体ウインドウにメッセージ送信
				if(newVersion>CmnDefs.APP_VERSION) {
					// The post happens only when the fetched number is larger than
					// CmnDefs.APP_VERSION, compared as integers. The UI thread then shows the
					// dialog in OnNewVersion.
					Utility.PostMessage((IntPtr)mainWnd,CmnDefs.WM_NEW_VERSION,0,0);
				}

				//--- ログ
				Utility.PushLog(">> check end.");
				Utility.PushLog("");
			}
			catch(System.Exception exp) {
				Utility.PushLog(exp.ToString());
				return;
			}

			Utility.PushLog("");
		}

		/// <summary>
		/// Runs on the UI thread from WndProc. OK hands the update page to the shell with
		/// Process.Start, which opens it in the default browser.
		/// </summary>
		private void OnNewVersion()
		{
			//--- メッセージダイアログ
			System.Windows.Forms.DialogResult dr = MessageBox.Show("最新版が公開されています。\r\nダウンロードページを開きますか？",
				"バージョンチェック",
				MessageBoxButtons.OKCancel);
			if(dr==DialogResult.OK) {
				Process.Start("http://updates.example/");
			}
		}

		#endregion

		#region ログ出力

		/// <summary>
		/// Each WM_LOG message pulls exactly one entry from Utility's queue and appends it to the
		/// list box.
		/// </summary>
		private void OnLog()
		{
			//--- ログ取り出し
			string txt = Utility.PopLog();
			Log(txt);
		}

    #endregion

    #region その他
		/// <summary>
		/// Returns everything after the first "video&amp;file=" to the end of the URL, minus
		/// trailing tabs, spaces and line breaks. For example "x?video&amp;file=clip.wmv " gives
		/// "clip.wmv", and a URL without the key gives an empty string.
		/// </summary>
		private string searchFileName(string url)
		{
			string key = "video&file=";
			int keyLength = key.Length;
			int pos = url.IndexOf(key);
			if(pos<0) {
				return "";
			}
			pos += keyLength;
			string fileName = url.Substring(pos);
			char[] trimChars = new char[]{'\t', ' ', '\r', '\n'};
			fileName = fileName.TrimEnd(trimChars);
			return fileName;
		}

    /// <summary>
    /// Names of four characters or fewer get ".flv" appended as they are: "" becomes ".flv" and
    /// "a.wm" becomes "a.wm.flv". Longer names lose their extension, so "clip.wmv" becomes
    /// "clip.flv". GetFileNameWithoutExtension also drops any directory part, and if it throws, the
    /// error is logged and the plain append is used.
    /// </summary>
    private string convertExt(string fileName)
		{
			int pos = fileName.Length;
			if(pos<=4) {
				//--- 余りにも短いものはそのまま
				return fileName+".flv";
			}
			else {
				try {
					string saveFileName = System.IO.Path.GetFileNameWithoutExtension(fileName);
					saveFileName += ".flv";
					return saveFileName;
				}
				catch(System.Exception exp) {
          Log(exp.ToString());
				}
				return fileName+".flv";
			}
		}

		/// <summary>
		/// Replaces every "&amp;amp;" with "&amp;", matching case-insensitively. For example
		/// "a&amp;amp;b&amp;AMP;c" becomes "a&amp;b&amp;c". Positions are found in the lowercase
		/// copy, but the kept slices are copied from the original txt, so the other letters keep
		/// their case.
		/// </summary>
		private string convertAmp(string txt)
		{
			string newtxt = "";
			string extText = txt.ToLower();
			int pos = 0;
			for (; ; ) {
				int p = extText.IndexOf("&amp;", pos);
				if (p == -1) break;
				newtxt += txt.Substring(pos, p - pos) + "&";
				// Skips the five characters of the matched entity before searching again.
				pos = p + 5;
				//--- 小文字になっているので、時間もったいないけどしょうがない。
			}
			// When the input ends exactly with "&amp;", pos equals the length and nothing more is
			// appended.
			if (pos != txt.Length) {
				newtxt += txt.Substring(pos);
			}

			return newtxt;
		}
    #endregion

    #region Log

    /// <summary>
    /// Writes to the list box directly, so it must run on the UI thread. Worker threads go through
    /// Utility.PushLog and WM_LOG instead. Setting TopIndex scrolls the newest line into view.
    /// </summary>
    private void Log(string txt)
		{
			lsbLog.Items.Add(txt);
			lsbLog.TopIndex = lsbLog.Items.Count - 1;
		}

    #endregion

    #region onUserMessage

    /// <summary>
    /// WM_LOG to WM_TASK_END are private window messages (WM_USER plus 1 to 4). They are
    /// posted from worker threads and handled here, so every UI update runs on the form's thread.
    /// The base handler runs first so normal form processing is not delayed.
    /// </summary>
    protected override void WndProc(ref Message m)
		{
			base.WndProc (ref m);

			if(m.Msg==CmnDefs.WM_LOG)
				OnLog();

			if(m.Msg==CmnDefs.WM_NEW_VERSION)
				OnNewVersion();

			if(m.Msg==CmnDefs.WM_USER_CLOSE)
				OnUserClose();

      if (m.Msg == CmnDefs.WM_TASK_END)
        OnTaskEnd(m.WParam.ToInt32(), m.LParam.ToInt32());
		}

		#endregion

		#region バージョン情報

		private void menuAbout_Click(object sender, System.EventArgs e)
		{
			using(FormAbout d = new FormAbout())
				d.ShowDialog();
		}
		#endregion

		#region ボタン イベント

		/// <summary>
		/// Each button is compared in turn and at most one branch runs. Play and Stop here must
		/// stay in step with menuDownStart_Click and menuDownStop_Click, which do the same work.
		/// </summary>
		private void toolBarMain_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			if(e.Button==btnAddURL)
				OnBtnAddURL();

			if(e.Button==btnDelLine)
				OnBtnDownTaskDel();

			if(e.Button==btnLogClear)
				lsbLog.Items.Clear();

			if(e.Button==btnPlay) {
				this.bTaskPlay = true;
				UpdateViewOfToolButton();

				//--- タスク
				taskCtr.DOWN_TASK_ABORT = false;
			}
			if(e.Button==btnStop) {
				this.bTaskPlay = false;
				UpdateViewOfToolButton();

				//--- タスク
				taskCtr.DOWN_TASK_ABORT = true;
			}

			if(e.Button==btnReload) {
				OnBtnReload();
			}

			if(e.Button==btnTaskUp)
				OnBtnTaskUp();

			if(e.Button==btnTaskDown)
				OnBtnTaskDown();

			if(e.Button==btnAuto) 
				OnAutoPatrol();

			if(e.Button==btnReduce) 
				OnReduce();

			if(e.Button==btnTaskEdit) 
				OnTaskEdit();

			if(e.Button==btnPreview) 
				OnPreview();
		}

    #endregion

    #region URL追加
    /// <summary>
    /// Splits the dialog text into lines. Each line is trimmed, passed through revisionURL,
    /// validated, has "&amp;amp;" decoded, is typed, gets a save name and is appended under the
    /// lock. Rejected lines are collected and logged after the count of added URLs.
    /// </summary>
    private void OnBtnAddURL()
		{
			//--- 入力ダイアログ
			bool bUseBaseName;
			string BaseName = "";
			string inputData;
			using(FormAddURL d = new FormAddURL()) {
				if(d.ShowDialog()!=DialogResult.OK)
					return;

				bUseBaseName = d.USE_BASE_NAME;
				if(bUseBaseName) {
					BaseName = d.BASE_NAME;
				}

				inputData = d.InputData;
			}
			// Numbers the base-name files over accepted lines only. Base name "trip" gives
			// trip_001.flv, trip_002.flv and so on, and blank or rejected lines do not use up a
			// number.
			int index=1;


			// Appending CRLF makes the last line end with a separator, so the loop also picks up
			// input that lacks a final newline.
			inputData += "\r\n";

			//--- ＵＲＬ取得
			System.Collections.ArrayList errList = new System.Collections.ArrayList();

			int CNT = 0;
			int i = 0;
			for( ;; ) {
				// The loop splits only on CRLF and jumps two characters past each one. Lines
				// separated by a bare LF therefore stay together as one candidate.
				int p = inputData.IndexOf("\r\n", i);
				if(p<0) break;

				string orgUrl = inputData.Substring(i, p-i);
				i = p+2;

				orgUrl = Utility.TrimEdge(orgUrl);


				//--- 空行チェック
				if (orgUrl == "") {
					continue;
				}

				//--- REVISION
				orgUrl = Utility.revisionURL(orgUrl);
        
				//--- URL チェック
				if( !Utility.IsURL(orgUrl) ) {
					string errtxt = "["+orgUrl+"] はキャンセルしました";
					errList.Add(errtxt);
					continue;
				}

				//--- NP 処理
				orgUrl = convertAmp(orgUrl);

				//--- URL Type 取得
				System.Int32 dlType = UrlDataTypeUtility.GetUrlDataType(orgUrl);

				//--- 保存ファイル名取得
				string fileName;
				if(bUseBaseName) {
					//--- ベース名指定は無条件
					fileName = string.Format("{0}_{1:D3}.flv", BaseName, index);
					index++;
				}
				else {
					switch(dlType) {
					case UrlDataTypeUtility.URL_DATA_TYPE_YOU_TUBE:
						// Entries of URL_DATA_TYPE_YOU_TUBE are queued with an empty file name.
						// Other types derive the name from the URL, so a URL without the
						// "video&file=" key ends up named ".flv".
						fileName = "";
						break;

					default:
						fileName = searchFileName(orgUrl);
						fileName = convertExt(fileName);
						break;
					}
				}

				//--- 既存のURL？
				bool bIsExist;
				// The duplicate check and the Add run under a single lock, so no worker can change
				// the lists between them. A duplicate is still added, but as STATUS_ALREADY_DUMMY,
				// so it is shown and never downloaded.
				lock(TaskListLock) {
					bIsExist = false;
					if (historyList.IsExistURL(orgUrl))
						bIsExist = true;
					else if (downList.IsExistDownURL(orgUrl))
						bIsExist = true;

					//--- 登録
					DownloadData data = new DownloadData();
					if (bIsExist)
						data.STATUS = DownloadData.STATUS_ALREADY_DUMMY;
					else
						data.STATUS = DownloadData.STATUS_WAIT;
					data.URL = orgUrl;
					data.FLV_URL = "";
					data.FILENAME = fileName;
					data.SIZE = 0;
					downList.Add(data);
				}

				// Duplicates are queued as dummies, so they are counted too. CNT is the number of
				// rows added, not the number of new downloads.
				CNT ++;
			}

			if(CNT>0) {
				Log("URL を "+CNT.ToString()+"件追加しました");
			}
			UpdateViewOfDownloadList();


			//--- エラーの確認
			if(errList.Count>0) {
				Log("URL 追加時にエラーを検出しました");
				foreach(string errLog in errList) {
					Log(errLog);
				}
			}
		}

		/// <summary>
		/// Does the same as one line of OnBtnAddURL, without base names and without revisionURL,
		/// and logs its error straight away. It returns false only for an empty or invalid URL; a
		/// duplicate is still queued as STATUS_ALREADY_DUMMY and returns true.
		/// </summary>
		private bool AddDownloadURL(string orgUrl)
		{
			//--- REVISION
			orgUrl = Utility.TrimEdge(orgUrl);
			if (orgUrl == "") {
				return false;
			}

			//--- URL チェック
			if(!Utility.IsURL(orgUrl)) {
				string errtxt = "["+orgUrl+"] はキャンセルしました";
				Log(errtxt);
				return false;
			}

			//--- NP 処理
			orgUrl = convertAmp(orgUrl);

			//--- URL Type 取得
			System.Int32 dlType = UrlDataTypeUtility.GetUrlDataType(orgUrl);

			//--- 保存ファイル名取得
			string fileName;
			switch (dlType) {
				case UrlDataTypeUtility.URL_DATA_TYPE_YOU_TUBE:
					fileName = "";
					break;

				default:
					fileName = searchFileName(orgUrl);
					fileName = convertExt(fileName);
					break;
			}

			//--- 既存のURLあるか？どうか
			bool bIsExist;
			lock(TaskListLock) {
				bIsExist = false;
				if (historyList.IsExistURL(orgUrl))
					bIsExist = true;
				else if (downList.IsExistDownURL(orgUrl))
					bIsExist = true;

				//--- 登録
				DownloadData data = new DownloadData();
				if (bIsExist)
					data.STATUS = DownloadData.STATUS_ALREADY_DUMMY;
				else
					data.STATUS = DownloadData.STATUS_WAIT;
				data.URL = orgUrl;
				data.FLV_URL = "";
				data.FILENAME = fileName;
				data.SIZE = 0;
				downList.Add(data);
			}

			return true;
		}

		#endregion

		#region ダウンロードタスク削除

		/// <summary>
		/// Deletion is done in two passes under the lock. Selected rows are marked
		/// STATUS_TO_DELETE, then every marked entry is removed. Rows in STATUS_WORK are skipped
		/// because their DownloadData object has been handed to a running worker.
		/// </summary>
		private void OnBtnDownTaskDel()
		{
			//--- 確認
			switch(MessageBox.Show("選択中のタスクを削除しますか？", "確認", MessageBoxButtons.OKCancel)) {
				case DialogResult.OK:
					break;
				default:
					return;
			}

			//--- 即時削除 ができないので、削除したいものにフラグを立てた後に後からまとめて削除
			lock(TaskListLock) {

				// The row index equals the downList position because rows are only appended or
				// trimmed and never sorted.
				for(int i=0; i<lstDownloadList.SelectedItems.Count; i++) {
					//--- 'active' ソート してないので、インデックスと 配列カウンタは一致しない
					int idx = lstDownloadList.SelectedItems[i].Index;

					//--- ダウンロード中のやつは削除対象から除く
					if (downList[idx].STATUS == DownloadData.STATUS_WORK)
						continue;
						
					downList[idx].STATUS = DownloadData.STATUS_TO_DELETE;
				}

				//--- 逆からまとめて削除
				for(int i=downList.Count-1; i>=0; i--) {
					if(downList[i].STATUS == DownloadData.STATUS_TO_DELETE)
						downList.Remove(downList[i]);
				}
			}
			// The selection is cleared before the refresh. Otherwise selected row indexes would
			// point at different entries once the list has shrunk.
			lstDownloadList.SelectedItems.Clear();

			UpdateViewOfDownloadList();
		}
		#endregion

		#region 不要完了タスク削除

		/// <summary>
		/// Removes finished (STATUS_SUCCESS) and duplicate (STATUS_ALREADY_DUMMY) entries, plus any
		/// already marked STATUS_TO_DELETE. Waiting, working, postponed and failed entries stay,
		/// using the same mark-then-remove-backwards scheme.
		/// </summary>
		private void OnReduce()
		{
			//--- 確認
			switch(MessageBox.Show("ダウンロード済タスク、キャンセルタスクを削除してもよろしいですか？", "確認", MessageBoxButtons.OKCancel)) {
				case DialogResult.OK:
					break;
				default:
					return;
			}
			//--- 即時削除 ができないので、削除したいものにフラグを立てた後に後からまとめて削除
			lock(TaskListLock) {
				foreach(DownloadData data in downList){
					if(data.STATUS == DownloadData.STATUS_SUCCESS)
						data.STATUS = DownloadData.STATUS_TO_DELETE;
					else if(data.STATUS == DownloadData.STATUS_ALREADY_DUMMY)
						data.STATUS = DownloadData.STATUS_TO_DELETE;
				}
				//--- 逆からまとめて削除
				for(int i=downList.Count-1; i>=0; i--) {
					if(downList[i].STATUS == DownloadData.STATUS_TO_DELETE)
						downList.RemoveAt(i);
				}
			}
			lstDownloadList.SelectedItems.Clear();

			UpdateViewOfDownloadList();
		}
		#endregion

		#region 再取得

		/// <summary>
		/// Only finished, failed, postponed or duplicate entries are reset to STATUS_WAIT, with
		/// their sizes and FLV_URL cleared so the progress columns go blank and the timer picks
		/// them up again. Entries that are waiting or working are left alone. A reset duplicate is
		/// downloaded like any new entry.
		/// </summary>
		private void OnBtnReload()
		{
			//--- 確認
			switch(MessageBox.Show("選択中のタスクを再取得しましか？", "確認", MessageBoxButtons.OKCancel)) {
				case DialogResult.OK:
					break;
				default:
					return;
			}

			lock(TaskListLock) {

				for(int i=0; i<lstDownloadList.SelectedItems.Count; i++) {
					//--- 'active' ソート してないので、インデックスと 配列カウンタは一致しない
					int idx = lstDownloadList.SelectedItems[i].Index;

					switch(downList[idx].STATUS) {
						case DownloadData.STATUS_SUCCESS:
						case DownloadData.STATUS_ERROR:
						case DownloadData.STATUS_NEXT_WAIT:
						case DownloadData.STATUS_ALREADY_DUMMY:
							downList[idx].STATUS = DownloadData.STATUS_WAIT;
							downList[idx].SIZE = 0;
							downList[idx].FLV_URL = "";
							downList[idx].FLV_SIZE = 0;
							break;
					}
				}
			}
			lstDownloadList.SelectedItems.Clear();

			UpdateViewOfDownloadList();
		}

		#endregion

		#region タスクの順位を上げる

		/// <summary>
		/// Moves the selected block one row up by swapping field values with Set, so the
		/// DownloadData objects stay where they are. For [a,b,c,d] with rows 2 and 3 selected, the
		/// ascending swaps give [a,c,d,b]. The sort is what makes the block move together, and the
		/// running check keeps these swaps away from objects that workers hold.
		/// </summary>
		private void OnBtnTaskUp()
		{
			//--- ターゲット登録
			if(lstDownloadList.SelectedItems.Count<=0)
				return;
			int[] indexes = new int[lstDownloadList.SelectedItems.Count];
			for(int i=0; i<lstDownloadList.SelectedItems.Count; i++)
				indexes[i] = lstDownloadList.SelectedItems[i].Index;

			//--- ソートしておく
			Array.Sort(indexes);

			//--- 先頭にある場合は移動できない
			if(indexes[0]<=0)
				return;

			//--- ダウンロード中はダメ
			if(IsRunning()) {
				MessageBox.Show("タスク編集はダウンロードを停止した状態で行って下さい","おしらせ",MessageBoxButtons.OK);
				return;
			}

			//--- アイテム移動
			DownloadData tmpData = new DownloadData();
			for(int i=0; i<indexes.Length; i++) {
				int X = indexes[i];
				int x = X-1;
				if(x>=0) {
					tmpData.Set(downList[x]);
					downList[x].Set(downList[X]);
					downList[X].Set(tmpData);
				}
			}
			UpdateViewOfDownloadList();

			//--- セレクト
			lstDownloadList.SelectedIndices.Clear();
			for(int i=0; i<indexes.Length; i++) {
				// The selection follows the moved entries, with each index reduced by one.
				lstDownloadList.SelectedIndices.Add(indexes[i]-1);
			}
		}

		/// <summary>
		/// Mirrors OnBtnTaskUp. The swaps run from the highest selected index down, so for
		/// [a,b,c,d] with rows 0 and 1 selected the result is [c,a,b,d]. The move is refused if the
		/// last selected row is already at the bottom.
		/// </summary>
		private void OnBtnTaskDown()
		{
			//--- ターゲット登録
			if(lstDownloadList.SelectedItems.Count<=0)
				return;
			int[] indexes = new int[lstDownloadList.SelectedItems.Count];
			for(int i=0; i<lstDownloadList.SelectedItems.Count; i++)
				indexes[i] = lstDownloadList.SelectedItems[i].Index;

			//--- ソートしておく
			Array.Sort(indexes);

			//--- 最後尾にある場合は移動できない
			int maxIndex = downList.Count-1;
			// maxIndex is the last valid downList position, Count minus one.
			if(indexes[indexes.Length-1]>=maxIndex)
				return;

			//--- ダウンロード中はダメ
			if(IsRunning()) {
				MessageBox.Show("タスク編集はダウンロードを停止した状態で行って下さい","おしらせ",MessageBoxButtons.OK);
				return;
			}

			//--- アイテム移動
			DownloadData tmpData = new DownloadData();
			for(int i=indexes.Length-1; i>=0; i--) {
				int X = indexes[i];
				int x = X+1;
				if(x<=maxIndex) {
					tmpData.Set(downList[x]);
					downList[x].Set(downList[X]);
					downList[X].Set(tmpData);
				}
			}
			UpdateViewOfDownloadList();

			//--- セレクト
			lstDownloadList.SelectedIndices.Clear();
			for(int i=0; i<indexes.Length; i++) {
				lstDownloadList.SelectedIndices.Add(indexes[i]+1);
			}
		}

		#endregion

		#region 動画の preview

		private void OnPreview()
		{
			//--- 選択しているのが
			if(lstDownloadList.SelectedItems.Count != 1) {
				MessageBox.Show("プレビューしたい動画を１つ選択してください","おしらせ",MessageBoxButtons.OK);
				return;
			}

			int idx = lstDownloadList.SelectedItems[0].Index;

			// Passes the entry's URL field, not FLV_URL, to the preview window.
			string flvUrl=downList[idx].URL;

			//--- ウインドウ
			FormPreview win = GetPreviewDialog();
			// The window is shown modeless and reused across calls. MoviePlay loads the new
			// address into the same instance.
			win.Show();
			win.MoviePlay(flvUrl);
		}

		private void menuPreview_Click(object sender, System.EventArgs e)
		{
			OnPreview();
		}
    #endregion

    #region URLプレビューダイアログ
    /// <summary>
    /// Creates the preview window on first use and registers this form as its close listener. The
    /// window then calls OnCloseingNotify, which clears the field so that the next call builds a
    /// fresh window.
    /// </summary>
    private FormPreview GetPreviewDialog()
		{
			if(previewForm == null) {
				previewForm = new FormPreview();
				previewForm.SetCloseListener(this);
			}

			return previewForm;
		}

		#endregion

		#region ターミネート


		/// <summary>
		/// Closing is cancelled while downloads run, because the state may only be saved after the
		/// workers stop. The actual shutdown is deferred to OnUserClose through WM_USER_CLOSE, so
		/// this handler does not block inside the close event.
		/// </summary>
		private void FormMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			//--- ダウンロード中ならユーザーメッセージを送って帰る
			if(!IsRunning()) {
				//---  セーブ
				SaveStatus();

				//--- 正常終了
				return;
			}

			//--- イベントキャンセル
			e.Cancel = true;

			//--- ログ
			Log("ターミネート処理開始");

			//--- ユーザーメッセージ
			Utility.PostMessage(Handle, CmnDefs.WM_USER_CLOSE, 0, 0);
		}

		/// <summary>
		/// Closing is split into steps. The abort flag is set first so the workers stop, and then
		/// every worker thread is joined. If the preview window is still open, WM_USER_CLOSE is posted again
		/// after a short pause, so this repeats until OnCloseingNotify has cleared previewForm.
		/// Only after that is WM_CLOSE posted, and FormMain_Closing then finds no running threads
		/// and saves.
		/// </summary>
		private void OnUserClose()
		{

//--- ダウンロード終了待ち
			this.taskCtr.DOWN_TASK_ABORT = true;

			// Join blocks the UI thread until each worker returns. WM_TASK_END messages they post
			// meanwhile wait in the queue, and OnTaskEnd later finds those slots already null.
			for(int i=0;i<this.downloadTaskThreads.Length; i++) {
				if(this.downloadTaskThreads[i]!=null) {
					this.downloadTaskThreads[i].Join();
					this.downloadTaskThreads[i] = null;
				}
			}

			//--- プレビュー使用してたらまずはそっちから終了
			if(previewForm!=null) {
				// The short pause and the repost give the message loop a turn between checks,
				// until the preview window reports its closing.
				Thread.Sleep(100);
				
				Utility.PostMessage(Handle, CmnDefs.WM_USER_CLOSE, 0, 0);
				return;
			}

			//--- 強制終了
			Utility.PostMessage(Handle, CmnDefs.WM_CLOSE, 0, 0);
		}

		/// <summary>
		/// A slot is cleared only after Join, in OnTaskEnd or OnUserClose. A worker that has
		/// finished but whose WM_TASK_END is not yet handled still counts as running.
		/// </summary>
		private bool IsRunning()
		{
			for(int i=0;i<this.downloadTaskThreads.Length; i++) {
				if(this.downloadTaskThreads[i]!=null) {
					return true;
				}
			}

			return false;
		}

		//--- 子ウインドウのクローズ通知
		public void OnCloseingNotify(object target)
		{
			//--- プレビュー
			if(previewForm==target) {
				// Only the preview window is tracked, compared by reference. Other notifying
				// windows are ignored.
				previewForm = null;
			}
		}


		#endregion

		#region 各種状態ロード セーブ

		/// <summary>
		/// Saves config and the download list first, then prunes history older than HISTORY_PERIOD
		/// days (30 keeps the entries from the last 30 days), passing HISTORY_BACKUP and the backup
		/// file name along, and finally saves the history. It always returns true.
		/// </summary>
		private bool SaveStatus()
		{
			string basePath = Application.StartupPath+"\\";
			config.SaveFile( basePath + CmnDefs.CONFIG_FILE );
			downList.SaveFile( basePath + CmnDefs.DOWNLOADLIST_FILE );
			//--- 古いログを削除
			DateTime dtCancel = DateTime.Now;
			dtCancel = dtCancel.AddDays( -config.HISTORY_PERIOD );
			historyList.DeleteBeforeHistory(dtCancel, config.HISTORY_BACKUP, CmnDefs.HISTORY_BACKUP_FILE);
			historyList.SaveFile( basePath + CmnDefs.HISTORY_FILE );
			return true;
		}

		/// <summary>
		/// Each file loads independently. A failed download list or history is cleared so no
		/// partial data remains, while a failed config load is only logged. It always returns true.
		/// </summary>
		private bool LoadStatus()
		{
			string basePath = Application.StartupPath+"\\";
			if(!config.LoadFile( basePath + CmnDefs.CONFIG_FILE )) {
				Log("コンフィグ設定が新規作成されました");
			}
			if(!downList.LoadFile( basePath + CmnDefs.DOWNLOADLIST_FILE )) {
				Log("ダウンロードリストを初期化しました");
				downList.Clear();
			}
			if(!historyList.LoadFile( basePath + CmnDefs.HISTORY_FILE )) {
				Log("ダウンロード履歴を初期化しました");
				historyList.Clear();
			}

			return true;
		}

		#endregion

		#region 終了メニュー

		private void menuExit_Click(object sender, System.EventArgs e)
		{
			// Posts WM_CLOSE rather than closing directly, so the request passes through
			// FormMain_Closing and is deferred while workers run.
			Utility.PostMessage(Handle, CmnDefs.WM_CLOSE, 0, 0);
		}
		#endregion

		#region URL追加メニュー

		private void menuAddURL_Click(object sender, System.EventArgs e)
		{
			OnBtnAddURL();
		}
		#endregion
    #region ダウンロードタスク削除メニュー

    private void menuDelTask_Click(object sender, System.EventArgs e)
		{
			OnBtnDownTaskDel();
		}

		#endregion

    #region メインタイマー

    #region OnMainTimerIdle
    /// <summary>
    /// Starts at most one worker per tick. With three slots it takes three seconds to fill them
    /// all. The spool folder is read first, even when downloading is stopped or aborted, so dropped
    /// URLs still appear in the list.
    /// </summary>
    private void timerMain_Tick(object sender, System.EventArgs e)
		{
			//--- 一時ダウンロードファイルフォルダの更新
			CheckSpoolHolder();

			//--- ダウンロード中断
			if(taskCtr.DOWN_TASK_ABORT)
				return;

			//--- 空きスレッド検索
			int freeTask = GetExistDownloadFreeThread();
			// With every slot busy, the tick only repaints to show worker progress.
			if(freeTask<0) {
				//--- 状態表示の更新
				UpdateViewOfDownloadList();
				return;
			}

			//--- ダウンロード指示がでてるか
			if(!bTaskPlay) {
				//--- 状態表示の更新
				UpdateViewOfDownloadList();
				return;
			}

			//--- 滞ってるタスクがなければ抜ける
			if(downList.Count<=0)
				return;

			//--- 待ち状態のダウンロードを取得
			bool bExistNextWait=false;
			DownloadData ddata=null;
			// The first STATUS_WAIT entry in list order is started, so list position is the
			// priority. Any STATUS_NEXT_WAIT entries seen before it are only noted.
			foreach (DownloadData tmpData in downList)
			{
				//--- 順位最上位のがダウンロードタスクの対象
				if(tmpData.STATUS == DownloadData.STATUS_WAIT) {
					ddata = tmpData;
					break;
				}

				if(tmpData.STATUS == DownloadData.STATUS_NEXT_WAIT)
					bExistNextWait = true;
			}

			//--- 実行するタスクが存在しない場合
			if(ddata==null) {
				//--- 後回しタスクがなければ抜ける
				if(!bExistNextWait) {
					UpdateViewOfDownloadList();
					return;
				}

				//--- 後回しタスクを、実行状態に切替
				lock(TaskListLock) {
					// With nothing waiting, postponed entries are turned back into STATUS_WAIT.
					// They are started on the following ticks, not on this one.
					foreach (DownloadData tmpData in downList){
						if(tmpData.STATUS == DownloadData.STATUS_NEXT_WAIT)
							tmpData.STATUS = DownloadData.STATUS_WAIT;
					}
				}
				UpdateViewOfDownloadList();
				Log("後回しになったタスクに再挑戦します");
				return;
			}

			//--- 保存フォルダーの存在を確認
			if(!System.IO.Directory.Exists(config.DOWN_HOLDER)) {
				// A missing download folder shows a hint in the status bar, and the entry stays
				// waiting, so the check repeats every tick.
				StatusLog(CmnDefs.SLOG_HOLDER);
				return;
			}
			// Clears the hint. StatusLog repaints only when the message number changes.
			StatusLog(CmnDefs.SLOG_NORMAL);

			//--- ダウンロードを追加
      if (!AddDownloadTask(ddata, freeTask))
        Log("タスクの開始に失敗しました");
		}

    #endregion

    #region 空きスレッド取得
    private int GetExistDownloadFreeThread()
		{
			// Only the first DOWNLOAD_TASK_COUNT slots of the MAX_DOWNLOAD_COUNT-element array are
			// used. The config value must therefore not exceed it, or indexing throws.
			for(int ii=0; ii<config.DOWNLOAD_TASK_COUNT; ii++) {
				if(downloadTaskThreads[ii]==null)
					return ii;
			}
			return -1;
		}

    #endregion

    #region チェック 追加用 ホルダー - ファイルが存在すれば ダウンロードリストに読み込む

    /// <summary>
    /// Each *.txt file in the spool folder holds one URL that SpoolData reads. The files are sorted
    /// so they are queued in name order, and each one is deleted after reading, whether or not it
    /// loaded, so it is never read twice.
    /// </summary>
    private void CheckSpoolHolder()
		{
			//--- ホルダーが無いなら抜ける
			if(!Directory.Exists(FormMain.SPOOL_HOLDER))
				return;

			//--- 拡張子 *.TXT の一覧を取得
			string[] fileList = Directory.GetFiles(SPOOL_HOLDER, "*.txt");
			if(fileList.Length<=0)
				return; 

			//--- ファイル名順にソート
			Array.Sort(fileList);

			//--- ちょっと複雑。。。
			//--- YFLSpooler 使って ファイルを作るときに、新規のファイルを作る前に消しているので、互いの仕事を重複していることになる
			//--- で、その時に競合が起ってエラーを出した事がったのでその対処でこんなことになっています
			//--- FormMain 内に YFLSpooler.SpoolData の実態を作らなくてもいいですけどね。フィールドが１個じゃとってももったいないので。。

			//--- EXE 多重起動ガード
			// The named mutex "YFLSpooler" is shared with the spooler process. Files are read only
			// when the mutex can be taken without waiting; if the spooler holds it, this tick
			// skips the folder and tries again on the next one.
			Mutex appMutex = new Mutex(false, "YFLSpooler");
			bool bMutexLocked = false;
			try {
				//--- ダウンロードプロセス起動中なら抜ける
				if(appMutex.WaitOne(0, false)==true) {
					//--- EXE 多重起動ガード ● LOCK
					bMutexLocked = true;

					// A single SpoolData instance is reused for every file in the batch.
					YFLSpooler.SpoolData spoolData = new YFLSpooler.SpoolData();
					foreach(string fileName in fileList) {
						//--- ファイル読み込み
						if(spoolData.LoadFile(fileName)) {
							// Goes through AddDownloadURL, so spooled duplicates are queued as
							// STATUS_ALREADY_DUMMY and invalid URLs are logged and dropped.
							if(AddDownloadURL(spoolData.URL)) {
								Log(spoolData.URL+" : を追加しました");
							}
							else {
								Log(spoolData.URL+" : をタスク追加に失敗しました");
							}
						}
						else {
							Log(fileName+"の読み込みに失敗しました");
						}

						//--- 読み込めても、読み込めなくてもファイルを削除
						File.Delete(fileName);
					}
				}
			}
			catch (System.Exception) {
				// On any exception the list view is not refreshed.
				return;
			}
			finally {
				//--- EXE 多重起動ガード ロック解除
				if(bMutexLocked) {
					// The mutex is released only if it was taken, and its handle is closed in
					// every case.
					appMutex.ReleaseMutex();
				}
				appMutex.Close();
			}

			//--- 状態表示の更新
			UpdateViewOfDownloadList();
		}

    #endregion

    #region ダウンロードタスク追加
    /// <summary>
    /// The worker type is chosen from GetUrlDataType. Each worker receives the window handle, the
    /// slot index, the entry, the history, the download folder, taskCtr and the lock. The status is
    /// set to STATUS_WORK under the lock before the thread starts, so the next tick's scan passes
    /// over this entry.
    /// </summary>
    private bool AddDownloadTask(DownloadData data, int threadID)
		{
			try {
				// An occupied slot returns false without touching the entry.
				if(downloadTaskThreads[threadID]!=null)
					return false;

				lock(TaskListLock) {
					//--- 状態変更
					data.STATUS = DownloadData.STATUS_WORK;

					System.Int32 dlType = UrlDataTypeUtility.GetUrlDataType(data.URL);
					switch(dlType) {
						//--- ダウンロード スレッドワーカー 起動
						case UrlDataTypeUtility.URL_DATA_TYPE_YOUR_FILE_HOST	:
							DownloadTaskYourFileHost taskYourFileHost = new DownloadTaskYourFileHost(Handle, threadID, data, historyList, config.DOWN_HOLDER, taskCtr, TaskListLock);
							downloadTaskThreads[threadID] = new Thread(taskYourFileHost.ThreadWorker);
							downloadTaskThreads[threadID].Start();
							break;

						case UrlDataTypeUtility.URL_DATA_TYPE_YOU_TUBE	:
							DownloadTaskYouTube taskYouTube = new DownloadTaskYouTube(Handle, threadID, data, historyList, config.DOWN_HOLDER, taskCtr, TaskListLock);
							downloadTaskThreads[threadID] = new Thread(taskYouTube.ThreadWorker);
							downloadTaskThreads[threadID].Start();
							break;

						default:
							// An unknown URL type is marked STATUS_ERROR. The timer then skips it
							// until the user reloads it.
							data.STATUS = DownloadData.STATUS_ERROR;
							return false;
					}
				}
			}
			catch(System.Exception exp) {
				// Exceptions here, for example from creating or starting the thread, are logged
				// and reported to the timer as a failed start.
				Log(exp.ToString());
				return false;
			}

			return true;
		}

    #endregion

    #region ダウンロードタスク終了処理
    /// <summary>
    /// This runs on the UI thread after a worker posts WM_TASK_END. Join waits for the worker to exit
    /// before its slot is cleared. Once the slot is null, GetExistDownloadFreeThread and IsRunning
    /// see it as free.
    /// </summary>
    private void OnTaskEnd(int taskID, int taskResult)
		{
			//--- Join
			if(downloadTaskThreads[taskID]!=null) {
				downloadTaskThreads[taskID].Join();
				downloadTaskThreads[taskID]=null;
			}

			//--- 状態表示の更新
			UpdateViewOfDownloadList();
		}

    #endregion
    #endregion

    #region ステータスバー出力
    /// <summary>
    /// The last message number shown by StatusLog. It starts at zero, so the first call with any
    /// other number writes the panel.
    /// </summary>
    private int StatusLog_Back;
    /// <summary>
    /// Status-bar text is rewritten only when the message number changes, so repeated ticks do not
    /// flicker. SLOG_HOLDER means the folder is missing, and any other value clears the text.
    /// </summary>
    private void StatusLog(int logNo)
		{
			if(logNo==StatusLog_Back)
				return;
			StatusLog_Back = logNo;


			switch(logNo) {
				case CmnDefs.SLOG_HOLDER:
					sPanel2.Text = "ダウンロードフォルダを設定してください";
					break;
				default:
					sPanel2.Text = "";
					break;
			}
		}
		
		#endregion

		#region 基本設定

		/// <summary>
		/// The config object is changed only when the dialog returns OK. A new DOWNLOAD_TASK_COUNT
		/// takes effect on the next tick because GetExistDownloadFreeThread reads it every time.
		/// </summary>
		private void menuConfig_Click(object sender, System.EventArgs e)
		{
			using(FormConfig d = new FormConfig()) {
				d.SetConfigData(config);
				if(d.ShowDialog()==DialogResult.OK) {
					d.GetConfigData(config);
				}
			}
		}

		#endregion

		#region ログクリア
		private void menuLogClear_Click(object sender, System.EventArgs e)
		{
			lsbLog.Items.Clear();
		}
		#endregion

		#region////// 各種イベント

		private void FormMain_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// KeyPreview is on, so Delete pressed anywhere in the form brings up the delete
			// confirmation for the selected rows.
			if (e.KeyCode == Keys.Delete) {
				OnBtnDownTaskDel();
			}
		}

		private void lstDownloadList_DoubleClick(object sender, System.EventArgs e)
		{
			OnTaskEdit();
		}

		#endregion

    #region 自動巡回

    private void menuAutoErotube_Click(object sender, System.EventArgs e)
		{
			OnAutoPatrol();
		}

		/// <summary>
		/// Fetches one page as EUC-JP and searches an uppercase copy so the matches ignore case,
		/// while cutting the kept text from the original. Links and title lines are gathered
		/// separately and then sorted by position, so each link falls under the nearest title
		/// before it. Every title restarts the file numbering, and links that come before any title
		/// are dropped.
		/// </summary>
		private void OnAutoPatrol()
		{
			//--- 確認
			switch(MessageBox.Show("「巡回ブログ」さんを自動巡回します。よろしいですか？", "確認", MessageBoxButtons.OKCancel)) {
				case DialogResult.OK:
					break;
				default:
					return;
			}

			DownLinkDataList linkList = new DownLinkDataList();

			int newAddLinkCnt=0;
			try {
				string indata = Utility.getHttpData("http://blog.example/","euc-jp");
				string indataU = indata.ToUpper();

				//=============== 直リンク

				for (int i = 0; ; ) {
					//--- web ダンロードアドレス search
					int p = indataU.IndexOf("HTTP://WWW.YOURFILEHOST.COM", i);
					if (p < 0) break;

					// Takes whichever of ".WMV" or ".MPG" comes first after the match. The length
					// p2-p+4 keeps the four-character extension: p=100 with ".WMV" at 140 gives a
					// 44-character link.
					int p2 = getMinNumber(indataU.IndexOf(".WMV", p), indataU.IndexOf(".MPG", p));
					if(p2 < 0) break;

					//--- 切り出し
					string linkStr = indata.Substring(p, p2-p+4);

					//--- リンク保存
					DownLinkData linkData = new DownLinkData();
					linkData.INDEX = p;
					linkData.DATA_TYPE = DownLinkData.TYPE_LINK;
					linkData.LINK_DATA = linkStr;
					linkList.Add(linkData);

					//--- 次へ
					i = p+linkStr.Length;
				}

				//--- 同じものは、無視する
				for(int x=1; x<linkList.Count; x++) {
					if (linkList[x].LINK_DATA == linkList[x - 1].LINK_DATA)
						linkList[x - 1].DATA_TYPE = DownLinkData.TYPE_DEL;
				}

				for(int x=linkList.Count-1; x>=0; x--) {
					if (linkList[x].DATA_TYPE == DownLinkData.TYPE_DEL)
						linkList.RemoveAt(x);
				}

				//=============== 作品名
				for (int i = 0; ; ) {
					int p = indataU.IndexOf("YOURFILEHOSTより", i);
					if (p < 0) break;
					//--- 改行まで切り出し
					int p2 = indataU.IndexOf("\r\n", p);
					if (p2 < 0) break;
					string paraStr = indataU.Substring(p, p2 - p);
					//--- ＢＲタグが含まれているか
					int p3 = paraStr.IndexOf("<BR");
					// Marker lines without "<BR" are skipped by jumping past them. Otherwise the
					// title is the text after the marker line up to the next "<BR", trimmed.
					if (p3 < 0) {
						i = p+paraStr.Length;
						continue;
					}

					//--- 作品名取得
					i = p + paraStr.Length;
					int p4 = indataU.IndexOf("<BR", i);
					if (p4 < 0) break;
					string linkStr = Utility.TrimEdge(indata.Substring(i, p4 - i));

					//--- リンク保存
					DownLinkData linkData = new DownLinkData();
					// INDEX is the position after the marker line, so SortByIndex places the title
					// ahead of the links that follow it in the page.
					linkData.INDEX = i;
					linkData.DATA_TYPE = DownLinkData.TYPE_BASENAME;
					linkData.LINK_DATA = linkStr;
					linkList.Add(linkData);

					//--- 次へ
					i += linkStr.Length;
				}

				//--- インデックスソート
				linkList.SortByIndex();

				//=============== リストに追加
				lock(TaskListLock) {
					//--- はじめにベース名以外の同じリンクを無視
					foreach (DownLinkData data in linkList) {
						// The first pass marks links already in the history or the queue as
						// TYPE_LINK_ALREADY. They are still queued as dummies and still take a
						// number, so numbering matches the page.
						if (data.DATA_TYPE != DownLinkData.TYPE_LINK) continue;

						bool bIsExist = false;
						if (historyList.IsExistURL(data.LINK_DATA))
							bIsExist = true;
						else if (downList.IsExistDownURL(data.LINK_DATA))
							bIsExist = true;

						if (bIsExist)
							data.DATA_TYPE = DownLinkData.TYPE_LINK_ALREADY;
					}

					//--- 登録
					string useBaseName="";
					int totalcnt=1;
					for (int i=0; i<linkList.Count; i++) {
						if (linkList[i].DATA_TYPE == DownLinkData.TYPE_BASENAME) {
							useBaseName = Utility.ModifyUseableFileName(linkList[i].LINK_DATA);
							// ModifyUseableFileName makes the title usable as a file name, and the
							// counter restarts. A title followed by three links gives T_001.flv to
							// T_003.flv.
							totalcnt = 1;
							continue;
						}

						if (useBaseName == "") {
							continue;
						}

						DownloadData ddata=new DownloadData();
						ddata.URL = linkList[i].LINK_DATA;
						ddata.SIZE = 0;
						ddata.FLV_URL = "";
						ddata.FLV_SIZE = 0;
						ddata.FILENAME = string.Format("{0}_{1:D3}.flv", useBaseName, totalcnt);
						if (linkList[i].DATA_TYPE == DownLinkData.TYPE_LINK)
							ddata.STATUS = DownloadData.STATUS_WAIT;
						else
							ddata.STATUS = DownloadData.STATUS_ALREADY_DUMMY;
						downList.Add(ddata);

						totalcnt++;
						newAddLinkCnt ++;
					}
				}
			}
			catch(System.Exception exp) {
				Log(exp.ToString());
				// Any exception, from the network or from parsing, is logged, and the method
				// returns without a refresh or a count. Entries already appended stay in downList.
				return;
			}

			UpdateViewOfDownloadList();
			Log(string.Format("自動巡回の結果:{0}個のURLを追加しました", newAddLinkCnt));

		}

		/// <summary>
		/// Returns the smaller non-negative value, or -1 when both are negative: (5,3) gives 3,
		/// (-1,7) gives 7, (-1,-1) gives -1. It serves both for IndexOf results and for name
		/// lengths in GetCmnName.
		/// </summary>
		private int getMinNumber(int val1, int val2)
		{
			if(val1<0 && val2<0)
				return -1;
			if(val1>=0 && val2>=0) {
				if(val1>val2)
					return val2;
				return val1;
			}
			if(val1<0)
				return val2;
			return val1;
		}

		#endregion

		#region 履歴編集

		/// <summary>
		/// Blocked while any worker runs. The editor receives the current history and copies its
		/// edits back under the lock only on OK, and Cancel leaves the history untouched. Entries
		/// the editor hands back for backup are appended to the backup file in Shift_JIS when
		/// HISTORY_BACKUP is on.
		/// </summary>
		private void menuHistoryEdit_Click(object sender, System.EventArgs e)
		{
			//--- ダウンロード中はダメ
			if(IsRunning()) {
				MessageBox.Show("履歴の編集はダウンロードを停止した状態で行って下さい","おしらせ",MessageBoxButtons.OK);
				return;
			}

			ArrayList backupList;
			using(FormHistoryEditor d = new FormHistoryEditor()) {
				d.SetHistoryList(historyList);
				if(d.ShowDialog()!=DialogResult.OK){
					return;
				}

				//--- 退避のはずせなかったやつを書く
				backupList = d.GetBackupHistoryList();
				lock(TaskListLock) {
					d.GetHistoryList(historyList);
				}
			}

			try {
				if(config.HISTORY_BACKUP && backupList.Count>0) {
					// The second argument opens the backup file in append mode, so earlier backups
					// are kept.
					StreamWriter oldFile = new StreamWriter(CmnDefs.HISTORY_BACKUP_FILE,
						true,
						System.Text.Encoding.GetEncoding("Shift_JIS"));

					foreach(string oldline in backupList) {
						oldFile.WriteLine(oldline);
					}
						
					//--- ファイルにセーブ
					oldFile.Flush();
					oldFile.Close();
				}
			}
			catch(System.Exception exp) {
				// Write errors go to the file log instead of the list box.
				Utility.FileLog(exp.ToString());
				return;
			}
		}
		#endregion

		#region 不要タスクの削除
		private void menuReduce_Click(object sender, System.EventArgs e)
		{
			OnReduce();
		}
		#endregion

		#region ダウンロードタスク削除
		private void popMenuListDelete_Click(object sender, System.EventArgs e)
		{
			OnBtnDownTaskDel();
		}
		#endregion

		#region IE拡張機能

		/// <summary>
		/// Runs in Main before the form exists, and only when the registry key is present. If the
		/// key's default value differs from HumExt.htm in the current startup folder, as after the
		/// program folder moves, the user is asked, and on OK the key values and the HTML file are
		/// rewritten.
		/// </summary>
		private static void InitIEExt()
		{
			//--- 拡張機能 チェック
			USE_IE_EXTENTION = IsUseIEExt();
			if(!USE_IE_EXTENTION)
				return;

			//--- パス取得
			try {
				string exePath = Application.StartupPath;
				string htaPath = exePath+"\\HumExt.htm";
		
				//--- レジストリ into
				RegistryKey ieExtKey = Registry.CurrentUser.CreateSubKey(IEEXTKEY);
				string curVal = (string)ieExtKey.GetValue("");
				if (curVal.CompareTo(htaPath)!=0) {
					if(MessageBox.Show("実行パスが変更されています\r\nＩＥ拡張機能を修正します\r\n次回ＩＥ起動時に有効になります",
						"情報",
						MessageBoxButtons.OKCancel)==DialogResult.OK) {
						ieExtKey.SetValue("", htaPath);
						ieExtKey.SetValue("Contexts", 51, RegistryValueKind.DWord);
						ieExtKey.Close();
						
						//--- HumExt.htm 書き換え
						if(makeHamExtFile()) {
							MessageBox.Show("ＩＥ拡張機能を再設定しました\r\n次回ＩＥ起動時に有効になります");
						}
						else {
							MessageBox.Show("ＩＥ拡張ファイルの作成に失敗しました");
						}
					}
				}
			}
			catch(System.Exception exp) {
				Utility.FileLog(exp.ToString());
			}
		}

		
		/// <summary>
		/// OpenSubKey returns null when the key is absent, so the Close call throws and the catch
		/// reports false. An existing key gives true.
		/// </summary>
		private static bool IsUseIEExt()
		{
			//--- レジストリ into
			try {
				RegistryKey ieExtKey = Registry.CurrentUser.OpenSubKey(IEEXTKEY);
				ieExtKey.Close();

				return true;
			}
			catch (System.Exception exp) {
				Utility.FileLog(exp.ToString());

				return false;
			}
		}

		/// <summary>
		/// Writes HumExt.htm in code page 932 with the path of YFLSpooler.exe from the startup
		/// folder built in. Its script takes the URL from the clicked link or from selected text
		/// that looks like a host name, and runs that program with the URL as a quoted argument. It
		/// returns false if the file cannot be written.
		/// </summary>
		private static bool makeHamExtFile() 
		{
			//--- 拡張機能
			try {
				//--- ＨＴＭＬ組み立て
				string exePath = Application.StartupPath;
				string htaPath = exePath+"\\HumExt.htm";
				string appPath = exePath+"\\YFLSpooler.exe";
				// In this verbatim string, each doubled quote becomes a single quote in the file,
				// and appPath is spliced into the VBScript Run line.
				string writeText = @"<SCRIPT LANGUAGE=""JavaScript"" defer>
var wnd = external.menuArguments;
var doc = wnd.document;
var evt = wnd.event;
var elm = doc.elementFromPoint(evt.clientX, evt.clientY);
var act = doc.activeElement;
var txt = doc.selection.createRange().text
var loc = wnd.location;
var url = loc.href;
while (elm.parentElement) {
  if (act.tagName==""A"") {
    if(act.href.match(/^http/)) {
      url = act.href;
    }
    break;
  }
  else if (doc.selection) {
    if (txt.match(/[\w-]\.[a-z]{2}/)) {
      url = txt.replace(/\s/g,"""");
      url = url.replace(/^(h|)ttp:\/\//,"""");
      url = ""http://""+url;
    }
    break;
  }
  elm = elm.parentElement;
}
url = url.replace(/^http:\/\/ime\.nu\//,""http://"");
</SCRIPT>
<SCRIPT language=""VBScript"" defer>
Dim WshShell
Set WshShell = CreateObject(""WScript.Shell"")
WshShell.Run Chr(34) & """+appPath+@""" & Chr(34) & "" "" & Chr(34) & url & Chr(34), 1
</SCRIPT>
";
				//--- ファイル作成
				StreamWriter file = new StreamWriter(htaPath,
					false,
					System.Text.Encoding.GetEncoding(932));
				file.WriteLine(writeText);
				file.Flush();
				file.Close();
				return true;
			}
			catch (System.Exception exp) {
				Utility.FileLog(exp.ToString());
				return false;
			}
		}

		#endregion

		#region タスク編集メニュー

		private void menuBaseName_Click(object sender, System.EventArgs e)
		{
			OnTaskEdit();
		}

		#endregion
		
		#region タスク編集
		/// <summary>
		/// One selected row opens the single-task dialog, and several selected rows open the shared
		/// base-name editor.
		/// </summary>
		private void OnTaskEdit() {
			//--- チェック
			if(lstDownloadList.SelectedIndices.Count==0)
				return;
			if(lstDownloadList.SelectedIndices.Count==1) {
				OnTaskProperty();
				return;
			}
			OnBaseName();
		}
		#endregion
		
		#region ベース名セット
		/// <summary>
		/// Starts from the longest common prefix of the selected file names: "trip_001.flv" and
		/// "trip_002.flv" give "trip_00". The scan stops early once the prefix is empty. After the
		/// dialog, the selected rows are renamed with numbers in selection order, starting at 1.
		/// </summary>
		private void OnBaseName()
		{
			//--- 選択無し
			if(lstDownloadList.SelectedItems.Count<=0)
				return;

			//--- ダウンロード中はダメ
			if(IsRunning()) {
				MessageBox.Show("保存ファイル名の編集はダウンロードを停止した状態で行って下さい","おしらせ",MessageBoxButtons.OK);
				return;
			}

			//--- 共通化した名称を作る
			int idx = lstDownloadList.SelectedItems[0].Index;
			string cmnName = downList[idx].FILENAME;
			for(int i=1; i<lstDownloadList.SelectedItems.Count; i++) {
				idx = lstDownloadList.SelectedItems[i].Index;
				cmnName = GetCmnName(cmnName, downList[idx].FILENAME);
				if(cmnName.CompareTo("") == 0)
					break;
			}

			//--- ダイアログで修正
			using(FormTasksEdit win = new FormTasksEdit()) {
				win.SetCmnName(cmnName);
				if(win.ShowDialog()!=DialogResult.OK)
					return;
				cmnName = win.GetCmnName();
			}

			//--- 一括編集できるように編集
			lock(TaskListLock) {
				for(int i=0; i<lstDownloadList.SelectedItems.Count; i++) {
					idx = lstDownloadList.SelectedItems[i].Index;

					//--- <...001.flv> みたいに番号採番
					downList[idx].FILENAME = string.Format("{0}_{1:D3}.flv", cmnName, i+1);
				}
			}
			UpdateViewOfDownloadList();
		}
		#endregion

		#region タスク編集
		/// <summary>
		/// The entry is shown in the dialog and written back under the lock only on OK. The running
		/// check keeps this edit away from entries held by workers.
		/// </summary>
		private void OnTaskProperty()
		{
			//--- 選択複数
			if(lstDownloadList.SelectedItems.Count!=1)
				return;

			//--- ダウンロード中はダメ
			if(IsRunning()) {
				MessageBox.Show("タスク編集はダウンロードを停止した状態で行って下さい","おしらせ",MessageBoxButtons.OK);
				return;
			}

			int idx = lstDownloadList.SelectedItems[0].Index;

			//--- ダイアログ
			using(FormTaskEdit win = new FormTaskEdit()) {
				win.SetDownData(downList[idx]);
				if(win.ShowDialog()!=DialogResult.OK)
					return;

				//--- 情報更新
				lock(TaskListLock) {
					win.GetDownData(downList[idx]);
				}
			}
			UpdateViewOfDownloadList();
		}

		/// <summary>
		/// Compares the names one character at a time up to the shorter length and stops at the
		/// first difference: ("abc","abd") gives "ab", and ("ab","abc") gives "ab".
		/// </summary>
		private string GetCmnName(string name1, string name2) {
			string tmpName = "";
			int Max = getMinNumber(name1.Length, name2.Length);
			for(int i=0; i<Max; i++) {
				string t1 = name1.Substring(i, 1);
				string t2 = name2.Substring(i, 1);
				if(t1.CompareTo(t2) != 0)
					break;
				tmpName += t1;
			}
			return tmpName;
		}

    #endregion

    #region 設定ポップアップ

		/// <summary>
		/// Exactly one of the add and delete items is enabled, depending on USE_IE_EXTENTION.
		/// </summary>
		private void menuSetting_Popup(object sender, System.EventArgs e)
		{
			if(USE_IE_EXTENTION) {
				menuIEExtAdd.Enabled = false;
				menuIEExtDel.Enabled = true;
			}
			else {
				menuIEExtAdd.Enabled = true;
				menuIEExtDel.Enabled = false;
			}
		}

    #endregion

    #region ＩＥ拡張追加

    /// <summary>
    /// CreateSubKey opens the key or creates it. The registry values are written before the HTML
    /// file, and the flag is set only once the file has been written as well.
    /// </summary>
    private void menuIEExtAdd_Click(object sender, System.EventArgs e)
		{
			//--- 拡張機能
			try {
				//--- パス取得
				string exePath = Application.StartupPath;
				string htaPath = exePath+"\\HumExt.htm";

				//--- レジストリ add
				RegistryKey ieExtKey = Registry.CurrentUser.CreateSubKey(IEEXTKEY);
				ieExtKey.SetValue("", htaPath);
				ieExtKey.SetValue("Contexts", 51, RegistryValueKind.DWord);
				ieExtKey.Close();

				//--- HumExt.htm 書き換え
				if(!makeHamExtFile()) {
					MessageBox.Show("ＩＥ拡張ファイルの作成に失敗しました");
					return;
				}
				
				USE_IE_EXTENTION = true;
				MessageBox.Show("ＩＥ拡張機能を設定しました\r\n次回ＩＥ起動時に有効になります");
			}
			catch(System.Exception exp) {
				Utility.FileLog(exp.ToString());
			}
		}

		#endregion

		#region ＩＥ拡張削除

		private void menuIEExtDel_Click(object sender, System.EventArgs e)
		{
			//--- 拡張機能
			try {
				//--- レジストリ del
				Registry.CurrentUser.DeleteSubKey(IEEXTKEY);
				USE_IE_EXTENTION = false;
				MessageBox.Show("ＩＥ拡張機能を削除しました\r\n次回ＩＥ起動時に有効になります");
			}
			catch(System.Exception exp) {
				Utility.FileLog(exp.ToString());
			}
		}

		#endregion

		#region 描画

		#region リスト描画

		/// <summary>
		/// Paints each row's background by status, and a selected row always gets the selection
		/// colour. The index guard skips rows that have no entry, since the row count follows
		/// downList only when UpdateViewOfDownloadList runs.
		/// </summary>
		private void lstDownloadList_DrawItem(object sender, System.Windows.Forms.DrawListViewItemEventArgs e)
		{
			int idx = e.ItemIndex;
			if(idx<0 || idx>=this.downList.Count)
				return;

			//--- 背景
			SolidBrush brush;
			if((e.State & ListViewItemStates.Selected)!=0) {
				Color col = Color.FromArgb(0xaa, 0xaa, 0xff);
				brush = new SolidBrush(col);
			}
			else {
				// Statuses without a case here, such as STATUS_TO_DELETE, keep the white default.
				Color col = Color.FromArgb(255,255,255);
				switch(downList[idx].STATUS) {
					case DownloadData.STATUS_WAIT:
						col = Color.FromArgb(255,255,255);
						break;
					case DownloadData.STATUS_WORK:
						col = Color.FromArgb(255,255,0xaa);
						break;
					case DownloadData.STATUS_SUCCESS:
						col = Color.FromArgb(0xaa,255,0xaa);
						break;
					case DownloadData.STATUS_NEXT_WAIT:
						col = Color.FromArgb(0xaa,0xdd,0xdd);
						break;
					case DownloadData.STATUS_ERROR:
						col = Color.FromArgb(255,0xaa,0xaa);
						break;
					case DownloadData.STATUS_ALREADY_DUMMY:
						col = Color.FromArgb(0xc8,0xc8,0xc8);
						break;
				}
				brush = new SolidBrush(col);
			}
			e.Graphics.FillRectangle(brush, e.Bounds);
			brush.Dispose();
			e.DrawFocusRectangle();
		}

		#endregion

		#region リスト描画

		/// <summary>
		/// Cell text is taken straight from downList by row index. The list view's own sub-items
		/// are empty placeholders.
		/// </summary>
		private void lstDownloadList_DrawSubItem(object sender, System.Windows.Forms.DrawListViewSubItemEventArgs e)
		{
			int idx = e.ItemIndex;
			if(idx<0 || idx>=this.downList.Count)
				return;

			SolidBrush brush = new SolidBrush(lstDownloadList.ForeColor);
			switch(e.ColumnIndex) {
				case 0:	//--- STATUS
					e.Graphics.DrawString(DownloadData.getSTATUS_DispName( downList[idx].STATUS),
						lstDownloadList.Font,
						brush,
						e.Bounds);
					break;
				case 1:	//--- ＵＲＬ
					e.Graphics.DrawString(downList[idx].URL,
						lstDownloadList.Font,
						brush,
						e.Bounds);
					break;
				case 2: //--- サイズ
					// Shows "downloaded/total Kb" in whole kilobytes, falling back to SIZE when
					// FLV_SIZE is not positive. SIZE 512000 with FLV_SIZE 1024000 gives "500/1000
					// Kb". The cell stays blank while SIZE is 0.
					if(downList[idx].SIZE!=0) {
						int flvsize = downList[idx].FLV_SIZE;
						if(flvsize<=0) {
							flvsize = downList[idx].SIZE;
						}

						//--- ダウンロードサイズ
						int dlsize = downList[idx].SIZE / 1024;
						//--- ファイルサイズ
						flvsize = flvsize / 1024;

						string strdata = dlsize.ToString()+"/"+flvsize.ToString()+" Kb";
						e.Graphics.DrawString(strdata,
							lstDownloadList.Font,
							brush,
							e.Bounds);
					}
					break;
				case 3: //--- %
					if(downList[idx].FLV_SIZE!=0) {
						// The product is taken as long because SIZE*100 overflows int above
						// 21,474,836 bytes. 512000*100/1024000 gives 50.
						int percent = (int)(((long)downList[idx].SIZE * 100) / downList[idx].FLV_SIZE);
						string strdata = percent.ToString()+" %";
						e.Graphics.DrawString(strdata,
							lstDownloadList.Font,
							brush,
							e.Bounds);
					}
					break;
				case 4: //--- FileName
					e.Graphics.DrawString(downList[idx].FILENAME,
						lstDownloadList.Font,
						brush,
						e.Bounds);
					break;
				case 5: //--- FLV URL
					e.Graphics.DrawString(downList[idx].FLV_URL,
						lstDownloadList.Font,
						brush,
						e.Bounds);
					break;
			}
			brush.Dispose();
			// The placeholder text is empty, so this draws nothing visible and the DrawString
			// above is what the user sees.
			e.DrawText();
		}
		#endregion

		#region ヘッダー描画

		private void lstDownloadList_DrawColumnHeader(object sender, System.Windows.Forms.DrawListViewColumnHeaderEventArgs e)
		{
			e.DrawBackground();
			e.DrawText();
		}

		#endregion
		#endregion

		#region 表示更新
		/// <summary>
		/// The list view only holds blank placeholder rows, trimmed from the end or appended until
		/// their count equals downList.Count. The real content is painted by the owner-draw
		/// handlers after Invalidate.
		/// </summary>
		private void UpdateViewOfDownloadList()
		{
			//--- カウントが違うなら セット
			if(lstDownloadList.Items.Count > this.downList.Count) {
				for(int i = lstDownloadList.Items.Count; i > this.downList.Count; i--) {
					lstDownloadList.Items.RemoveAt(i - 1);
				}

			}
			else if(lstDownloadList.Items.Count < this.downList.Count) {
				for(int i = lstDownloadList.Items.Count; i < this.downList.Count; i++) {
					lstDownloadList.Items.Add("");
					lstDownloadList.Items[i].SubItems.Add("");
					lstDownloadList.Items[i].SubItems.Add("");
					lstDownloadList.Items[i].SubItems.Add("");
					lstDownloadList.Items[i].SubItems.Add("");
					lstDownloadList.Items[i].SubItems.Add("");
					lstDownloadList.Items[i].SubItems.Add("");
				}
			}
			//--- OwnerDraw
			lstDownloadList.Invalidate();

			//--- 残りタスク数をセット
			int cnt=0;
			for(int i=0; i<downList.Count; i++) {
				switch(downList[i].STATUS) {
					case DownloadData.STATUS_WAIT:
					case DownloadData.STATUS_WORK:
						cnt++;
						break;
				}
			}
			// Counts waiting and working entries only: two waiting and one working show 3.
			sPanel1.Text = string.Format("残りタスク:{0}",cnt);
		}

		#endregion

		#region 一時履歴出力

		private void menuOutDownloadHistory_Click(object sender, System.EventArgs e)
		{
			DownHistoryDataList buffHistoryList=new DownHistoryDataList();
			lock(TaskListLock) {
				//--- まずは clone
				buffHistoryList.CopyFrom(historyList);
			}

			SaveFileDialog saveDlg=new SaveFileDialog();
			saveDlg.Filter = "Text File(*.txt)|*.txt|All Files(*.*)|*.*";
			saveDlg.FilterIndex=1;
			saveDlg.RestoreDirectory = true;
			saveDlg.AddExtension = true;

			//--- セーブダイアログ
			if(saveDlg.ShowDialog() != DialogResult.OK) {
				return;
			}

			//--- 書き込み
			buffHistoryList.WriteTextFile(saveDlg.FileName);
		}

		#endregion

		#region ダウンロードリストエクスポート

		private void menuExpDownloadList_Click(object sender, System.EventArgs e)
		{
			SaveFileDialog saveDialog=new SaveFileDialog();
			saveDialog.Filter = "Download List File(*.adl)|*.adl|All Files(*.*)|*.*";
			saveDialog.FilterIndex=1;
			saveDialog.RestoreDirectory = true;
			saveDialog.AddExtension = true;

			//--- セーブダイアログ
			if(saveDialog.ShowDialog() != DialogResult.OK) {
				return;
			}

			//--- 出力
			DownloadListFile dlFile = new DownloadListFile();
			// The export is stamped with the current time, then the whole downList is written to
			// the chosen file.
			dlFile.CREATE_DATE = DateTime.Now;
			if(dlFile.SaveAdditionalDownloadList(saveDialog.FileName, this.downList)) {
				Log("ダウンロードのエクスポートに成功しました");
			}
			else {
				Log("ダウンロードのエクスポートに失敗しました");
			}
		}
		#endregion

		#region ダウンロードリスト取り込み

		private void menuInpDownloadList_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog openDialog=new OpenFileDialog();
			openDialog.Filter = "Download List File(*.adl)|*.adl|All Files(*.*)|*.*";
			openDialog.FilterIndex=1;
			openDialog.RestoreDirectory = true;
			openDialog.AddExtension = true;

			//--- オープンダイアログ
			if(openDialog.ShowDialog() != DialogResult.OK) {
				return;
			}

			//--- ファイル読み込み、及び、追加。
			addDownLoadList(openDialog.FileName);
		}

		/// <summary>
		/// Imported entries go through the same history and queue duplicate check, but duplicates
		/// are skipped entirely instead of queued as dummies. New entries start as STATUS_WAIT and
		/// keep only URL and FILENAME. It returns false only when the file fails to load.
		/// </summary>
		private bool addDownLoadList(string fileName) {
			//--- 読み込みようのリストを作る
			DownloadDataList loadList=new DownloadDataList();

			//--- 取り込み
			DownloadListFile dlFile = new DownloadListFile();
			if(dlFile.LoadAdditionalDownloadList(fileName, loadList)){
				Log("追加ダウンロードリストの読み込みに成功しました");
			}
			else {
				Log("追加ダウンロードリストの読み込みに失敗しました");
				return false;
			}

			lock(TaskListLock) {
				//--- かぶったやつは除外して登録
				foreach(DownloadData data in loadList) {
					bool bIsExist = false;
					if (historyList.IsExistURL(data.URL))
						bIsExist = true;
					else if (downList.IsExistDownURL(data.URL))
						bIsExist = true;

					if (!bIsExist) {
						DownloadData newData = new DownloadData();
						newData.STATUS = DownloadData.STATUS_WAIT;
						newData.URL = data.URL;
						newData.FLV_URL = "";
						newData.FILENAME = data.FILENAME;
						newData.SIZE = 0;
						downList.Add(newData);
					}
				}
			}
			UpdateViewOfDownloadList();
			return true;
		}
		#endregion
		#region Formドラッグアンドドロップ処理

		private void FormMain_DragEnter(object sender, DragEventArgs e)
		{
			// Any drag is accepted here. DragDrop does the filtering.
			e.Effect = DragDropEffects.All;
		}

		private void FormMain_DragDrop(object sender, DragEventArgs e)
		{
			//--- ファイルドロップのみ
			if(e.Data.GetDataPresent(DataFormats.FileDrop)) {
				//--- 拡張子 *.ADL
				foreach(string fileName in (string[])e.Data.GetData(DataFormats.FileDrop)) {
					//--- 拡張子 チェック
					string ext = System.IO.Path.GetExtension(fileName);
					ext = ext.ToUpper();
					// The extension check ignores case, so ".adl" and ".ADL" both match, and other
					// dropped files are ignored. Cancel stops the remaining dropped files as well.
					if(ext.CompareTo(".ADL") == 0) {
						//--- 続行する？
						DialogResult yn = MessageBox.Show("ダウンロードリストを読み込みしてもよいですか？\r\n"+fileName,
							"確認",
							MessageBoxButtons.OKCancel);
						if(yn != DialogResult.OK) {
							break;
						}

						//--- ファイル読み込み、及び、追加。
						addDownLoadList(fileName);
					}
				}
			}
		}

		#endregion

    private void menuDownStart_Click(object sender, System.EventArgs e)
    {
      // Same effect as the toolbar Play button.
      this.bTaskPlay = true;
      UpdateViewOfToolButton();

      //--- タスク
      taskCtr.DOWN_TASK_ABORT = false;
    }

    private void menuDownStop_Click(object sender, System.EventArgs e)
    {
      // Same effect as the toolbar Stop button.
      this.bTaskPlay = false;
      UpdateViewOfToolButton();

      //--- タスク
      taskCtr.DOWN_TASK_ABORT = true;
    }

    private void menuHelp_Click(object sender, System.EventArgs e)
    {
      // The help file name is relative, so it is resolved against the current directory.
      Help.ShowHelp(this, "YFLHelp.chm");
    }
}
  #endregion
}

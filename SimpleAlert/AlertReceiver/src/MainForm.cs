/*
 * Runs a system-tray receiver that listens for UDP datagrams on a configured port and shows each
 * one as a blinking tray alert, with a hidden dialog for changing the port. The constructor binds
 * the UdpClient from the "port" app setting and loads the icons. Main creates the handle and
 * raises Load, which starts a worker thread; the worker blocks in Receive and posts each decoded
 * message to the UI thread through BeginInvoke. SetAlertMode and SetWaitMode switch the tray icon
 * between the blinking alert and idle, and a click on the icon returns it to idle. Exiting,
 * disposing and rebinding all stop the worker the same way: set m_closingReceiver, close the
 * client, then join the thread, so the worker treats the resulting receive failure as an expected
 * end. The OK button rebinds only when the port changed, then writes the port back into the
 * executable's config file.
 */
using System;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Reflection;

namespace SimpleAlert.AlertReceiver
{
       /// <summary>
       /// メインフォーム
       /// </summary>
       public class MainForm : System.Windows.Forms.Form
       {
              /// <summary>通知アイコンのインスタンス</summary>
              private System.Windows.Forms.NotifyIcon m_notifyIcon;
              /// <summary>通知アイコン用コンテキストメニューのインスタンス</summary>
              private System.Windows.Forms.ContextMenu m_contextMenu;
              /// <summary>終了メニュー項目のインスタンス</summary>
              private System.Windows.Forms.MenuItem m_exitMenuItem;
              /// <summary>拡散波受信ポート番号</summary>
              private int m_port = 0;
              /// <summary>受送信用UDPクライアントのインスタンス</summary>
              private UdpClient m_alertReceiver = null;
              /// <summary>拡散波受信スレッドのインスタンス</summary>
              private Thread m_alertReceiveThread = null;
              /// <summary>受信スレッドを止めるためにUDPクライアントを閉じている間 true</summary>
              private volatile bool m_closingReceiver = false;
              /// <summary>アラート受信モード時の通知アイコン画像を格納するアイコンのインスタンス</summary>
              private Icon m_waitModeIcon = null;
              /// <summary>アラート発生モード時の通知アイコン画像を格納するアイコンのインスタンス（立位）</summary>
              private Icon m_alertMode0Icon = null;
              /// <summary>アラート発生モード時の通知アイコン画像を格納するアイコンのインスタンス（臥位）</summary>
              private Icon m_alertMode1Icon = null;
              /// <summary>通知アイコンのアニメーション用タイマーのインスタンス</summary>
              private System.Windows.Forms.Timer m_alertAnimeTimer;
              /// <summary>タブコントロールのインスタンス</summary>
              private System.Windows.Forms.TabControl m_tabControl;
              /// <summary>ネットワーク設定タブページのインスタンス</summary>
              private System.Windows.Forms.TabPage m_netConfigTabPage;
              /// <summary>バージョン情報タブページのインスタンス</summary>
              private System.Windows.Forms.TabPage m_aboutTabPage;
              /// <summary>OKボタンのインスタンス</summary>
              private System.Windows.Forms.Button m_okButton;
              /// <summary>キャンセルボタンのインスタンス</summary>
              private System.Windows.Forms.Button m_cancelButton;
              /// <summary>設定メニュー項目のインスタンス</summary>
              private System.Windows.Forms.MenuItem m_configMenuItem;
              /// <summary>デリミタメニュー項目のインスタンス</summary>
              private System.Windows.Forms.MenuItem m_delimiterMenuItem;
              /// <summary>受信ポートラベルのインスタンス</summary>
              private System.Windows.Forms.Label m_portLabel;
              /// <summary>受信ポート番号入力用数値アップダウンボックスのインスタンス</summary>
              private System.Windows.Forms.NumericUpDown m_portNumericUpDown;
              /// <summary>バージョンラベルのインスタンス</summary>
              private System.Windows.Forms.Label m_versionLabel;
              /// <summary>著作権表示ラベルのインスタンス</summary>
              private System.Windows.Forms.Label m_authorLabel;
              /// <summary>最新版配布リンクラベルのインスタンス</summary>
              private System.Windows.Forms.LinkLabel m_distLinkLabel;
              /// <summary>配布リンクツールチップのインスタンス</summary>
              private System.Windows.Forms.ToolTip m_distLinkToolTip;
              /// <summary> 必要なデザイナ変数。</summary>
              private System.ComponentModel.IContainer components;

              /// <summary>
              /// コンストラクタ
              /// </summary>
              public MainForm()
              {
                     //
                     // Windows フォーム デザイナ サポートに必要です。
                     //
                     InitializeComponent();
                     //
                     // 拡散波受信用UDPクライアントのインスタンスを生成する
                     //
                     try
                     {
                           // The "port" app setting, for example "5000", makes the client bind UDP
                           // port 5000 on every local address. A missing key or a non-numeric
                           // value makes int.Parse throw, and so does a port already held by
                           // another socket in the UdpClient constructor.
                           m_port = int.Parse(ConfigurationSettings.AppSettings["port"]);
                           m_alertReceiver = new UdpClient(m_port);
                     }
                     catch (Exception ex)
                     {
                           // The original exception is kept as the inner exception. Main does not
                           // catch it, so a failed bind ends the program before the tray icon is
                           // set to any image.
                           throw new ApplicationException("通信の初期化に失敗しました:\r\n" + ex.Message, ex);
                     }
                     //
                     // 通知アイコン用アイコンを生成する
                     //
                     Assembly assembly = Assembly.GetExecutingAssembly();
                     // The three icons come from resources embedded in the executing assembly
                     // under these exact names. Renaming a resource or changing the default
                     // namespace breaks the lookup here.
                     System.IO.Stream stream = assembly.GetManifestResourceStream("AlertReceiver.WaitMode.ico");
                     this.m_waitModeIcon = new Icon(stream);
                     stream = assembly.GetManifestResourceStream("AlertReceiver.AlertMode0.ico");
                     this.m_alertMode0Icon = new Icon(stream);
                     stream = assembly.GetManifestResourceStream("AlertReceiver.AlertMode1.ico");
                     this.m_alertMode1Icon = new Icon(stream);
                     //
                     // バージョンラベルを設定する
                     //
                     this.m_versionLabel.Text = string.Format(this.m_versionLabel.Text, "AlertReceiver", Application.ProductVersion);

                     //
                     // 著作権表示ラベルを設定する
                     //
                     AssemblyCopyrightAttribute copyright
                            = (AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyCopyrightAttribute));
                     // The assembly must carry an AssemblyCopyrightAttribute. Without one,
                     // GetCustomAttribute returns null and this line throws while the form is
                     // being built.
                     this.m_authorLabel.Text = copyright.Copyright;

                     //
                     // 最新版配布リンクツールチップを設定する
                     //
                     string url = "http://dist.example/soft/alertreceiver.html";
                     // The address is stored on the link itself; DistLinkLabel_LinkClicked reads
                     // it back from the Link it is given rather than from a field.
                     this.m_distLinkLabel.Links[0].LinkData = url;
                     this.m_distLinkToolTip.SetToolTip(this.m_distLinkLabel, url);
              }
              /// <summary>
              /// アプリケーションのメインエントリーポイントです
              /// </summary>
              [STAThread]
              private static void Main()
              {
                     // The form is only the settings dialog, so it is not shown at start: its
                     // handle is made for the receive thread's BeginInvoke, Load is raised here,
                     // and the message loop runs without a main form, which it would show.
                     using (MainForm form = new MainForm())
                     {
                            form.CreateHandle();
                            form.OnLoad(EventArgs.Empty);
                            // The loop runs until Application.Exit is called from
                            // ExitMenuItem_Click. The using block then disposes the form, which
                            // stops the receiver once more through Dispose.
                            Application.Run();
                     }
              }

              /// <summary>
              /// コンポーネントの後始末を行います。
              /// </summary>
              /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
              protected override void Dispose(bool disposing)
              {
                     // Only the managed teardown below needs the disposing flag; the base class
                     // handles the rest.
                     if (disposing)
                     {
                            if (components != null)
                            {
                                   components.Dispose();
                            }
                            this.m_alertAnimeTimer.Dispose();
                            this.m_notifyIcon.Dispose();
                            this.m_contextMenu.Dispose();
                            // The flag is set before Close so that the worker's SocketException
                            // handler sees it and ends quietly. Join waits only after Close,
                            // because until then the worker is blocked in Receive and would never
                            // return.
                            this.m_closingReceiver = true;
                            this.m_alertReceiver.Close();
                            if (this.m_alertReceiveThread.IsAlive)
                            {
                                   this.m_alertReceiveThread.Join();
                            }
                            // The icons are disposed only after the worker has ended, after the
                            // timer and the tray icon that display them.
                            this.m_waitModeIcon.Dispose();
                            this.m_alertMode0Icon.Dispose();
                            this.m_alertMode1Icon.Dispose();
                     }
                     base.Dispose(disposing);
              }

              #region Windows Form Designer generated code
              /// <summary>
              /// デザイナ サポートに必要なメソッドです。
              /// このメソッドの内容を
              /// コード エディタで変更しないでください。
              /// </summary>
              private void InitializeComponent()
              {
                     this.components = new System.ComponentModel.Container();
                     this.m_notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
                     this.m_contextMenu = new System.Windows.Forms.ContextMenu();
                     this.m_configMenuItem = new System.Windows.Forms.MenuItem();
                     this.m_delimiterMenuItem = new System.Windows.Forms.MenuItem();
                     this.m_exitMenuItem = new System.Windows.Forms.MenuItem();
                     this.m_alertAnimeTimer = new System.Windows.Forms.Timer(this.components);
                     this.m_tabControl = new System.Windows.Forms.TabControl();
                     this.m_netConfigTabPage = new System.Windows.Forms.TabPage();
                     this.m_portNumericUpDown = new System.Windows.Forms.NumericUpDown();
                     this.m_portLabel = new System.Windows.Forms.Label();
                     this.m_aboutTabPage = new System.Windows.Forms.TabPage();
                     this.m_distLinkLabel = new System.Windows.Forms.LinkLabel();
                     this.m_authorLabel = new System.Windows.Forms.Label();
                     this.m_versionLabel = new System.Windows.Forms.Label();
                     this.m_distLinkToolTip = new System.Windows.Forms.ToolTip(this.components);
                     this.m_okButton = new System.Windows.Forms.Button();
                     this.m_cancelButton = new System.Windows.Forms.Button();
                     this.m_tabControl.SuspendLayout();
                     this.m_netConfigTabPage.SuspendLayout();
                     ((System.ComponentModel.ISupportInitialize)(this.m_portNumericUpDown)).BeginInit();
                     this.m_aboutTabPage.SuspendLayout();
                     this.SuspendLayout();
                     // 
                     // m_notifyIcon
                     // 
                     this.m_notifyIcon.ContextMenu = this.m_contextMenu;
                     this.m_notifyIcon.Text = "";
                     this.m_notifyIcon.Visible = true;
                     this.m_notifyIcon.Click += new System.EventHandler(this.NotifyIcon_Click);
                     // 
                     // m_contextMenu
                     // 
                     this.m_contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.m_configMenuItem,
            this.m_delimiterMenuItem,
            this.m_exitMenuItem});
                     // 
                     // m_configMenuItem
                     // 
                     this.m_configMenuItem.Index = 0;
                     this.m_configMenuItem.Text = "設定(&C)...";
                     this.m_configMenuItem.Click += new System.EventHandler(this.ConfigMenuItem_Click);
                     // 
                     // m_delimiterMenuItem
                     // 
                     this.m_delimiterMenuItem.Index = 1;
                     this.m_delimiterMenuItem.Text = "-";
                     // 
                     // m_exitMenuItem
                     // 
                     this.m_exitMenuItem.Index = 2;
                     this.m_exitMenuItem.Text = "終了(&X)";
                     this.m_exitMenuItem.Click += new System.EventHandler(this.ExitMenuItem_Click);
                     // 
                     // m_alertAnimeTimer
                     // 
                     this.m_alertAnimeTimer.Interval = 500;
                     this.m_alertAnimeTimer.Tick += new System.EventHandler(this.AlertAnimeTimer_Tick);
                     // 
                     // m_tabControl
                     // 
                     this.m_tabControl.Controls.Add(this.m_netConfigTabPage);
                     this.m_tabControl.Controls.Add(this.m_aboutTabPage);
                     this.m_tabControl.Location = new System.Drawing.Point(8, 8);
                     this.m_tabControl.Name = "m_tabControl";
                     this.m_tabControl.SelectedIndex = 0;
                     this.m_tabControl.Size = new System.Drawing.Size(272, 152);
                     this.m_tabControl.TabIndex = 0;
                     // 
                     // m_netConfigTabPage
                     // 
                     this.m_netConfigTabPage.Controls.Add(this.m_portNumericUpDown);
                     this.m_netConfigTabPage.Controls.Add(this.m_portLabel);
                     this.m_netConfigTabPage.Location = new System.Drawing.Point(4, 21);
                     this.m_netConfigTabPage.Name = "m_netConfigTabPage";
                     this.m_netConfigTabPage.Size = new System.Drawing.Size(264, 127);
                     this.m_netConfigTabPage.TabIndex = 0;
                     this.m_netConfigTabPage.Text = "ネットワーク設定";
                     // 
                     // m_portNumericUpDown
                     // 
                     this.m_portNumericUpDown.Location = new System.Drawing.Point(48, 40);
                     this.m_portNumericUpDown.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
                     this.m_portNumericUpDown.Name = "m_portNumericUpDown";
                     this.m_portNumericUpDown.Size = new System.Drawing.Size(72, 19);
                     this.m_portNumericUpDown.TabIndex = 1;
                     // 
                     // m_portLabel
                     // 
                     this.m_portLabel.AutoSize = true;
                     this.m_portLabel.Location = new System.Drawing.Point(16, 16);
                     this.m_portLabel.Name = "m_portLabel";
                     this.m_portLabel.Size = new System.Drawing.Size(83, 15);
                     this.m_portLabel.TabIndex = 0;
                     this.m_portLabel.Text = "受信ポート番号";
                     // 
                     // m_aboutTabPage
                     // 
                     this.m_aboutTabPage.Controls.Add(this.m_distLinkLabel);
                     this.m_aboutTabPage.Controls.Add(this.m_authorLabel);
                     this.m_aboutTabPage.Controls.Add(this.m_versionLabel);
                     this.m_aboutTabPage.Location = new System.Drawing.Point(4, 21);
                     this.m_aboutTabPage.Name = "m_aboutTabPage";
                     this.m_aboutTabPage.Size = new System.Drawing.Size(264, 127);
                     this.m_aboutTabPage.TabIndex = 1;
                     this.m_aboutTabPage.Text = "バージョン情報";
                     // 
                     // m_distLinkLabel
                     // 
                     this.m_distLinkLabel.AutoSize = true;
                     this.m_distLinkLabel.LinkArea = new System.Windows.Forms.LinkArea(0, 8);
                     this.m_distLinkLabel.Location = new System.Drawing.Point(152, 96);
                     this.m_distLinkLabel.Name = "m_distLinkLabel";
                     this.m_distLinkLabel.Size = new System.Drawing.Size(94, 15);
                     this.m_distLinkLabel.TabIndex = 2;
                     this.m_distLinkLabel.TabStop = true;
                     this.m_distLinkLabel.Text = "最新版配布サイト";
                     this.m_distLinkLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
                     this.m_distLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.DistLinkLabel_LinkClicked);
                     // 
                     // m_authorLabel
                     // 
                     this.m_authorLabel.AutoSize = true;
                     this.m_authorLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
                     this.m_authorLabel.Location = new System.Drawing.Point(48, 40);
                     this.m_authorLabel.Name = "m_authorLabel";
                     this.m_authorLabel.Size = new System.Drawing.Size(116, 15);
                     this.m_authorLabel.TabIndex = 1;
                     this.m_authorLabel.Text = "Copyright Information";
                     this.m_authorLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
                     // 
                     // m_versionLabel
                     // 
                     this.m_versionLabel.AutoSize = true;
                     this.m_versionLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
                     this.m_versionLabel.Location = new System.Drawing.Point(16, 16);
                     this.m_versionLabel.Name = "m_versionLabel";
                     this.m_versionLabel.Size = new System.Drawing.Size(75, 15);
                     this.m_versionLabel.TabIndex = 0;
                     this.m_versionLabel.Text = "{0} Version {1}";
                     this.m_versionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
                     // 
                     // m_distLinkToolTip
                     // 
                     this.m_distLinkToolTip.AutomaticDelay = 200;
                     this.m_distLinkToolTip.AutoPopDelay = 8000;
                     this.m_distLinkToolTip.InitialDelay = 200;
                     this.m_distLinkToolTip.ReshowDelay = 40;
                     // 
                     // m_okButton
                     // 
                     this.m_okButton.Location = new System.Drawing.Point(120, 168);
                     this.m_okButton.Name = "m_okButton";
                     this.m_okButton.Size = new System.Drawing.Size(75, 24);
                     this.m_okButton.TabIndex = 1;
                     this.m_okButton.Text = "OK";
                     this.m_okButton.Click += new System.EventHandler(this.OkButton_Click);
                     // 
                     // m_cancelButton
                     // 
                     this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
                     this.m_cancelButton.Location = new System.Drawing.Point(200, 168);
                     this.m_cancelButton.Name = "m_cancelButton";
                     this.m_cancelButton.Size = new System.Drawing.Size(80, 24);
                     this.m_cancelButton.TabIndex = 2;
                     this.m_cancelButton.Text = "キャンセル";
                     this.m_cancelButton.Click += new System.EventHandler(this.CancelButton_Click);
                     // 
                     // MainForm
                     // 
                     this.AcceptButton = this.m_okButton;
                     this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
                     this.CancelButton = this.m_cancelButton;
                     this.ClientSize = new System.Drawing.Size(290, 207);
                     this.ControlBox = false;
                     this.Controls.Add(this.m_cancelButton);
                     this.Controls.Add(this.m_okButton);
                     this.Controls.Add(this.m_tabControl);
                     this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
                     this.MaximizeBox = false;
                     this.MinimizeBox = false;
                     this.Name = "MainForm";
                     this.ShowInTaskbar = false;
                     this.Text = "Alert Receiver";
                     this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
                     this.Load += new System.EventHandler(this.MainForm_Load);
                     this.m_tabControl.ResumeLayout(false);
                     this.m_netConfigTabPage.ResumeLayout(false);
                     ((System.ComponentModel.ISupportInitialize)(this.m_portNumericUpDown)).EndInit();
                     this.m_aboutTabPage.ResumeLayout(false);
                     this.ResumeLayout(false);

              }
              #endregion

              #region [ イベントハンドラ ]

              /// <summary>
              /// フォームのロード処理
              /// </summary>
              /// <param name="sender">イベントを発生させたオブジェクトへの参照</param>
              /// <param name="e">イベントで使うパラメータを格納したオブジェクトへの参照</param>
              private void MainForm_Load(object sender, EventArgs e)
              {
                     // Load comes again when the form is first shown, and under Mono each time
                     // its window is made anew (ShowInTaskbar does that); only the first Load,
                     // raised by Main, sets the program up.
                     if (this.m_alertReceiveThread != null)
                     {
                            // Returning here keeps a later Load from starting a second receive
                            // thread on the same client.
                            return;
                     }
                     // The form serves only as a dialog, so it stays hidden until
                     // ConfigMenuItem_Click shows it.
                     this.Visible = false;
                     //
                     // アイドル状態にする
                     //
                     this.SetWaitMode();
                     //
                     // 拡散波受信スレッドを起動する
                     //
                     this.m_alertReceiveThread = new Thread(new ThreadStart(this.AlertReceiveThread));
                     // A new Thread is a foreground thread by default, so a running worker keeps
                     // the process alive. That is why every shutdown path closes the client and
                     // joins the thread.
                     this.m_alertReceiveThread.Start();
              }

              /// <summary>
              /// OKボタンの処理
              /// </summary>
              /// <param name="sender">イベントを発生させたオブジェクトへの参照</param>
              /// <param name="e">イベントで使うパラメータを格納したオブジェクトへの参照</param>
              private void OkButton_Click(object sender, System.EventArgs e)
              {
                     //
                     // 拡散波受信用UDPクライアントのインスタンスを再生成する
                     //
                     try
                     {
                           // The NumericUpDown is limited to 0–65535, so the decimal always fits
                           // in an int.
                           int port = (int)this.m_portNumericUpDown.Value;
                           // RebootReadThread binds the new port before closing the old client, so
                           // rebinding to the same port would fail while the old socket still
                           // holds it. An unchanged port therefore skips the rebind.
                           if (this.m_port != port)
                           {
                                  this.RebootReadThread(port);
                                  // m_port changes only after the rebind succeeds, and before
                                  // SaveConfig, which writes m_port to disk. If SaveConfig then
                                  // fails and OK is pressed again, the ports now match, so only
                                  // the save is retried.
                                  this.m_port = port;
                           }
                           //
                           // 設定ファイルの内容を更新する
                           //
                           // A config that cannot be loaded or saved shows its error the same way;
                           // the new port then stays in use for this session.
                           this.SaveConfig();
                     }
                     catch (Exception ex)
                     {
                           // The error is shown on the UI thread, using the dialog's caption as
                           // the message box title.
                           MessageBox.Show(ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                           // Returning early leaves the dialog open with the entered value, so the
                           // user can correct it or cancel. The old client is still receiving if
                           // the rebind failed.
                           return;
                     }
                     //
                     // 処理を終了する
                     //
                     this.WindowState = FormWindowState.Minimized;
                     // Hiding the form returns the program to tray-only mode. The same steps are
                     // in CancelButton_Click and must be kept matching. ShowInTaskbar comes first:
                     // under Mono changing it makes a new window, which would show again.
                     this.ShowInTaskbar = false;
                     this.Visible = false;
                     // Both menu items were disabled by ConfigMenuItem_Click while the dialog was
                     // open; re-enabling them lets the user reopen the dialog or exit.
                     this.m_configMenuItem.Enabled = true;
                     this.m_exitMenuItem.Enabled = true;
              }

              /// <summary>
              /// キャンセルボタンの処理
              /// </summary>
              /// <param name="sender">イベントを発生させたオブジェクトへの参照</param>
              /// <param name="e">イベントで使うパラメータを格納したオブジェクトへの参照</param>
              private void CancelButton_Click(object sender, System.EventArgs e)
              {
                     //
                     // 処理を終了する
                     //
                     this.WindowState = FormWindowState.Minimized;
                     // Cancel applies nothing. The up-down value is simply discarded, and
                     // ConfigMenuItem_Click reloads it from m_port the next time the dialog opens.
                     this.ShowInTaskbar = false;
                     this.Visible = false;
                     this.m_configMenuItem.Enabled = true;
                     this.m_exitMenuItem.Enabled = true;
              }

              /// <summary>
              /// 最新版配布リンクラベルの処理
              /// </summary>
              /// <param name="sender">イベントを発生させたオブジェクトへの参照</param>
              /// <param name="e">イベントで使うパラメータを格納したオブジェクトへの参照</param>
              private void DistLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
              {
                     string url = e.Link.LinkData as string;
                     if (url != null && url.StartsWith("http://"))
                     {
                            this.m_distLinkLabel.LinkVisited = true;
                            // Mono cannot start an address on Linux; the desktop's opener is asked.
                            if (Environment.OSVersion.Platform == PlatformID.Unix)
                            {
                                   // On Unix the address is passed as an argument to xdg-open.
                                   System.Diagnostics.Process.Start("xdg-open", url);
                            }
                            else
                            {
                                   // On other platforms Process.Start hands the address itself to
                                   // the shell, which opens it with the default handler.
                                   System.Diagnostics.Process.Start(url);
                            }
                     }
              }

              /// <summary>
              /// 通知アイコンのアニメーション用タイマの処理
              /// </summary>
              /// <param name="sender">イベントを発生させたオブジェクトへの参照</param>
              /// <param name="e">イベントで使うパラメータを格納したオブジェクトへの参照</param>
              private void AlertAnimeTimer_Tick(object sender, System.EventArgs e)
              {
                     // At the 500 ms interval set in InitializeComponent, each tick swaps the two
                     // alert images, so one full blink takes one second. Any other current icon,
                     // such as the wait icon, is replaced by m_alertMode1Icon.
                     if (this.m_notifyIcon.Icon == this.m_alertMode1Icon)
                     {
                            this.m_notifyIcon.Icon = this.m_alertMode0Icon;
                     }
                     else
                     {
                            this.m_notifyIcon.Icon = this.m_alertMode1Icon;
                     }
              }

              /// <summary>
              /// 通知アイコンのクリックイベントの処理
              /// </summary>
              /// <param name="sender">イベントを発生させたオブジェクトへの参照</param>
              /// <param name="e">イベントで使うパラメータを格納したオブジェクトへの参照</param>
              private void NotifyIcon_Click(object sender, System.EventArgs e)
              {
                     //
                     // 拡散波受信モードへ移行する
                     //
                     this.SetWaitMode();
              }
              #endregion

              #region [ メニュー項目のイベントハンドラ ]

              /// <summary>
              /// 設定メニューが選ばれた時の処理
              /// </summary>
              /// <param name="sender">イベントを発生させた要素のインスタンス</param>
              /// <param name="e">イベントで使うパラメータを格納したクラスのインスタンス</param>
              private void ConfigMenuItem_Click(object sender, System.EventArgs e)
              {
                     //
                     // ネットワーク設定タブを前面に出す
                     //
                     this.m_tabControl.SelectedTab = this.m_netConfigTabPage;
                     //
                     // 数値アップダウンボックスに値を設定する
                     //
                     this.m_portNumericUpDown.Value = this.m_port;
                     //
                     // 設定ダイアログを表示する
                     //
                     // The window is restored before ShowInTaskbar makes it anew, or under Mono the
                     // new window starts minimized and stays so.
                     this.WindowState = FormWindowState.Normal;
                     this.ShowInTaskbar = true;
                     this.Visible = true;
                     this.m_configMenuItem.Enabled = false;
                     this.m_exitMenuItem.Enabled = false;
              }

              /// <summary>
              /// 終了ボタンが選ばれた時の処理
              /// </summary>
              /// <param name="sender">イベントを発生させた要素のインスタンス</param>
              /// <param name="e">イベントで使うパラメータを格納したクラスのインスタンス</param>
              private void ExitMenuItem_Click(object sender, System.EventArgs e)
              {
                     // These are the same stop steps as in Dispose and RebootReadThread; Join must
                     // follow Close, or it would block for as long as Receive waits.
                     this.m_closingReceiver = true;
                     this.m_alertReceiver.Close();
                     if (this.m_alertReceiveThread.IsAlive)
                     {
                            this.m_alertReceiveThread.Join();
                     }
                     // Exit ends the message loop in Main. By then the worker has already
                     // finished, so no foreground thread keeps the process running.
                     Application.Exit();
              }
              #endregion

              /// <summary>
              /// アラートメッセージを受信してアラート発生モードにする
              /// （拡散波受信スレッド）
              /// </summary>
              private void AlertReceiveThread()
              {
                     // A SocketException is swallowed when its code is Interrupted or when
                     // m_closingReceiver is set; any other socket error is rethrown as an
                     // ApplicationException on this worker thread, outside any handler.
                     // ObjectDisposedException covers a close that lands between two Receive
                     // calls.
                     try
                     {
                            // 送信元IPアドレスの格納用インスタンスを生成する
                            IPEndPoint endPoint = new IPEndPoint(IPAddress.Any, 0);
                            // Runs until Receive throws; closing m_alertReceiver from the UI
                            // thread makes the blocked Receive fail (SocketError.Interrupted on
                            // Windows, TimedOut under Mono on Linux), or the next Receive throw
                            // ObjectDisposedException when the close comes between two of them;
                            // both are swallowed below so the thread ends quietly and Join can
                            // return.
                            while (true)
                            {
                                   // 送信されたアラートメッセージを受信する
                                   byte[] data = this.m_alertReceiver.Receive(ref endPoint);
                                   // バイト配列を文字列に変換する
                                   string message = Encoding.Default.GetString(data);
                                   // BeginInvoke runs SetAlertMode on the UI thread, which owns
                                   // the tray icon and the timer. It needs the handle that Main
                                   // created. Being asynchronous, it also keeps this thread from
                                   // waiting on a UI thread that may itself be blocked in Join.
                                   // Each datagram is decoded with the system default encoding, so
                                   // the sender must use the same code page.
                                   this.BeginInvoke(new SetAlertModeDelegate(this.SetAlertMode), new object[] { message });
                            }
                     }
                     catch (System.Net.Sockets.SocketException ex)
                     {
                            // ソケット通信の割り込みと、自ら閉じたクライアントの受信失敗は処理しない
                            if (ex.ErrorCode != (int)SocketError.Interrupted && !this.m_closingReceiver)
                            {
                                   // それ以外のソケットエラーは例外処理する
                                   throw new ApplicationException("通信エラーが発生しました: " + ex.Message, ex);
                            }
                     }
                     catch (ObjectDisposedException)
                     {
                            // 自ら閉じたクライアントでの受信は処理しない
                     }
                     catch (System.Threading.ThreadAbortException)
                     {
                            // スレッド中断の例外は処理しない
                     }
              }

              /// <summary>
              /// アラート発生モードにする
              /// </summary>
              /// <param name="message">メッセージ文字列</param>
              private void SetAlertMode(string message)
              {
                     //
                     // 通知アイコンをアラート発生モードにする
                     //
                     this.m_notifyIcon.Icon = this.m_alertMode1Icon;
                     // 通知アイコンのテキストは63文字までしか設定できないため切り詰める
                     if (message != null && message.Length > 63)
                     {
                            // A 100-character message, for example, keeps its first 63 characters
                            // as the tooltip text.
                            message = message.Substring(0, 63);
                     }
                     // A later alert overwrites the text and restarts the blinking; only a click
                     // on the tray icon clears it through SetWaitMode.
                     this.m_notifyIcon.Text = message;
                     //
                     // アニメーションを開始する
                     //
                     this.m_alertAnimeTimer.Enabled = true;
              }

              /// <summary>
              /// アイドル状態にする
              /// </summary>
              private void SetWaitMode()
              {
                     //
                     // アニメーションを停止する
                     //
                     this.m_alertAnimeTimer.Enabled = false;
                     //
                     // 通知アイコンを受信待機状態にする
                     //
                     this.m_notifyIcon.Icon = this.m_waitModeIcon;
                     // An empty tooltip marks the idle state; SetAlertMode fills it with the
                     // latest message.
                     this.m_notifyIcon.Text = "";
              }

              /// <summary>
              /// 拡散波受信スレッドを再起動する
              /// </summary>
              /// <param name="port">受信ポート番号</param>
              private void RebootReadThread(int port)
              {
                     //
                     // 通信の再初期化処理を実行する
                     //
                     UdpClient newAlertReceiver = null;
                     // The new client is bound first, so a port that cannot be opened throws here
                     // while the old client and its thread keep running.
                     try
                     {
                            newAlertReceiver = new UdpClient(port);
                     }
                     catch (Exception ex)
                     {
                            throw new ApplicationException("通信の再初期化に失敗しました:\r\n" + ex.Message, ex);
                     }
                     //
                     // 既存のクライアントのインスタンスを破棄する
                     //
                     this.m_closingReceiver = true;
                     // The worker reads this.m_alertReceiver on each loop pass. It has to end
                     // before the field is replaced, or it could go on to receive on the new
                     // client.
                     this.m_alertReceiver.Close();
                     if (this.m_alertReceiveThread.IsAlive)
                     {
                            this.m_alertReceiveThread.Join();
                     }
                     // The flag is cleared after the join and before the new thread starts, so
                     // real socket errors on the new client are rethrown again instead of being
                     // swallowed.
                     this.m_closingReceiver = false;
                     //
                     // アイドル状態にする
                     //
                     this.SetWaitMode();
                     //
                     // 新しいクライアントのインスタンスを格納する
                     //
                     this.m_alertReceiver = newAlertReceiver;
                     //
                     // 拡散波受信スレッドを再起動する
                     //
                     this.m_alertReceiveThread = new Thread(new ThreadStart(this.AlertReceiveThread));
                     // The new worker starts with m_alertReceiver already pointing at the new
                     // client and the icon back in its idle state.
                     this.m_alertReceiveThread.Start();
              }

              #region [ 設定保存 ]

              /// <summary>
              /// 設定内容を保存する
              /// </summary>
              private void SaveConfig()
              {
                     //
                     // 設定ファイル
                     //
                     XmlDocument config = new XmlDocument();
                     // With no resolver, the document loads without fetching any external DTD or
                     // entity it refers to.
                     config.XmlResolver = null;
                     // パス文字列を生成する
                     string path = string.Format("{0}.config", Application.ExecutablePath);
                     // 設定ファイルをロードする
                     config.Load(path);
                     // 「port」設定のXPath式文字列を生成する
                     string xpath = "/configuration/appSettings/add[@key='port']";
                     // XPathによって対象のXMLノードを得る
                     XmlNode selectedNode = config.SelectSingleNode(xpath);
                     // If the config has no add element with key "port", nothing is written. The
                     // new port is then used only until the program exits, and the next start
                     // reads the old value.
                     if (selectedNode == null)
                     {
                            return;
                     }
                     // 該当する「value属性」のノードを得る
                     XmlAttribute valueAttribute
                        = (XmlAttribute)selectedNode.Attributes.GetNamedItem("value");
                     // 「value属性」のノードを更新する
                     valueAttribute.Value = this.m_port.ToString();
                     // 設定ファイルを保存する
                     config.Save(path);
              }
              #endregion

              #region [ デリゲート ]

              /// <summary>アラート発生モードにするデリゲート</summary>
              private delegate void SetAlertModeDelegate(string message);
              /// <summary>アイドル状態にするデリゲート</summary>
              private delegate void SetWaitModeDelegate();
              #endregion
       }
}

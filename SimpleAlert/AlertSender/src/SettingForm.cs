/*
 * Shows a modal settings dialog for the destination host name and port, plus a version tab. The
 * caller assigns Port and Host before showing the form, and the Load handler copies them into the
 * controls. Clicking OK reads the controls back into those fields. A blank host becomes the
 * loopback address. Cancel leaves both fields as the caller set them. The constructor fills the
 * version tab from assembly metadata and attaches the download address to the link label.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;

namespace SimpleAlert.AlertSender
{
	/// <summary>
	/// SettingForm の概要の説明です。
	/// </summary>
	public class SettingForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TabControl m_tabControl;
		private System.Windows.Forms.TabPage m_netConfigTabPage;
		private System.Windows.Forms.TabPage m_aboutTabPage;
		private System.Windows.Forms.Button m_okButton;
		private System.Windows.Forms.Button m_cancelButton;
		private System.Windows.Forms.Label m_portLabel;
		private System.Windows.Forms.NumericUpDown m_portNumericUpDown;
		private System.Windows.Forms.Label m_versionLabel;
		private System.Windows.Forms.Label m_authorLabel;
		private System.Windows.Forms.LinkLabel m_distLinkLabel;
		private System.Windows.Forms.ToolTip m_distLinkToolTip;
		private System.Windows.Forms.Label m_hostLabel;
		private System.Windows.Forms.TextBox m_hostTextBox;
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Backing fields shared by the Port/Host properties and the Load and OK handlers; only OK
		/// overwrites them after the caller sets them.
		/// </summary>
		private int m_port = 0;
		private string m_host = null;

		public SettingForm()
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();

			// The designer text "{0} Version {1}" is a format template: {0} gets the program name
			// and {1} the product version.
			m_versionLabel.Text = string.Format(m_versionLabel.Text, "AlertSender", Application.ProductVersion);

			// アセンブリ情報から著作権を取得
			{
				Assembly myAssembly = Assembly.GetExecutingAssembly();
				AssemblyCopyrightAttribute copyright = (AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(myAssembly, typeof(AssemblyCopyrightAttribute));
				m_authorLabel.Text = copyright.Copyright;
			}
			// 最新版配布サイトのリンクを設定
			{
				string distUrl = "http://dist.example/soft/alertsender.html";
				// Links[0] is the single link made by the designer's LinkArea over the label's
				// eight characters; the click handler reads this LinkData back.
				m_distLinkLabel.Links[0].LinkData = distUrl;
				m_distLinkToolTip.SetToolTip(m_distLinkLabel, distUrl);
			}
		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。
		/// このメソッドの内容をコード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.m_tabControl = new System.Windows.Forms.TabControl();
			this.m_netConfigTabPage = new System.Windows.Forms.TabPage();
			this.m_hostTextBox = new System.Windows.Forms.TextBox();
			this.m_hostLabel = new System.Windows.Forms.Label();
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
			this.m_netConfigTabPage.Controls.Add(this.m_hostTextBox);
			this.m_netConfigTabPage.Controls.Add(this.m_hostLabel);
			this.m_netConfigTabPage.Controls.Add(this.m_portNumericUpDown);
			this.m_netConfigTabPage.Controls.Add(this.m_portLabel);
			this.m_netConfigTabPage.Location = new System.Drawing.Point(4, 21);
			this.m_netConfigTabPage.Name = "m_netConfigTabPage";
			this.m_netConfigTabPage.Size = new System.Drawing.Size(264, 127);
			this.m_netConfigTabPage.TabIndex = 0;
			this.m_netConfigTabPage.Text = "ネットワーク設定";
			// 
			// m_hostTextBox
			// 
			this.m_hostTextBox.Location = new System.Drawing.Point(48, 32);
			this.m_hostTextBox.Name = "m_hostTextBox";
			this.m_hostTextBox.Size = new System.Drawing.Size(200, 19);
			this.m_hostTextBox.TabIndex = 3;
			this.m_hostTextBox.Text = "";
			// 
			// m_hostLabel
			// 
			this.m_hostLabel.AutoSize = true;
			this.m_hostLabel.Location = new System.Drawing.Point(16, 16);
			this.m_hostLabel.Name = "m_hostLabel";
			this.m_hostLabel.Size = new System.Drawing.Size(82, 15);
			this.m_hostLabel.TabIndex = 2;
			this.m_hostLabel.Text = "送信先ホスト名";
			// 
			// m_portNumericUpDown
			// 
			this.m_portNumericUpDown.Location = new System.Drawing.Point(48, 80);
			this.m_portNumericUpDown.Maximum = new System.Decimal(new int[] {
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
			this.m_portLabel.Location = new System.Drawing.Point(16, 64);
			this.m_portLabel.Name = "m_portLabel";
			this.m_portLabel.Size = new System.Drawing.Size(95, 15);
			this.m_portLabel.TabIndex = 0;
			this.m_portLabel.Text = "送信先ポート番号";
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
			this.m_okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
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
			// SettingForm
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
			this.Name = "SettingForm";
			this.ShowInTaskbar = false;
			this.Text = "Alert Sender - 設定";
			this.Load += new System.EventHandler(this.SettingForm_Load);
			this.m_tabControl.ResumeLayout(false);
			this.m_netConfigTabPage.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.m_portNumericUpDown)).EndInit();
			this.m_aboutTabPage.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// 通信用ポートの取得/設定
		/// </summary>
		public int Port
		{
			get
			{
				return m_port;
			}
			set
			{
				m_port = value;
			}
		}

		/// <summary>
		/// 通信用ホストの取得/設定
		/// </summary>
		public string Host
		{
			get
			{
				return m_host;
			}
			set
			{
				m_host = value;
			}
		}

		private void SettingForm_Load(object sender, System.EventArgs e)
		{
			// Setting Value throws if the port is outside the control's range of 0 to 65535.
			m_portNumericUpDown.Value = m_port;
			m_hostTextBox.Text = m_host;
		}

		//== マウス・イベント ==

		private void OkButton_Click(object sender, System.EventArgs e)
		{
			// Host must be set before OK is clicked; a null host throws here.
			m_host = m_host.Trim();
			// The control caps Value at 0..65535, so the cast to int cannot overflow.
			m_port = (int)m_portNumericUpDown.Value;
			// Surrounding spaces are dropped, e.g. "  server " becomes "server".
			m_host = m_hostTextBox.Text.Trim();
			// A blank host entry falls back to the local loopback address.
			if( m_host.Length<1 )
			{
				m_host = "127.0.0.1";
			}
		}

		/// <summary>
		/// Nothing to do: the button's DialogResult closes the dialog, and Port and Host keep their
		/// earlier values.
		/// </summary>
		private void CancelButton_Click(object sender, System.EventArgs e)
		{
		}

		private void DistLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			string url = e.Link.LinkData as string;
			if( url!=null && url.StartsWith("http://") )
			{
				m_distLinkLabel.LinkVisited = true;
				// Mono cannot start an address on Linux; the desktop's opener is asked.
				if( Environment.OSVersion.Platform==PlatformID.Unix )
				{
					Process.Start("xdg-open", url);
				}
				else
				{
					Process.Start(url);
				}
			}
		}
	}
}

/*
 * Sends a text message as one UDP datagram to a host and port read from the appSettings of the
 * application's config file. Main either sends its single command-line argument and exits, or runs
 * the form, whose send button sends the trimmed text box contents. The settings dialog edits the
 * host and port held in the form's fields. It writes them back into the executable's .config file,
 * so they also apply at the next launch.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Configuration;
using System.Net.Sockets;
using System.Text;
using System.Xml;

namespace SimpleAlert.AlertSender
{
	/// <summary>
	/// MainForm の概要の説明です。
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Used by every send from the form; set by the constructor and replaced only when the
		/// settings dialog returns OK.
		/// </summary>
		private string m_sendHost;
		private int m_sendPort;
		private System.Windows.Forms.TextBox m_alertTextBox;
		private System.Windows.Forms.Button m_sendButton;
		private System.Windows.Forms.Button m_settingButton;
		private System.Windows.Forms.Label m_alertLabel;
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;

		public MainForm(string host, int port)
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();

			m_sendHost = host;
			m_sendPort = port;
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
			this.m_alertTextBox = new System.Windows.Forms.TextBox();
			this.m_sendButton = new System.Windows.Forms.Button();
			this.m_settingButton = new System.Windows.Forms.Button();
			this.m_alertLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// m_alertTextBox
			// 
			this.m_alertTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.m_alertTextBox.Location = new System.Drawing.Point(16, 32);
			this.m_alertTextBox.Name = "m_alertTextBox";
			this.m_alertTextBox.Size = new System.Drawing.Size(240, 19);
			this.m_alertTextBox.TabIndex = 1;
			this.m_alertTextBox.Text = "";
			// 
			// m_sendButton
			// 
			this.m_sendButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.m_sendButton.Location = new System.Drawing.Point(184, 64);
			this.m_sendButton.Name = "m_sendButton";
			this.m_sendButton.Size = new System.Drawing.Size(72, 32);
			this.m_sendButton.TabIndex = 3;
			this.m_sendButton.Text = "送信(&S)";
			this.m_sendButton.Click += new System.EventHandler(this.SendButton_Click);
			// 
			// m_settingButton
			// 
			this.m_settingButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.m_settingButton.Location = new System.Drawing.Point(104, 64);
			this.m_settingButton.Name = "m_settingButton";
			this.m_settingButton.Size = new System.Drawing.Size(72, 32);
			this.m_settingButton.TabIndex = 2;
			this.m_settingButton.Text = "設定...";
			this.m_settingButton.Click += new System.EventHandler(this.SettingButton_Click);
			// 
			// m_alertLabel
			// 
			this.m_alertLabel.AutoSize = true;
			this.m_alertLabel.Location = new System.Drawing.Point(16, 16);
			this.m_alertLabel.Name = "m_alertLabel";
			this.m_alertLabel.Size = new System.Drawing.Size(75, 15);
			this.m_alertLabel.TabIndex = 0;
			this.m_alertLabel.Text = "送信メッセージ";
			// 
			// MainForm
			// 
			this.AcceptButton = this.m_sendButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(274, 111);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.m_alertLabel,
				this.m_settingButton,
				this.m_sendButton,
				this.m_alertTextBox});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "MainForm";
			this.Text = "Alert Sender";
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// アプリケーションのメイン エントリ ポイントです。
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			//
			// 環境設定ファイルから、設定を取得する
			//
			string host;
			int port;
			try
			{
				host = ConfigurationSettings.AppSettings["host"];
				// Trim throws if the host key is missing, and the catch turns that into the
				// initialization error; a missing or non-numeric port fails the same way in
				// int.Parse.
				host = host.Trim();
				port = int.Parse(ConfigurationSettings.AppSettings["port"]);
			}
			catch( Exception ex )
			{
				throw new ApplicationException("通信の初期化に失敗しました: "+ex.Message, ex);
			}

			//
			// 起動引数に、送信メッセージがあった場合は
			// コンソール・メッセージを送信したあと終了する
			//
			try
			{
				// Exactly one argument is sent without showing a window; zero or several arguments
				// open the form and the arguments are ignored.
				if( args.Length==1 )
				{
					AlertSend(host, port, args[0]);
				}
				else
				{
					Application.Run(new MainForm(host, port));
				}
			}
			catch( Exception ex )
			{
				throw new ApplicationException("送信に失敗しました: "+ex.Message, ex);
			}
		}

		private void MainForm_Load(object sender, System.EventArgs e)
		{
			try
			{
				throw new SystemException();
			}
			catch( Exception )
			{
			}
		}

		//== マウス・イベント ==

		private void SettingButton_Click(object sender, System.EventArgs e)
		{
			SettingForm settingForm = new SettingForm();
			settingForm.Host = m_sendHost;
			settingForm.Port = m_sendPort;

			DialogResult result = settingForm.ShowDialog(this);
			if( result!=DialogResult.OK )
			{
				return;
			}

			m_sendHost = settingForm.Host;
			m_sendPort = settingForm.Port;

			// Runs after the fields are updated so the file gets the new values; a cancelled
			// dialog leaves fields and file untouched.
			SaveConfig();
		}

		private void SendButton_Click(object sender, System.EventArgs e)
		{
			// The send runs on the UI thread, so the button stays disabled only while the datagram
			// is being sent. A failed send shows its error and keeps the message in the box.
			m_sendButton.Enabled = false;
			try
			{
				AlertSend(m_sendHost, m_sendPort, m_alertTextBox.Text.Trim());
			}
			catch( Exception ex )
			{
				MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			finally
			{
				m_sendButton.Enabled = true;
			}

			// テキストボックスをクリア
			m_alertTextBox.Clear();
			m_alertTextBox.Focus();
		}

		//== メソッド ==
		/// <summary>
		/// ホストにデータ送信
		/// </summary>
		private static void AlertSend(string host, int port, string message)
		{
			// An empty message gives zero bytes and returns without opening a socket, so a blank
			// text box sends nothing but is still cleared by the caller.
			byte[] message_data = Encoding.Default.GetBytes(message);
			if( message_data.Length<=0 )
			{
				return;
			}

			// The constructor connects to host and port, so Send needs no endpoint; Close in
			// finally releases the socket even when Send throws.
			UdpClient udpSender = new UdpClient(host, port);
			try
			{
				udpSender.Send(message_data, message_data.Length);
			}
			finally
			{
				udpSender.Close();
			}
		}

		private void SaveConfig()
		{
			XmlDocument xml = new XmlDocument();
			// The config file is the executable's full path plus ".config", so X.exe gives
			// X.exe.config.
			string configFile = string.Format("{0}.config", Application.ExecutablePath);
			xml.Load(configFile);
			string port_xpath = "/configuration/appSettings/add[@key='port']";
			XmlNode port_node = xml.SelectSingleNode(port_xpath);
			// If either key is missing, the file is not saved and the new values last only until
			// the form closes.
			if( port_node == null )
			{
				return;
			}
			string host_xpath = "/configuration/appSettings/add[@key='host']";
			XmlNode host_node = xml.SelectSingleNode(host_xpath);
			if( host_node == null )
			{
				return;
			}
			// Both values are written only after both nodes are found, so host and port are saved
			// together or not at all.
			port_node.Attributes.GetNamedItem("value").Value = m_sendPort.ToString();
			host_node.Attributes.GetNamedItem("value").Value = m_sendHost;
			xml.Save(configFile);
		}
	}
}

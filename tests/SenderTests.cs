/*
 * Tests the sender two ways: the built exe run in its own process with a temporary config, checked
 * by its exit code, its error output and the datagrams a local listener receives; and the window
 * opened by Main on the shared UI thread and driven by reflection. Only OpenWindow sets main and
 * form, so Dispose closes nothing in command-only tests. The settings dialog and error boxes are
 * modal, so actions that open them are posted with BeginInvoke, and the new window is then found
 * by polling.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using SimpleAlert.AlertSender;
using Xunit;
using static Program;
using Sender = SimpleAlert.AlertSender.MainForm;

// AlertSender as its users start it: the command with one argument, or the window from Main.
public class SenderTests : IDisposable
{
	readonly int port = int.Parse(ConfigurationSettings.AppSettings["port"]);
	Task main;
	Sender form;

	void OpenWindow()
	{
		// An empty argument array makes Main open the window instead of sending.
		main = Start(typeof(Sender), new string[0]);
		form = Find<Sender>(f => f.Visible);
	}

	SettingForm OpenSettings()
	{
		// The snapshot keeps Find from returning a dialog left over from an earlier open in the
		// same test.
		SettingForm[] before = Application.OpenForms.OfType<SettingForm>().ToArray();
		// The button opens a modal dialog, and Invoke would not return until that dialog closed.
		form.BeginInvoke((Action)(() => Get<Button>(form, "m_settingButton").PerformClick()));
		return Find<SettingForm>(f => f.Visible && !before.Contains(f));
	}

	public void Dispose()
	{
		if (main != null && !main.IsCompleted)
		{
			// A dialog left open is closed first: under Mono, closing both at once never ends Main.
			foreach (SettingForm dialog in Application.OpenForms.OfType<SettingForm>().Where(f => f.Modal).ToArray())
			{
				dialog.BeginInvoke((Action)dialog.Close);
				// The dialog's modal loop must have ended before the main form is closed.
				Until(() => !dialog.Modal);
			}
			form.BeginInvoke((Action)form.Close);
			Assert.True(main.Wait(5000));
		}
	}

	[Fact]
	public void CommandSendsItsOneArgumentAndAnEmptyOneSendsNothing()
	{
		using (UdpClient listener = Listen())
		{
			string settings = Add("host", "localhost") + Add("port", Port(listener));
			int exitCode;
			Run("AlertSender.exe", settings, out exitCode, "サーバ停止 server down");
			Assert.Equal(0, exitCode);
			Assert.Equal("サーバ停止 server down", Receive(listener));
			// An empty argument still exits with 0, but no datagram arrives within 500 ms.
			Run("AlertSender.exe", settings, out exitCode, "");
			Assert.Equal(0, exitCode);
			Assert.Null(Receive(listener, 500));
		}
	}

	[Theory]
	[InlineData("<add key=\"port\" value=\"50101\" />")]
	[InlineData("<add key=\"host\" value=\"localhost\" /><add key=\"port\" value=\"x\" />")]
	public void StartWithoutHostOrNumericPortFails(string settings)
	{
		int exitCode;
		string output = Run("AlertSender.exe", settings, out exitCode, "message");
		Assert.NotEqual(0, exitCode);
		Assert.Contains("通信の初期化に失敗しました", output);
	}

	[Fact]
	public void WindowSendsTheTypedMessageOnEnterAndClearsTheBoxButNotABlankOne()
	{
		// Bound to the configured port, which the window sends to as it starts.
		using (UdpClient listener = Listen(port))
		{
			OpenWindow();
			TextBox box = Get<TextBox>(form, "m_alertTextBox");
			// Calling ProcessDialogKey with Enter acts as pressing Enter in the window.
			On(form, () => { box.Text = "typed"; Call(form, "ProcessDialogKey", Keys.Enter); });
			Assert.Equal("typed", Receive(listener));
			Assert.Equal("", box.Text);
			Assert.Same(box, form.ActiveControl);
			// A message of only spaces sends nothing.
			On(form, () => { box.Text = "  "; Get<Button>(form, "m_sendButton").PerformClick(); });
			Assert.Null(Receive(listener, 500));
			// A send that fails shows its error, keeps the message and the button.
			typeof(Sender).GetField("m_sendHost", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, "no.such.host.invalid");
			form.BeginInvoke((Action)(() => { box.Text = "kept"; Call(form, "ProcessDialogKey", Keys.Enter); }));
			Form error = Find<Form>(f => f != form && f.Visible);
			On(error, error.Close);
			Until(() => Get<Button>(form, "m_sendButton").Enabled);
			Assert.Equal("kept", box.Text);
		}
	}

	[Fact]
	public void SettingsOkTakesAndWritesTheValuesAndCancelKeepsThem()
	{
		using (UdpClient listener = Listen())
		{
			OpenWindow();
			SettingForm dialog = OpenSettings();
			TextBox host = Get<TextBox>(dialog, "m_hostTextBox");
			NumericUpDown portBox = Get<NumericUpDown>(dialog, "m_portNumericUpDown");
			On(dialog, () =>
			{
				Assert.Equal(ConfigurationSettings.AppSettings["host"], host.Text);
				Assert.Equal(port, (int)portBox.Value);
				host.Text = " ";
				portBox.Value = Port(listener);
				Get<Button>(dialog, "m_okButton").PerformClick();
			});
			// OK runs inside the dialog's modal loop, so the form's field is polled; the no-op
			// Invoke then waits for the button handler to return.
			Until(() => Get<int>(form, "m_sendPort") == Port(listener));
			On(form, () => { });
			Assert.Equal("127.0.0.1", Get<string>(form, "m_sendHost"));
			string config = File.ReadAllText(Application.ExecutablePath + ".config");
			Assert.Contains(Add("host", "127.0.0.1"), config);
			Assert.Contains(Add("port", Port(listener)), config);

			dialog = OpenSettings();
			// Cancel must leave the host taken by the earlier OK unchanged.
			On(dialog, () => { Get<TextBox>(dialog, "m_hostTextBox").Text = "elsewhere"; Get<Button>(dialog, "m_cancelButton").PerformClick(); });
			Until(() => !dialog.Modal);
			Assert.Equal("127.0.0.1", Get<string>(form, "m_sendHost"));
			// Sending from the window reaches the listener only if the port from OK is in use.
			On(form, () => { Get<TextBox>(form, "m_alertTextBox").Text = "to the new port"; Get<Button>(form, "m_sendButton").PerformClick(); });
			Assert.Equal("to the new port", Receive(listener));
		}
	}

	[Fact]
	public void AboutShowsVersionCopyrightAndOpensTheDistributionSite()
	{
		OpenWindow();
		SettingForm dialog = OpenSettings();
		Assert.Equal("AlertSender Version " + Application.ProductVersion, Get<Label>(dialog, "m_versionLabel").Text);
		Assert.Equal("1.0.0", typeof(Sender).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion);
		Assert.Equal("Copyright (C) The authors", Get<Label>(dialog, "m_authorLabel").Text);
		string address = null;
		On(dialog, () => address = Browse(dialog));
		Assert.Equal("http://dist.example/soft/alertsender.html", address);
	}
}

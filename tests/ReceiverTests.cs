/*
 * Each test runs the receiver's Main on the shared UI thread, waits for its form, and reads the
 * tray icon and port box by reflection. Tests then drive it by sending UDP datagrams to the
 * configured port and by clicking its menu items and buttons through Invoke, and they check
 * private fields, the tray icon, the bound port and the written config. Dispose ends Main through
 * the exit handler. Because the UI thread runs Mains one after another, a Main that never returns
 * holds up every later test. Start-up failures and the sender's command are tested in a separate
 * process through Run.
 */
using System;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;
using static Program;
using Receiver = SimpleAlert.AlertReceiver.MainForm;

// AlertReceiver as Main starts it, on the port of the test .config.
public class ReceiverTests : IDisposable
{
	/// <summary>
	/// Read from this test assembly's own config; if the key is missing or not numeric, int.Parse
	/// throws and every test fails in the constructor.
	/// </summary>
	readonly int port = int.Parse(ConfigurationSettings.AppSettings["port"]);
	readonly Task main;
	readonly Receiver form;
	readonly NotifyIcon icon;
	readonly NumericUpDown portBox;

	public ReceiverTests()
	{
		// Failure is static and shared by all tests, so it is cleared here so that Until's message
		// and Assert.Null(Failure) reflect only this test's Main.
		Failure = null;
		main = Start(typeof(Receiver));
		// Skips a form from an earlier test that is already disposed; Find polls up to 100 times
		// at 50 ms intervals.
		form = Find<Receiver>(f => !f.IsDisposed);
		On(form, () => { }); // after Load, once the message loop runs
		icon = Get<NotifyIcon>(form, "m_notifyIcon");
		portBox = Get<NumericUpDown>(form, "m_portNumericUpDown");
	}

	public void Dispose()
	{
		// The exit test has already ended Main, so it is not exited a second time.
		if (!main.IsCompleted)
		{
			On(form, () => Call(form, "ExitMenuItem_Click", null, EventArgs.Empty));
			// If Main does not return, the UI thread stays inside it, and later Starts queue
			// behind it.
			Assert.True(main.Wait(5000));
		}
	}

	T Field<T>(string name)
	{
		return Get<T>(form, name);
	}

	void Click(string button)
	{
		// Invoke returns only after the click handler has run, so the assertions that follow see
		// its effects.
		On(form, () => Field<Button>(button).PerformClick());
	}

	void OpenSettings()
	{
		On(form, () => Field<MenuItem>("m_configMenuItem").PerformClick());
	}

	[Fact]
	public void StartListensInWaitModeWithOnlyTheTrayIcon()
	{
		Assert.False(Shown(form));
		Assert.Same(Field<Icon>("m_waitModeIcon"), icon.Icon);
		Assert.Equal("", icon.Text);
		Assert.True(Field<Thread>("m_alertReceiveThread").IsAlive);
		// While the receiver holds the port, an exclusive bind to the same port throws.
		Assert.Throws<SocketException>(() => Listen(port));
	}

	[Theory]
	[InlineData("")]
	[InlineData("<add key=\"port\" value=\"abc\" />")]
	[InlineData("<add key=\"port\" value=\"{0}\" />")]
	public void StartWithoutAPortItCanBindFails(string settings)
	{
		// Port 0 lets the OS pick a free port, which stays bound here; string.Format puts it only
		// into the third case, and the first two have no port or a non-numeric one.
		using (UdpClient busy = Listen())
		{
			int exitCode;
			string output = Run("AlertReceiver.exe", string.Format(settings, Port(busy)), out exitCode);
			Assert.NotEqual(0, exitCode);
			Assert.Contains("通信の初期化に失敗しました", output);
		}
	}

	[Fact]
	public void AlertFlashesWithTheMessageCutTo63AndANewerOneReplacesIt()
	{
		// Ten pieces of 9 characters ("message0." …) make 90, so the tooltip must stop after the
		// first seven pieces, at 63.
		string message = string.Concat(Enumerable.Range(0, 10).Select(i => "message" + i + "."));
		Send(port, message);
		Until(() => icon.Text == message.Substring(0, 63));
		// Twelve samples 100 ms apart must show exactly the two alert icons alternating, with no
		// wait icon.
		Icon[] seen = Enumerable.Range(0, 12).Select(i => { Thread.Sleep(100); return icon.Icon; }).Distinct().ToArray();
		Assert.Equal(2, seen.Length);
		Assert.Contains(Field<Icon>("m_alertMode0Icon"), seen);
		Assert.Contains(Field<Icon>("m_alertMode1Icon"), seen);
		Send(port, "newer");
		Until(() => icon.Text == "newer");
	}

	[Fact]
	public void ClickReturnsToWaitMode()
	{
		Send(port, "disk full");
		Until(() => icon.Text == "disk full");
		On(form, () => Call(form, "NotifyIcon_Click", icon, EventArgs.Empty));
		Assert.False(Field<System.Windows.Forms.Timer>("m_alertAnimeTimer").Enabled);
		Assert.Same(Field<Icon>("m_waitModeIcon"), icon.Icon);
		Assert.Equal("", icon.Text);
	}

	[Fact]
	public void SettingsOkWithANewPortMovesTheSocketAndWritesTheConfig()
	{
		OpenSettings();
		Assert.True(Shown(form));
		Assert.Same(Field<TabPage>("m_netConfigTabPage"), Field<TabControl>("m_tabControl").SelectedTab);
		Assert.Equal(port, (int)portBox.Value);
		Assert.False(Field<MenuItem>("m_configMenuItem").Enabled || Field<MenuItem>("m_exitMenuItem").Enabled);
		Thread oldThread = Field<Thread>("m_alertReceiveThread");
		int newPort;
		// The free port is released before the receiver is moved onto it.
		using (UdpClient free = Listen())
		{
			newPort = Port(free);
		}
		On(form, () => portBox.Value = newPort);
		Click("m_okButton");
		Assert.False(Shown(form));
		Assert.True(Field<MenuItem>("m_configMenuItem").Enabled && Field<MenuItem>("m_exitMenuItem").Enabled);
		Assert.False(oldThread.IsAlive);
		// This bind succeeds only if the receiver let go of the old port.
		Listen(port).Close();
		Assert.Contains(Add("port", newPort), File.ReadAllText(Application.ExecutablePath + ".config"));
		Send(newPort, "moved");
		Until(() => icon.Text == "moved");
		Assert.Null(Failure);
	}

	[Fact]
	public void SettingsOkWithABusyPortShowsTheErrorAndKeepsTheOldPort()
	{
		OpenSettings();
		using (UdpClient busy = Listen())
		{
			On(form, () => portBox.Value = Port(busy));
			// The busy port makes OK show a modal box; Invoke would block until it closed, so the
			// click is posted and the box is closed on its own.
			form.BeginInvoke((Action)(() => Field<Button>("m_okButton").PerformClick()));
			Form box = Find<Form>(f => f != form && f.Visible);
			On(box, box.Close);
		}
		// Waits until the OK handler has returned after the box closed.
		On(form, () => { });
		Assert.True(Shown(form));
		Assert.Equal(port, Field<int>("m_port"));
		Send(port, "still here");
		Until(() => icon.Text == "still here");
	}

	[Fact]
	public void SettingsCancelDropsTheEditAndOkWithTheSamePortOnlyHides()
	{
		Thread thread = Field<Thread>("m_alertReceiveThread");
		OpenSettings();
		On(form, () => portBox.Value = port + 1);
		Click("m_cancelButton");
		Assert.False(Shown(form));
		Assert.Equal(port, Field<int>("m_port"));
		OpenSettings();
		Assert.Equal(port, (int)portBox.Value);
		Click("m_okButton");
		Assert.False(Shown(form));
		// The same thread object shows that OK with an unchanged port did not restart receiving.
		Assert.Same(thread, Field<Thread>("m_alertReceiveThread"));
		Assert.True(thread.IsAlive);
	}

	[Fact]
	public void AboutShowsVersionCopyrightAndOpensTheDistributionSite()
	{
		Assert.Equal("AlertReceiver Version " + Application.ProductVersion, Field<Label>("m_versionLabel").Text);
		Assert.Equal("1.0.0", typeof(Receiver).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion);
		Assert.Equal("Copyright (C) The authors", Field<Label>("m_authorLabel").Text);
		string address = null;
		// Browse calls the link handler, so it runs on the UI thread.
		On(form, () => address = Browse(form));
		Assert.Equal("http://dist.example/soft/alertreceiver.html", address);
	}

	[Fact]
	public void ExitClosesTheSocketAndEndsTheProgram()
	{
		Thread thread = Field<Thread>("m_alertReceiveThread");
		On(form, () => Field<MenuItem>("m_exitMenuItem").PerformClick());
		Assert.True(main.Wait(5000));
		Assert.False(thread.IsAlive);
		Listen(port).Close();
		Assert.Null(Failure);
		// A receive thread that was between two Receives when the socket closed ends quietly.
		Call(form, "AlertReceiveThread");
	}

	[Fact]
	public void AnAlertFromAlertSenderShowsOnTheTrayIcon()
	{
		int exitCode;
		// The argument is the message; the temporary config points the separate sender process at
		// this receiver's port.
		Run("AlertSender.exe", Add("host", "localhost") + Add("port", port), out exitCode, "サーバ停止");
		Assert.Equal(0, exitCode);
		Until(() => icon.Text == "サーバ停止");
	}
}

using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

// Starts the programs as their users do: Main on a UI thread of its own, or the built .exe in a
// folder of its own beside a test .config; and reaches into their forms by reflection.
static class Program
{
	const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

	/// <summary>What a Main threw.</summary>
	public static Exception Failure;

	/// <summary>The one UI thread: Mono's Application.Exit ends only the first thread's loop.</summary>
	static readonly BlockingCollection<Action> mains = new BlockingCollection<Action>();

	static Program()
	{
		Thread ui = new Thread(() =>
		{
			foreach (Action main in mains.GetConsumingEnumerable())
			{
				main();
			}
		});
		ui.IsBackground = true;
		ui.SetApartmentState(ApartmentState.STA);
		ui.Start();
	}

	/// <summary>Runs the program's Main on the UI thread; the task ends when Main returns.</summary>
	public static Task Start(Type form, params string[] args)
	{
		MethodInfo main = form.GetMethod("Main", Any);
		TaskCompletionSource<bool> ended = new TaskCompletionSource<bool>();
		mains.Add(() =>
		{
			try
			{
				main.Invoke(null, main.GetParameters().Length == 0 ? null : new object[] { args });
			}
			catch (Exception ex)
			{
				Failure = ex;
			}
			ended.SetResult(true);
		});
		return ended.Task;
	}

	public static T Find<T>(Func<T, bool> which) where T : Form
	{
		T found = null;
		Until(() => (found = Application.OpenForms.OfType<T>().FirstOrDefault(which)) != null);
		return found;
	}

	public static void Until(Func<bool> condition)
	{
		for (int i = 0; i < 100 && !condition(); i++)
		{
			Thread.Sleep(50);
		}
		Assert.True(condition(), Failure == null ? null : "Main threw " + Failure);
	}

	public static T Get<T>(object target, string field)
	{
		return (T)target.GetType().GetField(field, Any).GetValue(target);
	}

	public static object Call(object target, string method, params object[] args)
	{
		return target.GetType().GetMethod(method, Any).Invoke(target, args);
	}

	public static void On(Control control, Action action)
	{
		control.Invoke(action);
	}

	/// <summary>Whether the form's window is on the screen: under Mono, Visible can say otherwise.</summary>
	public static bool Shown(Form form)
	{
		MethodInfo isVisible = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUI").GetMethod("IsVisible", Any);
		bool shown = false;
		On(form, () => shown = (bool)isVisible.Invoke(null, new object[] { form.Handle }));
		return shown;
	}

	public static string Add(string key, object value)
	{
		return string.Format("<add key=\"{0}\" value=\"{1}\" />", key, value);
	}

	/// <summary>A socket of its own on the port: Mono's UdpClient would share it.</summary>
	public static UdpClient Listen(int port = 0)
	{
		UdpClient client = new UdpClient();
		client.ExclusiveAddressUse = true;
		client.Client.Bind(new IPEndPoint(IPAddress.Loopback, port));
		return client;
	}

	public static int Port(UdpClient client)
	{
		return ((IPEndPoint)client.Client.LocalEndPoint).Port;
	}

	public static void Send(int port, string message)
	{
		using (UdpClient client = new UdpClient())
		{
			byte[] data = Encoding.Default.GetBytes(message);
			client.Send(data, data.Length, "localhost", port);
		}
	}

	/// <summary>The next datagram, or null when none comes in time.</summary>
	public static string Receive(UdpClient client, int timeout = 5000)
	{
		client.Client.ReceiveTimeout = timeout;
		IPEndPoint from = null;
		try
		{
			return Encoding.Default.GetString(client.Receive(ref from));
		}
		catch (SocketException)
		{
			return null;
		}
	}

	/// <summary>Runs a copy of the built program with these appSettings; returns what it printed.</summary>
	public static string Run(string exe, string settings, out int exitCode, params string[] args)
	{
		string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		string path = Path.Combine(dir, exe);
		Directory.CreateDirectory(dir);
		File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe), path);
		File.WriteAllText(path + ".config", "<configuration><appSettings>" + settings + "</appSettings></configuration>");
		ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + path + "\"" + string.Concat(args.Select(a => " \"" + a + "\"")));
		info.UseShellExecute = false;
		info.RedirectStandardError = true;
		info.StandardErrorEncoding = Encoding.UTF8;
		using (Process process = Process.Start(info))
		{
			if (!process.WaitForExit(20000))
			{
				process.Kill();
				Assert.Fail(exe + " did not end");
			}
			exitCode = process.ExitCode;
			string output = process.StandardError.ReadToEnd();
			Directory.Delete(dir, true);
			return output;
		}
	}

	/// <summary>Clicks the form's distribution link with a browser that notes the address.</summary>
	public static string Browse(Form form)
	{
		string noted = Path.GetTempFileName() + ".url";
		File.WriteAllText(noted + ".sh", "echo \"$1\" > " + noted + "\n");
		Environment.SetEnvironmentVariable("BROWSER", "sh " + noted + ".sh");
		LinkLabel link = Get<LinkLabel>(form, "m_distLinkLabel");
		Call(form, "DistLinkLabel_LinkClicked", link, new LinkLabelLinkClickedEventArgs(link.Links[0]));
		Until(() => File.Exists(noted) && File.ReadAllText(noted).Length > 0);
		return File.ReadAllText(noted).Trim();
	}
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using NetMatchingClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The matching server stand-in on a free local port, reached through http_proxy, started with the
/// public half of a key pair of the tests' own. Its log has a line for each request it answers.
/// </summary>
static class StandIn
{
	public static readonly RSACryptoServiceProvider Key = new RSACryptoServiceProvider(2048);
	static Process process;
	static List<string> log = new List<string>();

	static StandIn()
	{
		var key = Key.ExportParameters(false);
		var script = Path.Combine(Path.GetDirectoryName(typeof(StandIn).Assembly.Location), "matching_server.py");
		var info = new ProcessStartInfo("python3", string.Format("\"{0}\" --port 0 --modulus {1} --exponent {2}",
			script, Convert.ToBase64String(key.Modulus), Convert.ToBase64String(key.Exponent)))
		{
			UseShellExecute = false,
			RedirectStandardOutput = true,
		};
		process = Process.Start(info);
		string port = process.StandardOutput.ReadLine().Split(' ').Last();
		Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port);
		new Thread(() =>
		{
			string line;
			while ((line = process.StandardOutput.ReadLine()) != null) lock (log) log.Add(line);
		}) { IsBackground = true }.Start();
		AppDomain.CurrentDomain.ProcessExit += (sender, e) => process.Kill();
	}

	/// <summary>
	/// Starts the stand-in, if it is not running, before the first request sets up the proxy.
	/// </summary>
	public static void Start() { }

	/// <summary>
	/// The names of the requests the stand-in answered while the action ran. A request it answers
	/// 404 to follows the action, so its line marks the end.
	/// </summary>
	public static string[] RequestsDuring(Action action)
	{
		int start;
		lock (log) start = log.Count;
		action();
		try { new WebClient().UploadString("http://matching.example/end_of_action", ""); }
		catch (WebException) { }
		var watch = Stopwatch.StartNew();
		while (true)
		{
			lock (log)
			{
				var lines = log.Skip(start).Select(l => l.Split(' ')[0]).ToList();
				if (lines.Contains("end_of_action")) return lines.TakeWhile(l => l != "end_of_action").ToArray();
			}
			Assert.True(watch.ElapsedMilliseconds < 10000, "the stand-in did not answer");
			Thread.Sleep(1);
		}
	}

	static void SetCoreField(string name, string value)
	{
		typeof(Core).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Core.Instance, value);
	}

	/// <summary>
	/// Core has no way to drop its serial: a test that needs none clears the field.
	/// </summary>
	public static void ClearSerial()
	{
		SetCoreField("serial", "");
	}

	/// <summary>
	/// Puts the tests' own private key where the deployer's key belongs.
	/// </summary>
	public static void UseTestPrivateKey()
	{
		SetCoreField("keyStr_priv_xml", Key.ToXmlString(true));
	}
}

/// <summary>
/// Every test class starts from here, so the stand-in runs before any request is made.
/// </summary>
public abstract class MatchingTest
{
	protected MatchingTest()
	{
		StandIn.Start();
	}
}

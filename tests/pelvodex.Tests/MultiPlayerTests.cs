/*
 * Tests of the multiplayer Server and Client over loopback TCP. Session picks a free port and
 * starts a server with password pw, version 5 and a 2000 ms client timeout. It keeps every client
 * it connects so Dispose can stop them before the server, and after Run it updates the server on
 * its own thread while the test drives the clients. Until polls a condition with a 10 second
 * limit, and Input decodes a client's received input for one id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using pelvodex.Network.MultiPlayer;
using Xunit;

public class MultiPlayerTests
{
	/// <summary>
	/// A server on a free loopback port, updated by a thread of its own once Run is called.
	/// </summary>
	class Session : IDisposable
	{
		public Server Server;
		public int Port;
		List<Client> clients = new List<Client>();
		Thread thread = null;
		volatile bool running = false;

		public Session(int maxConnect = 4, int delay = 1)
		{
			// Binding port 0 lets the system choose a free port, which is read and then released
			// for the server to use.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			Server = new Server(Port, maxConnect, delay) { Password = "pw", VersionID = 5, ClientTimeout = 2000 };
			Assert.True(Server.Start());
		}

		public Client Connect(string password = "pw", int version = 5)
		{
			var client = new Client("127.0.0.1", Port) { Password = password, VersionID = version };
			clients.Add(client);
			Assert.True(client.Start());
			// Waits until the handshake has ended either way, so callers can check for Connected
			// or Disconnect.
			Until(() => client.State != ClientState.Connecting);
			return client;
		}

		public void Run()
		{
			running = true;
			// Server.Update runs on this thread until Dispose clears running, which is volatile so
			// the loop sees the change.
			thread = new Thread(() => { while (running) { Server.Update(); Thread.Sleep(1); } });
			thread.Start();
		}

		public void Dispose()
		{
			// Clients stop first and the update thread is joined before Server.Stop, so Update
			// never runs while the server stops.
			foreach (var client in clients) client.Stop();
			running = false;
			if (thread != null) thread.Join();
			Server.Stop();
		}
	}

	static void Until(Func<bool> condition)
	{
		var watch = Stopwatch.StartNew();
		while (!condition())
		{
			Assert.True(watch.ElapsedMilliseconds < 10000, "timed out");
			Thread.Sleep(1);
		}
	}

	static string Input(Client client, int id)
	{
		byte[] input;
		// Returns null when no input arrived for that id.
		return client.GetReceivedBuffer().TryGetValue(id, out input) ? Encoding.UTF8.GetString(input) : null;
	}

	[Fact]
	public void AnAdmittedClientGetsItsIdAndEveryInputAfterTheDelay()
	{
		using (var session = new Session(delay: 1))
		{
			// Each new client gets a buffer built from its id, and each server frame buffer holds
			// a counter starting at 100.
			session.Server.GetInitializeBuffer = id => Encoding.UTF8.GetBytes("welcome " + id);
			int frame = 100;
			session.Server.GetServerFrameBuffer = () => BitConverter.GetBytes(frame++);
			var client = session.Connect();
			string welcome = null;
			var events = new List<string>();
			// These handlers are set after Connect has returned, yet the test expects the welcome
			// and both events, so they must be raised during the later Update calls.
			client.SetInitializeBuffer = (buffer, c) => welcome = Encoding.UTF8.GetString(buffer);
			client.OnConnect = c => events.Add("connect " + c.ID);
			client.OnAddClient = id => events.Add("add " + id);
			Assert.Equal(ClientState.Connected, client.State);
			session.Run();

			var received = new List<string>();
			var serverFrames = new List<int>();
			for (int i = 0; i < 5; i++)
			{
				client.SetSentBuffer(Encoding.UTF8.GetBytes("input " + i));
				Assert.True(client.Update());
				received.Add(Input(client, client.ID));
				serverFrames.Add(BitConverter.ToInt32(client.GetReceivedServerBuffer(), 0));
			}

			Assert.Equal(0, client.ID);
			Assert.Equal("welcome 0", welcome);
			Assert.Equal(new[] { "connect 0", "add 0" }, events);
			// With delay 1, the first two updates return an empty input for the client's own id
			// and the third returns input 0, so each input comes back two updates after it was
			// sent.
			Assert.Equal(new[] { "", "", "input 0", "input 1", "input 2" }, received);
			// The client receives one server frame buffer per update, with consecutive values.
			Assert.Equal(Enumerable.Range(serverFrames[0], 5), serverFrames);
		}
	}

	[Fact]
	public void AWrongPasswordOrVersionOrAFullServerIsRefused()
	{
		using (var session = new Session(maxConnect: 1))
		{
			// A wrong password and an old version are refused; the third attempt takes the only
			// slot, and the fourth finds the server full.
			Assert.Equal(ClientState.Disconnect, session.Connect(password: "nope").State);
			Assert.Equal(ClientState.Disconnect, session.Connect(version: 4).State);
			Assert.Equal(ClientState.Connected, session.Connect().State);
			Assert.Equal(ClientState.Disconnect, session.Connect().State);
			Assert.Equal(1, session.Server.ClientCount);
			Assert.True(session.Server.IsMaxClient);

			// An address the IPv4 socket can't reach is refused at Start.
			var v6 = new Client("::1", session.Port);
			Assert.False(v6.Start());
			Assert.Equal(ClientState.Disconnect, v6.State);
		}
		using (var session = new Session())
		{
			session.Connect(version: 4);
			Assert.Equal(ClientState.Connected, session.Connect().State);
			session.Connect(version: 4);
			Assert.Equal(ClientState.Disconnect, session.Connect().State);
		}
	}

	[Fact]
	public void AStoppedClientIsReportedAsRemovedAndRemoveClientBlocksAtOnce()
	{
		using (var session = new Session())
		{
			var leaving = session.Connect();
			var staying = session.Connect();
			var removed = new List<int>();
			bool disconnected = false;
			staying.OnRemoveClient = id => { lock (removed) removed.Add(id); };
			staying.OnDisconnect = c => disconnected = true;
			session.Run();

			// Each client updates on its own thread until it is no longer Connected, so the
			// threads end once their clients are stopped or removed.
			var threads = new[] { leaving, staying }.Select(c => new Thread(() => { while (c.State == ClientState.Connected) c.Update(); })).ToArray();
			foreach (var thread in threads) thread.Start();
			// Waits until both clients have ids and staying has received input for both of them.
			Until(() => leaving.ID >= 0 && staying.ID >= 0 && staying.GetReceivedBuffer().Count == 2);
			leaving.Stop();
			Until(() => { lock (removed) return removed.Count == 1; });
			Assert.Equal(leaving.ID, removed[0]);

			// A connect made right after RemoveClient is refused, and staying later gets
			// OnDisconnect, which ends its update thread before the Join.
			session.Server.RemoveClient(staying.ID);
			Assert.Equal(ClientState.Disconnect, session.Connect().State);
			Until(() => disconnected);
			foreach (var thread in threads) thread.Join();
		}
	}

	[Fact]
	public void EditFrameBufferChangesWhatClientsReceiveAndRoundTripsAreMeasured()
	{
		using (var session = new Session())
		{
			session.Server.DoesCheckRTT = true;
			// The hook drops client 0's input and adds an entry under id 9, so the client receives
			// only key 9 and the byte 42.
			session.Server.EditFrameBuffer = inputs => { inputs.Remove(0); inputs[9] = new byte[] { 42 }; };
			var client = session.Connect();
			session.Run();

			// Updates the client until the server's single RTT entry is no longer int.MaxValue.
			Until(() =>
			{
				Assert.True(client.Update());
				return session.Server.GetRTTTimes().Single().Item2 != int.MaxValue;
			});
			Assert.Equal(client.ID, session.Server.GetRTTTimes()[0].Item1);
			Assert.Equal(new[] { 9 }, client.GetReceivedBuffer().Keys);
			Assert.Equal(new byte[] { 42 }, client.GetReceivedBuffer()[9]);
		}
	}
}

/*
 * Lock-step multiplayer over loopback: a Server with a password and version, two Clients that
 * send their frame number each frame, and a server payload of its own in every frame.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using pelvodex.Network.MultiPlayer;

namespace MultiPlayerExample
{
	class Program
	{
		const int Frames = 6;

		static void Main()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();

			var server = new Server(port, 4, 1) { Password = "secret", VersionID = 7 };
			int serverFrame = 0;
			server.GetServerFrameBuffer = () => Encoding.UTF8.GetBytes("server frame " + serverFrame++);
			server.Start();
			bool running = true;
			var serverThread = new Thread(() => { while (running) { server.Update(); Thread.Sleep(1); } });
			serverThread.Start();

			var players = new[] { "A", "B" }.Select(name => Play(name, port)).ToArray();
			while (players.Any(p => p.Item2[0] < Frames)) Thread.Sleep(10);

			running = false;
			serverThread.Join();
			server.Stop();
			foreach (var player in players) player.Item1.Join();
			Console.WriteLine("stopped");
		}

		/// <summary>
		/// Connects a client and runs its frames on a thread of its own until the server stops.
		/// </summary>
		static Tuple<Thread, int[]> Play(string name, int port)
		{
			var client = new Client("127.0.0.1", port) { Password = "secret", VersionID = 7 };
			client.OnConnect = c => Console.WriteLine("{0}: connected as {1}", name, c.ID);
			client.OnAddClient = id => Console.WriteLine("{0}: client {1} joined", name, id);
			client.OnRemoveClient = id => Console.WriteLine("{0}: client {1} left", name, id);
			client.Start();
			while (client.State == ClientState.Connecting) Thread.Sleep(1);

			var count = new int[1];
			var thread = new Thread(() =>
			{
				client.SetSentBuffer(Encoding.UTF8.GetBytes(name + "0"));
				while (client.Update())
				{
					string inputs = string.Join(", ", client.GetReceivedBuffer().Select(p => p.Key + "=" + Encoding.UTF8.GetString(p.Value)));
					Console.WriteLine("{0}: inputs [{1}] server \"{2}\"", name, inputs, Encoding.UTF8.GetString(client.GetReceivedServerBuffer()));
					client.SetSentBuffer(Encoding.UTF8.GetBytes(name + ++count[0]));
				}
				client.Stop();
			});
			thread.Start();
			return Tuple.Create(thread, count);
		}
	}
}

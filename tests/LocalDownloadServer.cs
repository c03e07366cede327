// A plain static file server on the loopback address for the game's data download: it serves the
// project's download/ folder, and the WWW_HOST_MAP setting points the code's download host at it.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

sealed class LocalDownloadServer : IDisposable
{
	readonly HttpListener listener = new HttpListener();
	readonly string root;
	public readonly int Port;

	public LocalDownloadServer(string root)
	{
		this.root = root;
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		Port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
		listener.Start();
		Task.Run(Serve);
	}

	async Task Serve()
	{
		while (listener.IsListening) {
			HttpListenerContext ctx;
			try { ctx = await listener.GetContextAsync(); } catch (Exception) { return; }
			string file = Path.GetFullPath(Path.Combine(root, ctx.Request.Url.AbsolutePath.TrimStart('/')));
			if (file.StartsWith(Path.GetFullPath(root)) && File.Exists(file)) {
				byte[] data = File.ReadAllBytes(file);
				ctx.Response.ContentLength64 = data.Length;
				await ctx.Response.OutputStream.WriteAsync(data, 0, data.Length);
			} else {
				ctx.Response.StatusCode = 404;
			}
			ctx.Response.Close();
		}
	}

	public void Dispose() { listener.Stop(); listener.Close(); }
}

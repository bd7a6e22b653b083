// Stand-in for the web sites that the agent browses: it serves the files under www/ and echoes
// every other request back, so that the agent's jobs can run on this machine.
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace WebSite
{
	public static class Program
	{
		static readonly string Root = Path.Combine(AppContext.BaseDirectory, "www");

		/// <summary>
		/// Serves until stopped, on the listener prefix given as the one argument.
		/// </summary>
		public static void Main(string[] args)
		{
			Start(args[0]);
			Console.WriteLine("Serving " + args[0]);
			Thread.Sleep(Timeout.Infinite);
		}

		/// <summary>
		/// Starts listening on the prefix and answers requests in the background until the
		/// returned listener is stopped.
		/// </summary>
		public static HttpListener Start(string prefix)
		{
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(prefix);
			listener.Start();

			Thread loop = new Thread(() =>
			{
				while (listener.IsListening)
				{
					HttpListenerContext ctx;
					try { ctx = listener.GetContext(); }
					catch (Exception) { break; }
					Task.Run(() => Answer(ctx));
				}
			});
			loop.IsBackground = true;
			loop.Start();
			return listener;
		}

		static void Answer(HttpListenerContext ctx)
		{
			HttpListenerRequest req = ctx.Request;
			HttpListenerResponse res = ctx.Response;
			string name = Uri.UnescapeDataString(req.Url.AbsolutePath).TrimStart('/');
			string path = Path.Combine(Root, name);

			if (req.HttpMethod == "GET" && name.Length > 0 && File.Exists(path))
			{
				byte[] file = File.ReadAllBytes(path);
				string fileName = Path.GetFileName(path);
				Stream output = res.OutputStream;

				if (fileName.EndsWith(".html"))
				{
					res.ContentType = "text/html";
					res.AddHeader("Set-Cookie", "page=" + fileName + "; Path=/");

					string accept = req.Headers["Accept-Encoding"] ?? "";
					if (accept.Contains("gzip"))
					{
						res.AddHeader("Content-Encoding", "gzip");
						output = new GZipStream(output, CompressionMode.Compress);
					}
					else if (accept.Contains("deflate"))
					{
						res.AddHeader("Content-Encoding", "deflate");
						output = new DeflateStream(output, CompressionMode.Compress);
					}
				}
				else
				{
					res.ContentType = "application/octet-stream";
					res.AddHeader("Content-Disposition", "attachment; filename=\"" + fileName + "\"; filename*=UTF-8''" + fileName);
					res.ContentLength64 = file.Length;
				}

				output.Write(file, 0, file.Length);
				output.Close();
			}
			else
			{
				// The echo: the request line's method and target, the headers, a blank line and
				// the body's bytes.
				MemoryStream echo = new MemoryStream();
				StringBuilder head = new StringBuilder();
				head.Append(req.HttpMethod).Append(' ').Append(req.RawUrl).Append("\r\n");
				foreach (string header in req.Headers.AllKeys)
					head.Append(header).Append(": ").Append(req.Headers[header]).Append("\r\n");
				head.Append("\r\n");

				byte[] headBytes = Encoding.UTF8.GetBytes(head.ToString());
				echo.Write(headBytes, 0, headBytes.Length);
				req.InputStream.CopyTo(echo);

				res.ContentType = "text/plain";
				res.ContentLength64 = echo.Length;
				echo.WriteTo(res.OutputStream);
				res.OutputStream.Close();
			}
		}
	}
}

using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SolvaVo.Library.Web.Tests
{
	/// <summary>
	/// Starts the stand-in web site in this process on a free loopback port.
	/// </summary>
	public class SiteFixture : IDisposable
	{
		public readonly string Url;
		readonly HttpListener Listener;

		public SiteFixture()
		{
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();

			Url = "http://127.0.0.1:" + port + "/";
			Listener = WebSite.Program.Start(Url);
		}

		public void Dispose()
		{
			Listener.Stop();
		}
	}
}

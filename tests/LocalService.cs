using System;
using System.Net;
using System.Net.Sockets;
using Microsoft.Extensions.Logging;

/// <summary>Starts the service replacement once, on a free local port, and points PIVOTAL_SERVICE_URL at it
/// before ServiceHandler.Instance is first made.</summary>
public static class LocalService
{
	static LocalService()
	{
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		var server = PivotalService.Server.Build(new[] { "--port", port.ToString() });
		((ILoggerFactory)server.Services.GetService(typeof(ILoggerFactory))).AddProvider(ServerLog.Provider);
		server.StartAsync().Wait();
		Environment.SetEnvironmentVariable("PIVOTAL_SERVICE_URL", "http://127.0.0.1:" + port + PivotalService.Server.Root + "/");
		Environment.SetEnvironmentVariable("PROFILE_PICTURE_URL", "http://127.0.0.1:" + port + "/PivotalService/pictures/");
	}

	public static void Start() { }
}

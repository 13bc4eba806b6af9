// Starts the licence-server stand-in (RefusingLicenseServer.cs). Port: first argument, else
// LORMETRA_LICENSE_SERVER_PORT, else 5180. Runs until Ctrl+C or SIGTERM.
using Lormetra.Stubs.LicenseServer;

var portText = args.FirstOrDefault() ?? Environment.GetEnvironmentVariable("LORMETRA_LICENSE_SERVER_PORT");
var port = int.TryParse(portText, out var parsed) ? parsed : RefusingLicenseServer.DefaultPort;

using var server = new RefusingLicenseServer(port);
server.Start();
Console.WriteLine($"Licence server stand-in on {server.BaseUrl} (refuses every call). Ctrl+C stops it.");
await Task.Delay(Timeout.Infinite);

// Starts the app on the phone stand-in against a local music server and drives it with commands read from stdin.
using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PhoneStandIn;
using QuanoRia;

if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("QUANORIA_BASE_URL")))
{
    var listener = new TcpListener(IPAddress.Loopback, 0);
    listener.Start();
    var port = ((IPEndPoint)listener.LocalEndpoint).Port;
    listener.Stop();
    MusicServer.Server.Start($"http://127.0.0.1:{port}");
    Environment.SetEnvironmentVariable("QUANORIA_BASE_URL", $"http://127.0.0.1:{port}/");
}

var phone = Phone.Start(() => new App(), typeof(QuanoRia.Droid.DeviceTools).Assembly);
string line;
while (!phone.HasQuit && (line = Console.ReadLine()) != null)
{
    var parts = line.Trim().Split(' ', 2);
    var arg = parts.Length > 1 ? parts[1] : "";
    try
    {
        switch (parts[0])
        {
            case "show": Console.Write(phone.Screen()); break;
            // tap TEXT, or tap TEXT @ ROW for a button in a list row
            case "tap": var at = arg.Split(" @ ", 2); phone.Tap(at[0], at.Length > 1 ? at[1] : null); break;
            // type NAME TEXT, or type "NAME WITH SPACES" TEXT
            case "type": var t = arg.StartsWith('"') ? arg.Substring(1).Split("\" ", 2) : arg.Split(' ', 2); phone.Type(t[0], t.Length > 1 ? t[1] : ""); break;
            case "answer": phone.Answer(arg); break;
            case "back": phone.Back(); break;
            case "refresh": phone.Refresh(); break;
            case "wait": Thread.Sleep(TimeSpan.FromSeconds(double.Parse(arg, CultureInfo.InvariantCulture))); break;
            case "": break;
            default: Console.WriteLine("commands: show, tap TEXT [@ ROW], type NAME TEXT, answer TEXT, back, refresh, wait SECONDS"); break;
        }
    }
    catch (InvalidOperationException e)
    {
        Console.WriteLine(e.Message);
    }
    phone.Settle();
}
phone.Dispose();

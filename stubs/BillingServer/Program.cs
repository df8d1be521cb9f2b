/*
 * Console front of the billing server stand-in: listens on the address and port given as
 * arguments, or those of the client's config.ini, and takes the cashier's commands typed here.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using EvlaNia.Data;

namespace BillingServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Console.OutputEncoding = new UTF8Encoding(false);
            var address = IPAddress.Parse(args.Length > 0 ? args[0] : Config.GetString("Connection", "IpAddress"));
            int port = args.Length > 1 ? int.Parse(args[1]) : Config.GetUshort("Connection", "Port");
            var data = ServerData.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"));
            var server = new Server(data, address, port);
            server.Start();
            Console.WriteLine($"Billing server stand-in on {address}:{server.Port}. Type help for the commands.");
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                if (line.Trim().Length > 0) Console.WriteLine(server.Execute(line));
            }
        }
    }
}

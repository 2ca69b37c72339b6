// The phone stand-in (platform, screen, touch), not a real platform: the console program. It
// starts the phone with the app (MIVIFEN_SERVER from its own environment, by default the server
// stand-in at http://127.0.0.1:5080), prints the screen, then reads one command a line from
// standard input and prints the screen after each, until `quit` or the end of the input.
using System;
using System.IO;
using StandIn;

namespace MiviFen.Phone
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("MIVIFEN_SERVER")))
                Environment.SetEnvironmentVariable("MIVIFEN_SERVER", "http://127.0.0.1:5080");
            // Where the app's Application.Properties live: --properties FILE, else
            // MIVIFEN_PHONE_PROPERTIES, else a file in this user's local data folder.
            string properties = null;
            for (int i = 0; i + 1 < args.Length; i++)
                if (args[i] == "--properties")
                    properties = args[i + 1];
            if (string.IsNullOrEmpty(properties))
                properties = Environment.GetEnvironmentVariable("MIVIFEN_PHONE_PROPERTIES");
            if (string.IsNullOrEmpty(properties))
                properties = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "mivifen-phone", "properties.json");
            // The phone starts in Hyderabad with location on, where the app delivers.
            if (PhoneDevice.Latitude == null)
            {
                PhoneDevice.Latitude = 17.385044;
                PhoneDevice.Longitude = 78.486671;
            }
            var host = PhoneHost.Start(properties);
            // Ctrl+C: the app's properties are kept, as when a phone puts the app away.
            Console.CancelKeyPress += (s, e) => host.SaveProperties();
            Console.WriteLine(host.Screen());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var command = line.Trim();
                if (command.Length == 0)
                    continue;
                Console.WriteLine("> " + command);
                Console.WriteLine(host.Run(command));
                if (command == "quit" || command == "exit")
                    return 0;
            }
            host.Stop();
            return 0;
        }
    }
}

// The start of the project (README: `dotnet run --project stubs/Device`): a console that plays the
// phone. It does the launcher's part (launches the app's MainLauncher activity through Phone), then
// prints the screen and takes the person's touches as typed commands on standard input, printing
// the screen after each, until `quit` or the end of input.
using System;
using System.IO;
using System.Text;
using Xamarin.Essentials;

namespace PhoneConsole
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.OutputEncoding = new UTF8Encoding(false);
            Console.InputEncoding = new UTF8Encoding(false);

            // The device's own folder holds its preferences file.
            string folder = Environment.GetEnvironmentVariable("SELMEZA_DEVICE_DIR");
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "SelmeZa", "device");
            Preferences.FilePath = Path.Combine(folder, "preferences.txt");

            var phone = new Phone();
            Console.Write(phone.Start());
            bool echo = Console.IsInputRedirected;
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "quit")
                    break;
                if (echo)
                    Console.WriteLine("> " + line);
                Console.Write(Ensure(phone.Do(line)));
            }
            return 0;
        }

        static string Ensure(string text) => text.EndsWith("\n") ? text : text + Environment.NewLine;
    }
}

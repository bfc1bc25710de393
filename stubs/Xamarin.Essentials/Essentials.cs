// Stand-in for Xamarin.Essentials: the package's netstandard build throws
// NotImplementedInReferenceAssemblyException on every member the app calls, so this assembly of the
// same name does their work on the device console (stubs/Device): preferences kept in a file,
// the camera permission, the device's network state, the main thread through Xamarin.Forms and
// opening an address. Only the members the app calls are here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        /// <summary>The device's preferences file.</summary>
        public static string FilePath { get; set; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
            "SelmeZa", "preferences.txt");

        static readonly object gate = new object();

        static Dictionary<string, string> Load()
        {
            var values = new Dictionary<string, string>();
            if (File.Exists(FilePath))
                foreach (var line in File.ReadAllLines(FilePath))
                {
                    int i = line.IndexOf('=');
                    if (i > 0)
                        values[Uri.UnescapeDataString(line.Substring(0, i))] = Uri.UnescapeDataString(line.Substring(i + 1));
                }
            return values;
        }

        public static string Get(string key, string defaultValue)
        {
            lock (gate)
                return Load().TryGetValue(key, out var value) ? value : defaultValue;
        }

        public static void Set(string key, string value)
        {
            lock (gate)
            {
                var values = Load();
                if (value == null)
                    values.Remove(key);
                else
                    values[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                var lines = new List<string>();
                foreach (var pair in values)
                    lines.Add(Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value));
                File.WriteAllLines(FilePath, lines);
            }
        }
    }

    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }

    public static class Permissions
    {
        public abstract class BasePermission { }

        public class Camera : BasePermission { }

        static readonly HashSet<Type> granted = new HashSet<Type>();

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
        {
            lock (granted)
                return Task.FromResult(granted.Contains(typeof(TPermission)) ? PermissionStatus.Granted : PermissionStatus.Denied);
        }

        /// <summary>The person is asked, and allows it.</summary>
        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            Console.WriteLine("PERMISSION " + typeof(TPermission).Name + " asked: allowed");
            lock (granted)
                granted.Add(typeof(TPermission));
            return Task.FromResult(PermissionStatus.Granted);
        }
    }

    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public static class Connectivity
    {
        /// <summary>The device's connection; the device console's `network off|on` changes it.</summary>
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    }

    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action) => Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
    }

    public static class Launcher
    {
        /// <summary>Hands the address to the platform (Device.OpenUri), as the phone opens it in its browser.</summary>
        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri));

        public static Task OpenAsync(Uri uri)
        {
            Xamarin.Forms.Device.OpenUri(uri);
            return Task.CompletedTask;
        }
    }
}

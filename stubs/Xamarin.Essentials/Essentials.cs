// Stand-in for Xamarin.Essentials: the package's netstandard build throws
// NotImplementedInReferenceAssemblyException on every member the app calls, so this assembly of the
// same name does their work on the device console (stubs/Device): preferences kept in a file,
// secure storage in a file of its own beside them,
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

        internal static Dictionary<string, string> Load(string path)
        {
            var values = new Dictionary<string, string>();
            if (File.Exists(path))
                foreach (var line in File.ReadAllLines(path))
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
                return Load(FilePath).TryGetValue(key, out var value) ? value : defaultValue;
        }

        public static void Set(string key, string value)
        {
            lock (gate)
                Save(FilePath, key, value);
        }

        internal static void Save(string path, string key, string value)
        {
            var values = Load(path);
            if (value == null)
                values.Remove(key);
            else
                values[key] = value;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var lines = new List<string>();
            foreach (var pair in values)
                lines.Add(Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value));
            File.WriteAllLines(path, lines);
        }
    }

    /// <summary>
    /// The phone's secure storage. A phone encrypts the values with a key of its keystore; the
    /// keystore is part of the device and is not rebuilt here, so the values are kept apart from the
    /// preferences, in a file of their own beside them.
    /// </summary>
    public static class SecureStorage
    {
        static readonly object gate = new object();

        static string FilePath => Path.ChangeExtension(Preferences.FilePath, ".secure.txt");

        public static Task<string> GetAsync(string key)
        {
            lock (gate)
                return Task.FromResult(Preferences.Load(FilePath).TryGetValue(key, out var value) ? value : null);
        }

        public static Task SetAsync(string key, string value)
        {
            lock (gate)
                Preferences.Save(FilePath, key, value);
            return Task.CompletedTask;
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

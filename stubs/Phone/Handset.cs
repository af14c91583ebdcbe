// The stand-in phone's device: its settings, location, network, permissions and main thread.
// Settings come from the environment (PHONE_LOCATION "LAT LON" or "off", PHONE_NETWORK on/off,
// PHONE_IMEI, PHONE_NUMBER, PHONE_SDK); the screen's commands change location and network.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace Phone
{
    public static class Handset
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static Thread mainThread;
        static int pending;
        static int requestsInFlight;

        public static Android.App.Activity Activity { get; internal set; }
        public static int SdkInt { get; } = int.Parse(Environment.GetEnvironmentVariable("PHONE_SDK") ?? "28");
        public static string DeviceId { get; } = Environment.GetEnvironmentVariable("PHONE_IMEI") ?? "358240051111110";
        public static string Line1Number { get; } = Environment.GetEnvironmentVariable("PHONE_NUMBER");
        public static bool NetworkOn { get; set; } = Environment.GetEnvironmentVariable("PHONE_NETWORK") != "off";
        public static bool LocationOn { get; private set; }
        public static double Latitude { get; private set; }
        public static double Longitude { get; private set; }
        public static HashSet<string> Granted { get; } = new HashSet<string>();
        public static HashSet<string> Denied { get; } = new HashSet<string>();

        /// <summary>The user's answers, kept as Android keeps them: "+name" granted, "-name" denied.</summary>
        static readonly string permissionsFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".android-permissions");

        /// <summary>The uses-permission entries of the app's AndroidManifest.xml.</summary>
        public static HashSet<string> Declared { get; } = new HashSet<string>(
            XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml"))
                .Descendants("uses-permission")
                .Select(e => (string)e.Attribute(XName.Get("name", "http://schemas.android.com/apk/res/android"))));

        public static event Action LocationChanged;

        internal static bool IsMainThread => Thread.CurrentThread == mainThread;

        /// <summary>Nothing queued or running on the main thread and no HTTP request in flight.</summary>
        internal static bool Idle => Volatile.Read(ref pending) == 0 && Volatile.Read(ref requestsInFlight) == 0;

        internal static bool MainThreadIdle => Volatile.Read(ref pending) == 0;

        static Handset()
        {
            foreach (string line in File.Exists(permissionsFile) ? File.ReadAllLines(permissionsFile) : new string[0])
            {
                (line[0] == '+' ? Granted : Denied).Add(line.Substring(1));
            }
            SetLocation(Environment.GetEnvironmentVariable("PHONE_LOCATION") ?? "9.9312 76.2673");
        }

        /// <summary>"LAT LON" turns location on at that position; "off" turns it off.</summary>
        public static void SetLocation(string setting)
        {
            string[] parts = setting.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            LocationOn = parts[0] != "off";
            if (LocationOn)
            {
                Latitude = double.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture);
                Longitude = double.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture);
                LocationChanged?.Invoke();
            }
        }

        internal static void Answer(string permission, bool granted)
        {
            (granted ? Granted : Denied).Add(permission);
            (granted ? Denied : Granted).Remove(permission);
            File.WriteAllLines(permissionsFile, Granted.Select(p => "+" + p).Concat(Denied.Select(p => "-" + p)));
        }

        public static void RunOnMainThread(Action action)
        {
            Interlocked.Increment(ref pending);
            queue.Add(action);
        }

        internal static void Start()
        {
            DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(listener =>
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                {
                    listener.Subscribe(new Observer<KeyValuePair<string, object>>(e =>
                    {
                        if (e.Key.EndsWith("HttpRequestOut.Start"))
                        {
                            Interlocked.Increment(ref requestsInFlight);
                        }
                        else if (e.Key.EndsWith("HttpRequestOut.Stop"))
                        {
                            Interlocked.Decrement(ref requestsInFlight);
                        }
                    }), name => name.StartsWith("System.Net.Http.HttpRequestOut"));
                }
            }));
            mainThread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
                foreach (Action action in queue.GetConsumingEnumerable())
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        Screen.Crash(e);
                    }
                    finally
                    {
                        Interlocked.Decrement(ref pending);
                    }
                }
            });
            mainThread.IsBackground = true;
            mainThread.Start();
        }

        class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                RunOnMainThread(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    RunOnMainThread(() =>
                    {
                        d(state);
                        done.Set();
                    });
                    done.Wait();
                }
            }
        }

        class Observer<T> : IObserver<T>
        {
            readonly Action<T> onNext;

            public Observer(Action<T> onNext)
            {
                this.onNext = onNext;
            }

            public void OnCompleted()
            {
            }

            public void OnError(Exception error)
            {
            }

            public void OnNext(T value)
            {
                onNext(value);
            }
        }
    }
}

// Stand-ins for Acr.UserDialogs, Xam.Plugin.Geolocator, Xam.Plugin.Connectivity,
// Xam.Plugin.Media and Plugin.CurrentActivity, working on the stand-in phone (Handset, Screen).
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Phone;

namespace Acr.UserDialogs
{
    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// There are no defaults here, so unset button texts stay null, where Acr.UserDialogs falls
        /// back to Ok and Cancel.
        /// </summary>
        public string OkText { get; set; }
        public string CancelText { get; set; }
    }

    public class AlertConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; }
    }

    public interface IUserDialogs
    {
        Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null);
        Task AlertAsync(AlertConfig config, CancellationToken? cancelToken = null);
    }

    public class UserDialogs : IUserDialogs
    {
        public static IUserDialogs Instance { get; } = new UserDialogs();

        public static void Init(Activity activity)
        {
        }

        public async Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null)
        {
            // The cancel token is ignored, so the dialog stays open until answered;
            // Acr.UserDialogs closes it when the token is cancelled.
            return await Screen.Ask("CONFIRM", config.Title + ": " + config.Message, config.OkText, config.CancelText) == config.OkText;
        }

        public Task AlertAsync(AlertConfig config, CancellationToken? cancelToken = null)
        {
            return Screen.Ask("ALERT", config.Title + ": " + config.Message, config.OkText);
        }
    }
}

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position)
        {
            Position = position;
        }

        public Position Position { get; }
    }

    public interface IGeolocator
    {
        event EventHandler<PositionEventArgs> PositionChanged;
        double DesiredAccuracy { get; set; }
        bool IsGeolocationEnabled { get; }
        Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false);
    }
}

namespace Plugin.Geolocator
{
    using Plugin.Geolocator.Abstractions;

    /// <summary>The device's location: a fix while location is on, none while it is off.</summary>
    public class CrossGeolocator : IGeolocator
    {
        TaskCompletionSource<bool> locationOn = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        CrossGeolocator()
        {
            Handset.LocationChanged += () =>
            {
                locationOn.TrySetResult(true);
                Position position = Fix();
                // Raised on every location change without any call to StartListeningAsync, which
                // the real plugin needs before it raises PositionChanged.
                Handset.RunOnMainThread(() => PositionChanged?.Invoke(this, new PositionEventArgs(position)));
            };
        }

        public static IGeolocator Current { get; } = new CrossGeolocator();

        public event EventHandler<PositionEventArgs> PositionChanged;
        /// <summary>
        /// Only stored; it does not steer the fix as it does in the real plugin.
        /// </summary>
        public double DesiredAccuracy { get; set; }
        public bool IsGeolocationEnabled => Handset.LocationOn;

        static Position Fix()
        {
            return new Position { Latitude = Handset.Latitude, Longitude = Handset.Longitude };
        }

        /// <summary>Waits for location to be on; past the timeout the task is cancelled.</summary>
        public async Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
        {
            if (!Handset.LocationOn)
            {
                if (locationOn.Task.IsCompleted)
                {
                    locationOn = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                }
                Task wait = locationOn.Task;
                if (await Task.WhenAny(wait, Task.Delay(timeout ?? Timeout.InfiniteTimeSpan)) != wait)
                {
                    throw new TaskCanceledException();
                }
            }
            return Fix();
        }
    }
}

namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity
    {
        Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000);
    }
}

namespace Plugin.Connectivity
{
    using Plugin.Connectivity.Abstractions;

    /// <summary>A host is reachable while the device's network is on.</summary>
    public class CrossConnectivity : IConnectivity
    {
        public static IConnectivity Current { get; } = new CrossConnectivity();

        public Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000)
        {
            // Host, port and timeout are ignored, and the answer is only whether the handset's
            // network is on, while the real plugin tries to reach the host.
            return Task.FromResult(Handset.NetworkOn);
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public class PickMediaOptions
    {
        public int CompressionQuality { get; set; } = 100;
    }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
        public int CompressionQuality { get; set; } = 100;
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream()
        {
            return File.OpenRead(Path);
        }

        public void Dispose()
        {
        }
    }

    public interface IMedia
    {
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        Task<bool> Initialize();
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }
}

namespace Plugin.Media
{
    using Plugin.Media.Abstractions;

    /// <summary>
    /// The gallery and the camera take an image file the user names; the camera stores its copy
    /// under Pictures/Directory/Name in the home folder. An empty answer cancels. Both pause the
    /// app while they are open; it resumes after the file is handed back.
    /// </summary>
    public class CrossMedia : IMedia
    {
        public static IMedia Current { get; } = new CrossMedia();

        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;

        public Task<bool> Initialize()
        {
            return Task.FromResult(true);
        }

        public async Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            Screen.Pause();
            string path = await Screen.Ask("GALLERY", "choose an image file (path)");
            Screen.Resume();
            // CompressionQuality is ignored and the chosen file is handed back unchanged, where
            // the real plugin re-encodes it when the quality is below 100.
            return File.Exists(path) ? new MediaFile(Path.GetFullPath(path)) : null;
        }

        public async Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            Screen.Pause();
            string path = await Screen.Ask("CAMERA", "take a photo (image file path)");
            Screen.Resume();
            if (!File.Exists(path))
            {
                return null;
            }
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Pictures", options.Directory);
            Directory.CreateDirectory(folder);
            string stored = Path.Combine(folder, options.Name);
            File.Copy(path, stored, true);
            return new MediaFile(stored);
        }
    }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        void Init(Activity activity, Bundle bundle);
    }

    public class CrossCurrentActivity : ICurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CrossCurrentActivity();

        /// <summary>The stand-in phone already knows its one activity (Handset.Activity).</summary>
        public void Init(Activity activity, Bundle bundle)
        {
        }
    }
}

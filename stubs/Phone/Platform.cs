// Stand-in for Xamarin.Forms.Platform.Android, Xamarin.Forms.Maps.Android and the Android side
// of Rg.Plugins.Popup: Forms.Init, FormsAppCompatActivity and the platform services Forms needs,
// showing pages on the stand-in phone's screen.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Phone;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            Device.PlatformServices = new PlatformServices();
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
        }

        class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources()
            {
                return new ResourceDictionary();
            }
        }

        /// <summary>The app's own files, under .local/share/ReliefCenetersApp in the home folder.</summary>
        class IsolatedStorage : IIsolatedStorageFile
        {
            static readonly string root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "ReliefCenetersApp");

            public Task CreateDirectoryAsync(string path)
            {
                Directory.CreateDirectory(Path.Combine(root, path));
                return Task.CompletedTask;
            }

            public Task<bool> GetDirectoryExistsAsync(string path)
            {
                return Task.FromResult(Directory.Exists(Path.Combine(root, path)));
            }

            public Task<bool> GetFileExistsAsync(string path)
            {
                return Task.FromResult(File.Exists(Path.Combine(root, path)));
            }

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path)
            {
                return Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Path.Combine(root, path))));
            }

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
            {
                return Task.FromResult<Stream>(File.Open(Path.Combine(root, path), mode, access));
            }

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
            {
                return Task.FromResult<Stream>(File.Open(Path.Combine(root, path), mode, access, share));
            }
        }

        class PlatformServices : IPlatformServices
        {
            class NoTicker : Ticker
            {
                protected override void DisableTimer()
                {
                }

                protected override void EnableTimer()
                {
                }
            }

            public bool IsInvokeRequired => !Handset.IsMainThread;
            /// <summary>
            /// Always Light, where Android follows the system's night mode.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action)
            {
                Handset.RunOnMainThread(action);
            }

            public Ticker CreateTicker()
            {
                // This ticker never ticks, so Forms animations do not advance; on Android the
                // ticker fires with each frame.
                return new NoTicker();
            }

            public Assembly[] GetAssemblies()
            {
                return AppDomain.CurrentDomain.GetAssemblies();
            }

            public string GetHash(string input)
            {
                return GetMD5Hash(input);
            }

            public string GetMD5Hash(string input)
            {
                return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
            }

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name)
            {
                return Color.Default;
            }

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                return new System.Net.Http.HttpClient().GetStreamAsync(uri, cancellationToken);
            }

            public IIsolatedStorageFile GetUserStoreForApplication()
            {
                return new IsolatedStorage();
            }

            public void OpenUriAction(Uri uri)
            {
                Screen.OpenOther(uri.ToString());
            }

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => Handset.RunOnMainThread(() =>
                {
                    if (!callback())
                    {
                        timer.Dispose();
                    }
                }), null, interval, interval);
            }

            public void QuitApplication()
            {
                Screen.CloseApp();
            }

            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                // Every view measures 100 by 40 whatever the constraints, where Android measures
                // the native view.
                return new SizeRequest(new Size(100, 40));
            }
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        /// <summary>
        /// Both are stored but never read, so no tab or toolbar layout is inflated, as Android's
        /// activity does with these ids.
        /// </summary>
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application)
        {
            Screen.Load(application);
        }
    }
}

namespace Xamarin
{
    public static class FormsMaps
    {
        /// <summary>The stand-in map needs no renderer, so there is nothing to set up.</summary>
        public static void Init(global::Android.App.Activity activity, Bundle bundle)
        {
        }
    }
}

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        /// <summary>The screen shows the popup stack itself, so there is nothing to set up.</summary>
        public static void Init(Context context, Bundle bundle)
        {
        }
    }
}

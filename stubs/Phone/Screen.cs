// The stand-in phone's display and touch screen, on the console: it starts the launcher
// activity, prints the top page, alerts, dialogs and opened links, and reads one command a line.
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Maps;

namespace Phone
{
    public static class Screen
    {
        class Dialog
        {
            public string[] Answers;
            public TaskCompletionSource<string> Answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        static readonly object gate = new object();
        static readonly List<Dialog> dialogs = new List<Dialog>();
        static readonly List<Page> modals = new List<Page>();
        static readonly ConditionalWeakTable<ImageSource, string> loadedImages = new ConditionalWeakTable<ImageSource, string>();
        static Xamarin.Forms.Application app;
        static string otherScreen;
        static Page mainPage;
        static object shown;

        public static void Print(string line)
        {
            lock (gate)
            {
                Console.WriteLine(line);
            }
        }

        /// <summary>
        /// Shows a dialog; the next line typed that names one of its buttons answers it, or any line
        /// when it has no buttons.
        /// </summary>
        public static Task<string> Ask(string kind, string text, params string[] answers)
        {
            var dialog = new Dialog { Answers = answers.Where(a => a != null).ToArray() };
            lock (gate)
            {
                Print(kind + " " + text + " [" + string.Join(" / ", dialog.Answers) + "]");
                dialogs.Add(dialog);
            }
            return dialog.Answer.Task;
        }

        /// <summary>Another app or screen comes over this one, which pauses until back.</summary>
        public static void OpenOther(string what)
        {
            Print("OPEN " + what);
            otherScreen = what;
            Pause();
        }

        /// <summary>The app's activity goes under another one: its top page disappears.</summary>
        internal static void Pause()
        {
            Handset.RunOnMainThread(() => Current()?.SendDisappearing());
        }

        /// <summary>The app's activity comes back on top: its top page appears again.</summary>
        internal static void Resume()
        {
            Handset.RunOnMainThread(() => Current()?.SendAppearing());
        }

        public static void CloseApp()
        {
            Print("APP CLOSED");
            Environment.Exit(0);
        }

        internal static void Crash(Exception e)
        {
            Print("FATAL EXCEPTION " + e);
            Environment.Exit(1);
        }

        internal static void Load(Xamarin.Forms.Application application)
        {
            Xamarin.Forms.Application.SetCurrentApplication(application);
            app = application;
            MessagingCenter.Subscribe<Page, AlertArguments>(gate, Page.AlertSignalName, async (page, args) =>
            {
                args.SetResult(await Ask("ALERT", args.Title + ": " + args.Message, args.Accept, args.Cancel) == args.Accept);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(gate, Page.ActionSheetSignalName, async (page, args) =>
            {
                args.SetResult(await Ask("ACTIONSHEET", args.Title, args.Buttons.Concat(new[] { args.Destruction, args.Cancel }).ToArray()));
            });
            app.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(app.MainPage))
                {
                    ShowMainPage();
                }
            };
            app.ModalPushed += (sender, e) =>
            {
                Current().SendDisappearing();
                modals.Add(e.Modal);
                Show("MODAL", e.Modal);
            };
            app.ModalPopped += (sender, e) =>
            {
                modals.Remove(e.Modal);
                e.Modal.SendDisappearing();
                Handset.RunOnMainThread(Current().SendAppearing);
            };
            PopupNavigation.Instance.Changed += (sender, e) =>
            {
                var popup = (PopupPage)sender;
                if (PopupNavigation.Instance.PopupStack.Contains(popup))
                {
                    Show("POPUP", popup);
                }
            };
            ShowMainPage();
        }

        static void ShowMainPage()
        {
            mainPage?.SendDisappearing();
            modals.Clear();
            mainPage = app.MainPage;
            Show("PAGE", mainPage);
        }

        static void Show(string kind, Page page)
        {
            Print(kind + " " + (page is NavigationPage shownPage ? shownPage.CurrentPage : page).GetType().Name);
            page.IsPlatformEnabled = true;
            if (page is NavigationPage navigationPage)
            {
                navigationPage.CurrentPage.IsPlatformEnabled = true;
            }
            Handset.RunOnMainThread(page.SendAppearing);
        }

        static Page Current()
        {
            return modals.LastOrDefault() ?? app?.MainPage;
        }

        static Page Top()
        {
            Page page = (Page)PopupNavigation.Instance.PopupStack.LastOrDefault() ?? Current();
            return page is NavigationPage navigationPage ? navigationPage.CurrentPage : page;
        }

        /// <summary>Starts the app as Android does: creates its launcher activity and calls OnCreate.</summary>
        public static void Run(Assembly appAssembly)
        {
            Type launcher = appAssembly.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            if (launcher == null)
            {
                Print("No launcher activity in " + appAssembly.GetName().Name);
                Environment.Exit(1);
            }
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.DoNotVerify));
            Handset.Start();
            Handset.RunOnMainThread(() => ((Activity)Activator.CreateInstance(launcher)).PerformCreate(null));
            WaitQuiet();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line == "" && dialogs.Count == 0)
                {
                    continue;
                }
                Print("> " + line);
                lock (gate)
                {
                    Dialog dialog = dialogs.LastOrDefault();
                    if (dialog != null)
                    {
                        if (dialog.Answers.Length == 0 || dialog.Answers.Contains(line))
                        {
                            dialogs.Remove(dialog);
                            dialog.Answer.SetResult(line);
                        }
                        else
                        {
                            Print("(the dialog waits for " + string.Join(" / ", dialog.Answers) + ")");
                        }
                        line = null;
                    }
                }
                if (line != null)
                {
                    string command = line;
                    Handset.RunOnMainThread(() => Execute(command));
                }
                WaitQuiet();
            }
            Print("END");
            Environment.Exit(0);
        }

        /// <summary>Waits until the app is quiet, or waits on a dialog, then prints a changed top page.</summary>
        static void WaitQuiet()
        {
            int quietFor = 0;
            for (int waited = 0; waited < 60000 && quietFor < 200; waited += 20)
            {
                Thread.Sleep(20);
                quietFor = Handset.Idle || (dialogs.Count > 0 && Handset.MainThreadIdle) ? quietFor + 20 : 0;
            }
            var done = new ManualResetEventSlim();
            Handset.RunOnMainThread(() =>
            {
                object top = otherScreen ?? (object)Top();
                if (top != shown && top != null)
                {
                    shown = top;
                    PrintScreen();
                }
                done.Set();
            });
            done.Wait();
        }

        static void Execute(string line)
        {
            string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            string command = words[0];
            string argument = words.Length > 1 ? words[1] : "";
            string rest = words.Length > 2 ? words[2] : "";
            switch (command)
            {
                case "screen":
                    PrintScreen();
                    return;
                case "location" when argument == "off" || argument == "on" && rest.Split(' ').All(n => double.TryParse(n, NumberStyles.Float, CultureInfo.InvariantCulture, out _)):
                    Handset.SetLocation(argument == "on" ? rest : argument);
                    Print("location " + argument);
                    return;
                case "network":
                    Handset.NetworkOn = argument == "on";
                    Print("network " + argument);
                    return;
                case "back":
                    Back();
                    return;
                case "pin":
                    Map map = Named<Map>(null);
                    if (map != null && int.TryParse(argument, out int pin) && pin >= 0 && pin < map.Pins.Count)
                    {
                        map.Pins[pin].SendMarkerClick();
                        return;
                    }
                    break;
            }
            Element view = Named<Element>(argument);
            int.TryParse(rest, out int index);
            switch (command)
            {
                case "type" when view is InputView input:
                    input.SetValue(InputView.TextProperty, rest);
                    return;
                case "tap" when view is Button button:
                    button.SendClicked();
                    return;
                case "tap" when view is View tapped:
                    foreach (var recognizer in tapped.GestureRecognizers.OfType<TapGestureRecognizer>())
                    {
                        recognizer.SendTapped(tapped);
                    }
                    return;
                case "pick" when view is Picker picker && index < picker.Items.Count:
                    picker.SelectedIndex = index;
                    return;
                case "select" when view is ListView list && list.ItemsSource != null && index < list.ItemsSource.Cast<object>().Count():
                    list.SelectedItem = list.ItemsSource.Cast<object>().ElementAt(index);
                    return;
                case "refresh" when view is ListView list:
                    list.SendRefreshing();
                    return;
            }
            Print("(unknown command: " + line + ")");
        }

        static void Back()
        {
            if (otherScreen != null)
            {
                otherScreen = null;
                Resume();
                return;
            }
            PopupPage popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (popup != null)
            {
                if (!popup.SendBackButtonPressed())
                {
                    PopupNavigation.Instance.RemovePageAsync(popup);
                }
            }
            else if (modals.Count > 0)
            {
                if (!modals.Last().SendBackButtonPressed())
                {
                    app.MainPage.Navigation.PopModalAsync();
                }
            }
            else if (!app.MainPage.SendBackButtonPressed())
            {
                // Here a back press that no page handles ends the whole process through CloseApp.
                // On Android the default back press finishes the activity, and the process may
                // live on.
                CloseApp();
            }
        }

        /// <summary>The x:Name views of the top page, or its first view of type T when name is null.</summary>
        static T Named<T>(string name) where T : Element
        {
            return NamedViews(Top()).Where(v => name == null || v.Key == name).Select(v => v.Value).OfType<T>().FirstOrDefault();
        }

        static IEnumerable<KeyValuePair<string, Element>> NamedViews(Page page)
        {
            return page.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                .Where(f => f.GetCustomAttribute<GeneratedCodeAttribute>() != null && typeof(Element).IsAssignableFrom(f.FieldType))
                .Select(f => new KeyValuePair<string, Element>(f.Name, (Element)f.GetValue(page)));
        }

        static void PrintScreen()
        {
            if (otherScreen != null)
            {
                Print("== " + otherScreen + " (the app is paused; back returns to it)");
                return;
            }
            Page page = Top();
            Print("== " + page.GetType().Name);
            foreach (var named in NamedViews(page))
            {
                Print("  " + named.Key + " " + named.Value.GetType().Name + ": " + Describe(named.Value)
                    + (named.Value is VisualElement visual && !visual.IsVisible ? " (hidden)" : ""));
            }
        }

        static string Describe(Element view)
        {
            switch (view)
            {
                case Label label:
                    return "\"" + label.Text + "\"";
                case InputView input:
                    return "\"" + input.GetValue(InputView.TextProperty) + "\"";
                case Button button:
                    return "\"" + button.Text + "\"";
                case Image image:
                    return DescribeImage(image.Source);
                case Picker picker:
                    return "selected " + picker.SelectedIndex + " of [" + string.Join(", ", picker.Items) + "]";
                case ListView list:
                    var rows = (list.ItemsSource ?? new object[0]).Cast<object>()
                        .Select((item, i) => "\n    " + i + ": " + string.Join(" | ", item.GetType().GetProperties().Select(p => p.GetValue(item))));
                    return rows.Count() + " rows" + string.Concat(rows);
                case Map map:
                    return map.Pins.Count + " pins" + string.Concat(map.Pins.Select((pin, i) => "\n    " + i + ": " + pin.Label + " | " + pin.Address));
            }
            return "";
        }

        /// <summary>Loads a stream source once, as the image view would, and gives its size.</summary>
        static string DescribeImage(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file:
                    bool found = File.Exists(Path.Combine(AppContext.BaseDirectory, "Resources", "drawable", file.File)) || File.Exists(file.File);
                    return file.File + (found ? "" : " (missing drawable)");
                case UriImageSource uri:
                    return uri.Uri.ToString();
                case StreamImageSource stream:
                    return loadedImages.GetValue(source, _ =>
                    {
                        using (Stream data = stream.Stream(CancellationToken.None).Result)
                        using (SKCodec codec = SKCodec.Create(data))
                        {
                            return "image " + codec.Info.Width + "x" + codec.Info.Height + " " + codec.EncodedFormat.ToString().ToUpperInvariant();
                        }
                    });
            }
            return "(none)";
        }
    }
}

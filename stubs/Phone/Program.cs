// The phone stand-in: a plain stand-in for the Android phone that hosts QuanoLin. It does the host's
// part and no more: MainActivity's settings and permission answer, the start of the real App, the
// page and cell life cycle a platform sends, and the screen and touches as text, one command a line
// on standard input (see README).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using NortaRen.Common;
using NortaRen.Definition;
using QuanoLin;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZXing.Net.Mobile.Forms;

namespace PhoneStandIn
{
    public class Phone
    {
        public readonly PhonePlatform Platform;
        public readonly App App;
        private readonly List<AlertArguments> alerts = new List<AlertArguments>();
        private readonly Dictionary<ListView, (List<object> Items, List<Cell> Cells)> lists = new Dictionary<ListView, (List<object>, List<Cell>)>();
        private Page shownMain;
        private Page shownPage;

        public static int Main(string[] args)
        {
            string dataDir = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("QUANOLIN_DATA")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "QuanoLinPhone");
            Phone phone = new Phone(dataDir);
            var lines = new BlockingCollection<string>();
            new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Add(l); lines.CompleteAdding(); }) { IsBackground = true }.Start();

            while (true)
            {
                string line;
                // While no command has come, the phone lives on: timers tick and work runs.
                while (!lines.TryTake(out line, 0) && !lines.IsCompleted)
                {
                    phone.Platform.Pump(TimeSpan.FromMilliseconds(100));
                    phone.Sync();
                }
                if (line == null || !phone.Execute(line))
                    break;
            }
            phone.Quit();
            return 0;
        }

        /// <summary>
        /// MainActivity's part, then the permission answer, then the App and its start.
        /// </summary>
        public Phone(string dataDir)
        {
            Platform = PhonePlatform.Init();
            MessagingCenter.Subscribe<Page, AlertArguments>(this, "Xamarin.SendAlert", (page, alert) =>
            {
                alerts.Add(alert);
                Console.WriteLine("[alert] {0}{1}{2}  ({3})", alert.Title, string.IsNullOrEmpty(alert.Message) ? "" : ": ", alert.Message,
                    alert.Accept != null ? $"ok = {alert.Accept}, cancel = {alert.Cancel}" : $"ok = {alert.Cancel}");
            });

            Version version = typeof(App).Assembly.GetName().Version;
            CommRes.AppID = "TokenPro";
            CommRes.RootPath = string.Format("{0}/{1}/", Path.GetFullPath(dataDir).TrimEnd('/'), CommRes.AppID);
            CommRes.LoggerPath = string.Format("{0}Logs/", CommRes.RootPath);
            CommRes.AppVersion = version.ToString(3);
            CommRes.AppBuildNo = version.Revision;
            CommRes.CurrDeviceType = DeviceType.Mobile;
            CommRes.CurrMachineType = Device.Idiom == TargetIdiom.Tablet ? DeviceType.Tablet : DeviceType.Mobile;
            CommRes.CurrPlatformType = PlatformType.Android;
            CommRes.OSVersion = RuntimeInformation.OSDescription;
            CommRes.DeviceName = Environment.MachineName;

            // OnRequestPermissionsResult: everything asked for is granted here.
            CommRes.Instance.IsPermission = true;
            CommRes.Instance.IsAvailCamera = true;

            App = new App();
            App.SendStart();
            Settle();
        }

        /// <summary>
        /// Runs one command; false ends the program.
        /// </summary>
        public bool Execute(string line)
        {
            string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return true;
            Settle();
            try
            {
                switch (words[0])
                {
                    case "show": Console.Write(Screen()); break;
                    case "tap": Tap(words.Skip(1).ToArray()); break;
                    case "type": Type(words[1], words.Length > 2 ? words[2] : string.Empty); break;
                    case "scan": Scan(line.Trim().Substring(4).Trim()); break;
                    case "back": if (!Back()) return false; break;
                    case "ok": Answer(true); break;
                    case "cancel": Answer(false); break;
                    case "wait": Platform.Pump(TimeSpan.FromSeconds(double.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture))); break;
                    case "quit": return false;
                    default: Console.WriteLine("[phone] unknown command: {0}", words[0]); break;
                }
            }
            catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException)
            {
                Console.WriteLine("[phone] {0}: {1}", line, e.Message);
            }
            Settle();
            return true;
        }

        public void Quit()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, "Xamarin.SendAlert");
            App.SendSleep();
            Settle();
        }

        /// <summary>
        /// Lets main-thread work run, then sends what a platform sends for what is now on screen.
        /// </summary>
        public void Settle()
        {
            Platform.Settle();
            Sync();
            Platform.Settle();
        }

        public Page FrontPage => App.MainPage is NavigationPage nav ? nav.CurrentPage : App.MainPage;

        /// <summary>
        /// Appearing and Disappearing for the pages as MainPage changes and the navigation stack
        /// pushes or pops, and for the cells of the lists on the page in front.
        /// </summary>
        public void Sync()
        {
            Page main = App.MainPage, page = FrontPage;
            if (main != shownMain || page != shownPage)
            {
                foreach (var list in lists)
                    foreach (Cell cell in list.Value.Cells)
                        cell.SendDisappearing();
                lists.Clear();
                if (main != shownMain)
                    shownMain?.SendDisappearing();
                else
                    shownPage?.SendDisappearing();
                shownMain = main;
                shownPage = page;
                if (page != null)
                {
                    page.IsPlatformEnabled = true;
                    main.IsPlatformEnabled = true;
                    main.SendAppearing();
                    page.SendAppearing();
                }
            }
            if (page == null)
                return;

            foreach (ListView listView in Descendants(page).OfType<ListView>())
            {
                List<object> items = listView.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
                if (lists.TryGetValue(listView, out var shown) && shown.Items.SequenceEqual(items))
                    continue;
                if (shown.Cells != null)
                    foreach (Cell cell in shown.Cells)
                        cell.SendDisappearing();
                var cells = new List<Cell>();
                foreach (object item in items)
                {
                    // Every item gets its cell at once and keeps it. Unlike Xamarin.Forms on
                    // Android, where a ListView makes cells only for rows on screen and reuses
                    // them, every row here gets Appearing however long the list is.
                    Cell cell = (Cell)listView.ItemTemplate.CreateContent();
                    cell.BindingContext = item;
                    cell.Parent = listView;
                    cells.Add(cell);
                }
                lists[listView] = (items, cells);
                foreach (Cell cell in cells)
                    cell.SendAppearing();
            }
        }

        public List<Cell> Rows => lists.Values.SelectMany(l => l.Cells).ToList();

        public AlertArguments Alert => alerts.FirstOrDefault();

        public string Screen()
        {
            Page page = FrontPage;
            var sb = new System.Text.StringBuilder();
            var names = Names(page);
            sb.AppendFormat("== {0} (background {1}) ==\n", page.GetType().Name, Hex((page as ContentPage)?.Content?.BackgroundColor ?? page.BackgroundColor));
            foreach (Element element in Descendants(page))
            {
                names.TryGetValue(element, out string name);
                switch (element)
                {
                    case ListView listView:
                        if (lists.TryGetValue(listView, out var shown))
                            for (int i = 0; i < shown.Cells.Count; i++)
                                sb.AppendFormat("  row {0}: {1}\n", i + 1, Row(shown.Cells[i]));
                        break;
                    default:
                        string text = Describe(element, name);
                        if (text != null)
                            sb.AppendFormat("  {0}\n", text);
                        break;
                }
            }
            if (Alert != null)
                sb.AppendFormat("  [alert] {0}: {1}\n", Alert.Title, Alert.Message);
            return sb.ToString();
        }

        private static string Row(Cell cell)
        {
            var names = Names(cell);
            return string.Join(" | ", Descendants(cell).Select(e => Describe(e, names.TryGetValue(e, out string n) ? n : null)).Where(t => t != null));
        }

        private static string Describe(Element element, string name)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return null;
            switch (element)
            {
                case Label label:
                    return string.IsNullOrEmpty(label.Text) ? null : $"{label.Text} ({Hex(label.TextColor)})";
                case Entry entry:
                    return $"[entry {name}] {entry.Text}";
                case Button button:
                    return name == "btnRowAction" ? null : $"[button {name}] {button.Text}";
                case ImageButton _:
                    return $"[button {name}]";
                case BoxView _ when name == "viewNotation":
                    return "(selected)";
                case ZXingScannerView scanner:
                    return scanner.IsScanning ? "[camera scanning]" : null;
                default:
                    return null;
            }
        }

        private static string Hex(Color color) => color.IsDefault ? "default" : color.ToHex();

        /// <summary>
        /// The elements under root in tree order; lists are shown by their rows.
        /// </summary>
        private static IEnumerable<Element> Descendants(Element root)
        {
            foreach (Element child in ((IElementController)root).LogicalChildren)
            {
                yield return child;
                if (child is ListView)
                    continue;
                foreach (Element e in Descendants(child))
                    yield return e;
            }
        }

        /// <summary>
        /// x:Name of each named element of a page or cell (the fields its XAML gave it).
        /// </summary>
        private static Dictionary<object, string> Names(object root)
        {
            var names = new Dictionary<object, string>(ReferenceEqualityComparer.Instance);
            for (System.Type t = root.GetType(); t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    if (typeof(BindableObject).IsAssignableFrom(f.FieldType) && f.GetValue(root) is object v && !names.ContainsKey(v))
                        names[v] = f.Name;
            return names;
        }

        private static object Named(object root, string name)
        {
            return Names(root).FirstOrDefault(kv => kv.Value == name).Key ?? throw new ArgumentException("nothing named " + name);
        }

        /// <summary>
        /// tap NAME, tap ROW, tap ROW NAME.
        /// </summary>
        public void Tap(string[] args)
        {
            if (int.TryParse(args[0], out int row))
            {
                List<Cell> rows = Rows;
                if (row < 1 || row > rows.Count)
                    throw new ArgumentException("no row " + row);
                Press(Named(rows[row - 1], args.Length > 1 ? args[1] : "btnRowAction"));
            }
            else
                Press(Named(FrontPage, args[0]));
        }

        private static void Press(object element)
        {
            switch (element)
            {
                case Button button:
                    button.SendPressed();
                    // Pressed, Released and Clicked arrive together. Unlike a touch on Android,
                    // this cannot hold a press between the events or send Released without
                    // Clicked.
                    button.SendReleased();
                    button.SendClicked();
                    break;
                case ImageButton button:
                    button.SendPressed();
                    button.SendReleased();
                    button.SendClicked();
                    break;
                case SwipeItem item:
                    item.OnInvoked();
                    break;
                default:
                    throw new ArgumentException("cannot tap " + element.GetType().Name);
            }
        }

        public void Type(string name, string text)
        {
            ((Entry)Named(FrontPage, name)).Text = text;
        }

        /// <summary>
        /// What the camera read, handed to the scanner view in front.
        /// </summary>
        public void Scan(string text)
        {
            ZXingScannerView scanner = Descendants(FrontPage).OfType<ZXingScannerView>().FirstOrDefault()
                ?? throw new ArgumentException("no camera on this screen");
            // Unlike ZXing's scanner view on a phone, no camera frame is read or decoded; the
            // given text is raised as a QR code result directly.
            scanner.RaiseScanResult(new ZXing.Result(text, null, null, ZXing.BarcodeFormat.QR_CODE));
        }

        /// <summary>
        /// The back button; false when nothing took it, and the app leaves the screen.
        /// </summary>
        public bool Back()
        {
            return App.MainPage.SendBackButtonPressed();
        }

        /// <summary>
        /// ok: the alert's accept button (its only button when it has one); cancel: its cancel.
        /// </summary>
        public void Answer(bool ok)
        {
            AlertArguments alert = Alert ?? throw new ArgumentException("no alert");
            alerts.Remove(alert);
            alert.SetResult(ok && alert.Accept != null);
        }
    }
}

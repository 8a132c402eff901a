/*
 * Runs the first run of the platform application against the native toolbar host from the command
 * line. Main prepares the host on the storage folder, starts the application and drives it through
 * the scriptable "App" object, then pumps the current Dispatcher until idle so that queued work
 * settles before the panel is printed. Host events typed on standard input are read on a
 * background thread, handed over through a BlockingCollection and raised on the dispatcher thread
 * one at a time, each followed by another settle and print. When input ends, the application's
 * components are ended and the application is stopped before the host is disposed.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Threading;
using ToolbarHost;

namespace FirstRunHost
{
    /// <summary>
    /// The start: does the native toolbar host's part of a first run, on the stand-ins in stubs/.
    /// Usage: FirstRunHost &lt;storage folder&gt;, with host events on standard input, one a line:
    /// "download N" (download status) or "configure N" (configure status).
    /// </summary>
    internal static class Program
    {
        private static readonly TimeSpan SettleTimeout = TimeSpan.FromSeconds(60);

        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: FirstRunHost <storage folder>   (host events on standard input)");
                // Exit code 2 means wrong usage; a run that gets through returns 0.
                return 2;
            }

            Trace.Listeners.Add(new ConsoleTraceListener());
            using (var host = new NativeToolbarHost(args[0]))
            {
                // Both files are copied from the build output only when missing, so a copy already
                // in the storage folder is kept as it is.
                Install("FirstRun.xap", Path.Combine(host.StorageFolder, "Applications", "FirstRun.xap"));
                Install("CM.xml", Path.Combine(host.StorageFolder, "AppManager", "CM.xml"));
                host.UseAsProxy();
                host.Server.MetricsPing += url => Console.WriteLine("metrics ping: " + url);
                host.Events.Listen("FirstRunEventNode", "FirstRunEventNameSpace", 1, a => Console.WriteLine("FirstRunLoaded(" + a[0] + ")"));
                host.OpenTab(1, "Internet Explorer", "8.0");

                var application = new FirstRunPlatformApplication();
                application.Start(new Uri(typeof(Program).Assembly.Location));
                Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

                // The native host calls the platform application through script, numbers as double.
                ScriptObject platform = HtmlPage.GetScriptableObject("App");
                // The platform first gets the host's native application object; then an instance,
                // context 1 and the activation of that context follow, in this order.
                platform.Invoke("PlatformLoaded", host.NativeApp);
                platform.Invoke("CreateInstance", 0.0, string.Empty, 1.0);
                platform.Invoke("CreateContext", 1.0);
                platform.Invoke("ActivateContext", 1.0);
                dispatcher.RunUntilIdle(SettleTimeout);
                ShowPanel(application);

                var lines = new BlockingCollection<string>();
                // Console.In.ReadLine blocks, so it runs off the dispatcher thread; as a
                // background thread it does not keep the process alive once Main returns.
                new Thread(() =>
                {
                    string line;
                    while ((line = Console.In.ReadLine()) != null)
                    {
                        lines.Add(line);
                    }

                    lines.CompleteAdding();
                }) { IsBackground = true }.Start();

                // IsCompleted turns true only after CompleteAdding at the end of input and once
                // every queued line has been taken, so no line is dropped.
                while (!lines.IsCompleted)
                {
                    string line;
                    // The wait has no time limit and ends when a line is queued or input has
                    // ended.
                    dispatcher.RunUntil(() => lines.Count > 0 || lines.IsCompleted, Timeout.InfiniteTimeSpan);
                    if (lines.TryTake(out line))
                    {
                        RaiseHostEvent(host, line.Trim());
                        dispatcher.RunUntilIdle(SettleTimeout);
                        ShowPanel(application);
                    }
                }

                dispatcher.RunUntilIdle(SettleTimeout);
                application.EndComponents();
                application.Stop();
            }

            return 0;
        }

        private static void Install(string built, string target)
        {
            if (!File.Exists(target))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(Path.Combine(AppContext.BaseDirectory, built), target);
                Console.WriteLine("installed " + target);
            }
        }

        private static void RaiseHostEvent(NativeToolbarHost host, string line)
        {
            // For example "download  3" splits to "download" and "3" and raises the download
            // status event with 3.0; a third word, a non-number or another verb makes the line get
            // printed and skipped.
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            double value;
            if (words.Length != 2 || !double.TryParse(words[1], out value) || (words[0] != "download" && words[0] != "configure"))
            {
                Console.WriteLine("unknown input, skipped: " + line);
                return;
            }

            Console.WriteLine("host event: " + line);
            // A component that throws on the event is reported, and the loop goes on with the next
            // line.
            try
            {
                if (words[0] == "download")
                {
                    host.Events.Raise("AppManagerEventNode", "AppManagerEventNamespace", 1, value);
                }
                else
                {
                    host.Events.Raise("HighlanderEventNode", "HighlanderEventNamespace", 1, value);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("the component failed on the event: " + ex.Message);
            }
        }

        /// <summary>
        /// Prints the view that the panel shows and its texts.
        /// </summary>
        private static void ShowPanel(FirstRunPlatformApplication application)
        {
            // A missing panel or root visual prints "(none)"; otherwise the line reads like
            // "panel: Grid | Welcome | Next", the view's type followed by each text in tree order.
            FrameworkElement view = application.Panel == null ? null : application.Panel.ControlRootVisual;
            Console.WriteLine("panel: " + (view == null ? "(none)" : view.GetType().Name + string.Concat(Texts(view).Select(t => " | " + t))));
        }

        private static string[] Texts(UIElement element)
        {
            // Only TextBlock texts are collected, blank ones skipped; the walk descends through a
            // UserControl's Content and a Panel's Children, while any other element, a Button
            // included, contributes nothing.
            var text = element as TextBlock;
            var control = element as UserControl;
            var panel = element as Panel;
            if (text != null)
            {
                return string.IsNullOrWhiteSpace(text.Text) ? new string[0] : new[] { text.Text };
            }

            return (control != null ? new[] { control.Content } : panel != null ? panel.Children.ToArray() : new UIElement[0])
                .Where(e => e != null).SelectMany(Texts).ToArray();
        }
    }
}

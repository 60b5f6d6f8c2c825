// Stand-in for Silverlight's System.Windows application model, not the real runtime.
// Start is the plug-in's side: it makes the application current and raises Startup.
using System.Collections.Concurrent;
using System.Threading;
using System.Windows.Threading;

namespace System.Windows
{
    public class UIElement { }

    public class FrameworkElement : UIElement
    {
        public string Name { get; set; }
    }

    public class StartupEventArgs : EventArgs { }

    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    public class Application
    {
        public static Application Current { get; private set; }
        public UIElement RootVisual { get; set; }
        public event StartupEventHandler Startup;

        public static void Start(Application application)
        {
            Current = application;
            application.Startup?.Invoke(application, new StartupEventArgs());
        }
    }

    public class Deployment
    {
        public static Deployment Current { get; } = new Deployment();
        public Dispatcher Dispatcher { get; } = new Dispatcher();
    }
}

namespace System.Windows.Threading
{
    // Runs each action later, in order, on the one UI thread.
    public class Dispatcher
    {
        readonly BlockingCollection<Action> actions = new BlockingCollection<Action>();

        public Dispatcher()
        {
            new Thread(() => { foreach (Action action in actions.GetConsumingEnumerable()) action(); }) { IsBackground = true, Name = "UI" }.Start();
        }

        public void BeginInvoke(Action action) { actions.Add(action); }
    }
}

using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Text.Json;
using System.Windows;

namespace MelrerexAppFramework
{
    /// <summary>
    /// The window shell every app stands on: a header, a left navigation with one button per
    /// module, the content area that shows the current module, an activity log and a status bar.
    /// The activity log is kept as a JSON list of lines in the app's data file, so entries from
    /// earlier sessions show again at start.
    /// </summary>
    public class DetailedMelrerexWindow : System.Windows.Window
    {
        private readonly System.Windows.Controls.ScrollViewer _contentArea;
        private readonly System.Windows.Controls.TextBlock _statusText;
        private readonly System.Windows.Controls.ListBox _logList;
        /// <summary>
        /// The activity log: the log panel shows this list and the data file stores it.
        /// </summary>
        private readonly ObservableCollection<string> _logLines;
        private readonly string _dataFilePath;

        /// <summary>
        /// The brush for the app's accent colour. It is set before any module view is built, since
        /// the views use it for their headings and buttons.
        /// </summary>
        protected System.Windows.Media.Brush AccentBrush { get; }

        public DetailedMelrerexWindow(MelrerexAppDefinition definition)
        {
            AccentBrush = ShellBrush(definition.AccentColor);
            Title = $"{definition.AppName} {definition.AppVersion} - {definition.Title}";
            // Wide enough for the viewer's two fixed side columns beside its editor column.
            Width = 1400;
            Height = 900;
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            // The module views draw white text on dark cards, so the shell is dark too.
            Background = ShellBrush("#0B1120");

            _dataFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), definition.AppName, definition.DataFileName);
            // A missing file means nothing was logged yet.
            _logLines = File.Exists(_dataFilePath)
                ? JsonSerializer.Deserialize<ObservableCollection<string>>(File.ReadAllText(_dataFilePath)) ?? new ObservableCollection<string>()
                : new ObservableCollection<string>();

            System.Windows.Controls.DockPanel root = new System.Windows.Controls.DockPanel();
            Content = root;

            // Header
            System.Windows.Controls.Border header = AddShellBar(root, System.Windows.Controls.Dock.Top, new Thickness(0, 0, 0, 1), new Thickness(24, 16, 24, 16));

            System.Windows.Controls.StackPanel headerSp = new System.Windows.Controls.StackPanel();
            header.Child = headerSp;
            headerSp.Children.Add(new System.Windows.Controls.TextBlock
            {
                Text = definition.Brand,
                Foreground = AccentBrush,
                FontSize = 13,
                FontWeight = System.Windows.FontWeights.Bold
            });
            headerSp.Children.Add(new System.Windows.Controls.TextBlock
            {
                Text = definition.Title,
                Foreground = System.Windows.Media.Brushes.White,
                FontSize = 24,
                FontWeight = System.Windows.FontWeights.Bold,
                Margin = new Thickness(0, 4, 0, 2)
            });
            headerSp.Children.Add(new System.Windows.Controls.TextBlock
            {
                Text = definition.Subtitle,
                Foreground = ShellBrush("#94A3B8")
            });

            // Status bar, docked first at the bottom so the activity log sits above it.
            System.Windows.Controls.Border statusBar = AddShellBar(root, System.Windows.Controls.Dock.Bottom, new Thickness(0, 1, 0, 0), new Thickness(24, 6, 24, 6));

            _statusText = new System.Windows.Controls.TextBlock
            {
                Text = "Hazır",
                Foreground = ShellBrush("#94A3B8")
            };
            statusBar.Child = _statusText;

            // Activity log
            System.Windows.Controls.Border logPanel = AddShellBar(root, System.Windows.Controls.Dock.Bottom, new Thickness(0, 1, 0, 0), new Thickness(24, 10, 24, 10));

            System.Windows.Controls.StackPanel logSp = new System.Windows.Controls.StackPanel();
            logPanel.Child = logSp;
            logSp.Children.Add(new System.Windows.Controls.TextBlock
            {
                Text = "ETKİNLİK GÜNLÜĞÜ",
                Foreground = System.Windows.Media.Brushes.LightGray,
                FontWeight = System.Windows.FontWeights.Bold,
                Margin = new Thickness(0, 0, 0, 6)
            });
            _logList = new System.Windows.Controls.ListBox
            {
                Height = 110,
                Background = ShellBrush("#0F172A"),
                BorderBrush = ShellBrush("#1E293B"),
                Foreground = System.Windows.Media.Brushes.LightGray,
                ItemsSource = _logLines
            };
            logSp.Children.Add(_logList);

            // Navigation
            System.Windows.Controls.StackPanel nav = new System.Windows.Controls.StackPanel
            {
                Width = 220,
                Background = ShellBrush("#111827")
            };
            System.Windows.Controls.DockPanel.SetDock(nav, System.Windows.Controls.Dock.Left);
            root.Children.Add(nav);

            nav.Children.Add(new System.Windows.Controls.TextBlock
            {
                Text = "MODÜLLER",
                Foreground = System.Windows.Media.Brushes.LightGray,
                FontWeight = System.Windows.FontWeights.Bold,
                Margin = new Thickness(16, 16, 16, 8)
            });
            foreach (MelrerexModuleDefinition module in definition.Modules)
            {
                System.Windows.Controls.Button navBtn = new System.Windows.Controls.Button
                {
                    Content = module.Title,
                    Height = 40,
                    Margin = new Thickness(12, 0, 12, 6),
                    FontWeight = System.Windows.FontWeights.SemiBold,
                    Background = ShellBrush("#1E293B"),
                    Foreground = System.Windows.Media.Brushes.White,
                    BorderThickness = new Thickness(0)
                };
                navBtn.Click += (s, e) => ShowModule(module);
                nav.Children.Add(navBtn);
            }

            // Content area: vertical scrolling only, so the module's star-width grid columns get
            // the window's width instead of an unbounded one.
            _contentArea = new System.Windows.Controls.ScrollViewer
            {
                VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Disabled,
                Padding = new Thickness(24)
            };
            root.Children.Add(_contentArea);

            if (definition.Modules.Count > 0)
            {
                ShowModule(definition.Modules[0]);
            }
        }

        /// <summary>
        /// Builds the module's heading and a new view panel each time, so a view always reflects
        /// the app's current state rather than the controls of an earlier visit.
        /// </summary>
        private void ShowModule(MelrerexModuleDefinition module)
        {
            System.Windows.Controls.StackPanel page = new System.Windows.Controls.StackPanel();
            page.Children.Add(new System.Windows.Controls.TextBlock
            {
                Text = module.Title,
                Foreground = AccentBrush,
                FontSize = 14,
                FontWeight = System.Windows.FontWeights.Bold
            });
            page.Children.Add(new System.Windows.Controls.TextBlock
            {
                Text = module.Subtitle,
                Foreground = System.Windows.Media.Brushes.White,
                FontSize = 16,
                Margin = new Thickness(0, 2, 0, 2)
            });
            page.Children.Add(new System.Windows.Controls.TextBlock
            {
                Text = module.WorkflowHint,
                Foreground = ShellBrush("#94A3B8"),
                TextWrapping = System.Windows.TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 18)
            });

            System.Windows.Controls.StackPanel panel = new System.Windows.Controls.StackPanel();
            page.Children.Add(panel);
            module.CustomViewBuilder?.Invoke(panel, this);
            _contentArea.Content = page;
            _contentArea.ScrollToTop();
        }

        protected void SetStatusText(string text)
        {
            _statusText.Text = text;
        }

        /// <summary>
        /// Adds a timestamped line to the activity log and writes the whole log to the data file.
        /// </summary>
        protected void Log(string message)
        {
            string line = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {message}";
            _logLines.Add(line);
            _logList.ScrollIntoView(line);

            Directory.CreateDirectory(Path.GetDirectoryName(_dataFilePath)!);
            File.WriteAllText(_dataFilePath, JsonSerializer.Serialize(_logLines));
        }

        /// <summary>
        /// The header, the activity log and the status bar share one look; only the edge line
        /// facing the content and the padding differ.
        /// </summary>
        private static System.Windows.Controls.Border AddShellBar(System.Windows.Controls.DockPanel root, System.Windows.Controls.Dock dock, Thickness borderThickness, Thickness padding)
        {
            System.Windows.Controls.Border bar = new System.Windows.Controls.Border
            {
                Background = ShellBrush("#111827"),
                BorderBrush = ShellBrush("#1E293B"),
                BorderThickness = borderThickness,
                Padding = padding
            };
            System.Windows.Controls.DockPanel.SetDock(bar, dock);
            root.Children.Add(bar);
            return bar;
        }

        private static System.Windows.Media.Brush ShellBrush(string hex)
        {
            return (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString(hex)!;
        }
    }
}

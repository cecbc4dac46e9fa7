using System;

namespace PrisaTo
{
    /// <summary>
    /// The start: one WPF application running the real main window. The UI is built in code, so
    /// there is no App.xaml.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            System.Windows.Application app = new System.Windows.Application();
            app.Run(new MainWindow());
        }
    }
}

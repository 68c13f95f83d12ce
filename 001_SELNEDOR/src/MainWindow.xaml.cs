/*
 * Main window of the client, with no system frame: its handlers drag, minimize, maximize or
 * restore, and close it after a Yes/No prompt. The persisted settingcontrol flag gates the Version
 * window across runs. On application exit, the view model's command uploads the behavior log.
 */
using System.Windows;
using System.Windows.Input;
using SELNEDOR.ViewModels;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

namespace SELNEDOR
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // Current_Exit finds the view model through this DataContext; if it were replaced by
            // another type, the log upload would be skipped.
            DataContext = new MainWindowViewModel();
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // Hooked to the application's Exit, not the window's Closing, so the upload also runs
            // after Close_Click calls Shutdown.
            Application.Current.Exit += Current_Exit;
        }

        private void Drag_Click(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so other buttons are ignored.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// settingcontrol lets only one Version window be open at a time: opening it clears the
        /// flag, and closing it (or the main window) sets it again.
        /// </summary>
        private void Version_Click(object sender, RoutedEventArgs e)
        {
            if (Properties.Settings.Default.settingcontrol)
            {
                Views.Version secondForm = new Views.Version();
                secondForm.Owner = this;
                secondForm.Show();
                secondForm.Topmost = true;
                Properties.Settings.Default.settingcontrol = false;
                Properties.Settings.Default.Save();
            }
        }

        private void Min_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void Max_Click(object sender, RoutedEventArgs e)
        {
            if (WindowState == WindowState.Maximized)
                WindowState = WindowState.Normal;
            else
            {
                WindowState = WindowState.Maximized;
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("是否关闭工业互联网边缘云安全防护系统客户端？", "提示", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                // Set and saved before Shutdown, so a Version window that is still open does not
                // leave the flag false for the next run.
                Properties.Settings.Default.settingcontrol = true;
                Properties.Settings.Default.Save();
                Application.Current.Shutdown();
            }
        }

        private void Current_Exit(object sender, ExitEventArgs e)
        {
            // Runs while the view model is still reachable through DataContext.
            if (DataContext is MainWindowViewModel mwvm)
                mwvm.UpLoadBehaviorLogCommand.Execute(null);
        }
    }
}

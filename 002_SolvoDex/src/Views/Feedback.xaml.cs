/*
 * A centered feedback window that can be dragged by its grid; its close button closes it and then
 * restores and saves the shared settingcontrol flag, so the main window can open a secondary
 * window again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SolvoDex.Views
{
    /// <summary>
    /// Feedback.xaml 的交互逻辑
    /// </summary>
    public partial class Feedback : Window
    {

        public Feedback()
        {
            InitializeComponent();
            WindowStartupLocation= WindowStartupLocation.CenterScreen;
        }

        private void Close(object sender, RoutedEventArgs e)
        {
            // With no arguments this calls Window.Close, not this handler.
            Close();
            Properties.Settings.Default.settingcontrol = true;
            Properties.Settings.Default.Save();
        }

        private void MainGrid_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
    }
}

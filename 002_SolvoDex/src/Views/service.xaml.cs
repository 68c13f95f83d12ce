/*
 * Code-behind for a user control that gives its parent window drag, minimize, maximize, back and
 * close actions, backed by a ServiceViewModel. Unlike its sibling views, the constructor also
 * hands the view model this control's Dispatcher and the control itself. The view model can then
 * reach the UI thread and this view.
 */
using SolvoDex.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace SolvoDex.Views
{
    public partial class Service : UserControl
    {
        /// <summary>
        /// Must be assigned by the creator before any window handler runs, since each uses it
        /// without a check.
        /// </summary>
        public MainWindow ParentWindow { get; set; }

        public Service()
        {
            this.InitializeComponent();
            // The dispatcher and service fields are filled only here, right after the view model
            // is created and before it is used.
            DataContext = new ServiceViewModel();
            ((ServiceViewModel)DataContext).dispatcher = Dispatcher;
            ((ServiceViewModel)DataContext).service = this;
        }

        private void Drag_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                ParentWindow.DragMove();
            }
        }

        /// <summary>
        /// Shrinks mainContent's Height to 0 over 150 ms and waits 180 ms so the animation ends
        /// first.
        /// </summary>
        private async void Back_Click(object sender, RoutedEventArgs e)
        {
            ContentControl contentRenderer = ParentWindow.FindName("mainContent") as ContentControl;

            System.Windows.Media.Animation.Storyboard sto = new System.Windows.Media.Animation.Storyboard();
            System.Windows.Media.Animation.DoubleAnimation da = new System.Windows.Media.Animation.DoubleAnimation();
            da.To = 0;
            da.Duration = new System.Windows.Duration(new TimeSpan(0, 0, 0, 0, 150));
            Storyboard.SetTarget(da, contentRenderer);
            Storyboard.SetTargetProperty(da, new PropertyPath("Height"));
            sto.Children.Add(da);
            sto.Begin();

            await Task.Delay(180);
        }

        private void Min_Click(object sender, RoutedEventArgs e)
        {
            ParentWindow.WindowState = WindowState.Minimized;
        }

        private void Max_Click(object sender, RoutedEventArgs e)
        {
            if (ParentWindow.WindowState == WindowState.Maximized)
                ParentWindow.WindowState = WindowState.Normal;
            else
                ParentWindow.WindowState = WindowState.Maximized;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Only on Yes is settingcontrol saved as true, and this happens before the shutdown
            // request.
            MessageBoxResult dia = MessageBox.Show("是否关闭工业互联网边缘云安全防护系统服务器端？", "提示", MessageBoxButton.YesNo, MessageBoxImage.Information);
            if (dia == MessageBoxResult.Yes)
            {
                Properties.Settings.Default.settingcontrol = true;
                Properties.Settings.Default.Save();

                Application.Current.Shutdown();
            }
        }
    }
}

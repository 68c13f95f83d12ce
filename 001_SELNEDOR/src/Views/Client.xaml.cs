/*
 * Code-behind for a control that draws its own title bar and sends drag, back, minimize, maximize
 * and close to the hosting MainWindow held in ParentWindow, with a new ClientViewModel as its data
 * context. Closing follows the same confirm, save and shutdown steps as MainWindow's own close
 * button.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using SELNEDOR.ViewModels;
using UserControl = System.Windows.Controls.UserControl;
using MessageBox = System.Windows.MessageBox;

namespace SELNEDOR.Views
{
    /// <summary>
    /// Client.xaml 的交互逻辑
    /// </summary>
    public partial class Client : UserControl
    {
        /// <summary>
        /// The host must set this before any title-bar button or drag is used.
        /// </summary>
        public MainWindow ParentWindow
        {
            get; set;
        }

        public Client()
        {
            InitializeComponent();
            DataContext = new ClientViewModel();
        }

        private void Drag_Click(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // DragMove is called only while the left button is down, since WPF throws
                // InvalidOperationException when it is called without it.
                ParentWindow.DragMove();
            }
        }

        /// <summary>
        /// Shrinks mainContent's height to 0 over 0.15 s, as IID does.
        /// </summary>
        private async void Back_Click(object sender, RoutedEventArgs e)
        {
            // FindName looks the name up in ParentWindow's scope, and the as cast yields null if
            // that element is not a ContentControl.
            var mainContent = ParentWindow.FindName("mainContent") as ContentControl;
            var sto = new Storyboard();
            var da = new DoubleAnimation();
            // With the default FillBehavior the animation keeps holding Height at 0 after its 0.15
            // s run, so setting Height directly later shows no change until this animation is
            // removed or replaced.
            da.To = 0;
            da.Duration = TimeSpan.FromSeconds(0.15);
            Storyboard.SetTarget(da, mainContent);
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
            // Maximized goes back to Normal; any other state, Minimized included, becomes
            // Maximized.
            if (ParentWindow.WindowState == WindowState.Maximized)
                ParentWindow.WindowState = WindowState.Normal;
            else
            {
                ParentWindow.WindowState = WindowState.Maximized;
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("是否关闭工业互联网边缘云安全防护系统客户端？", "提示", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                Properties.Settings.Default.settingcontrol = true;
                Properties.Settings.Default.Save();
                System.Windows.Application.Current.Shutdown();
            }
        }
    }
}

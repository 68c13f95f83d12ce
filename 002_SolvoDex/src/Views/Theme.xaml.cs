/*
 * Lets the user pick one of three colour themes (blue, yellow, grey) in a draggable window. Each
 * colour handler writes the same set of appearance settings (image paths, hex colours and three
 * radio-button flags) into Properties.Settings.Default and saves them at once. Nothing in this
 * class reads those values back. Closing the window sets and saves the settingcontrol flag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SolvoDex.Views
{
    /// <summary>
    /// Theme.xaml 的交互逻辑
    /// </summary>
    public partial class Theme : Window
    {
        /// <summary>
        /// Read once when the window is constructed; nothing in this class reads it afterwards.
        /// </summary>
        string ver = Properties.Settings.Default.version;
        public Theme()
        {
            InitializeComponent();
            // Set after InitializeComponent and before the window is shown, so it takes effect on
            // the first Show.
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        /// <summary>
        /// This handler takes two arguments, so the argument-free this.Close() call below resolves
        /// to Window.Close rather than calling itself.
        /// </summary>
        private void Close(object sender, RoutedEventArgs e)
        {
            this.Close();
            // Window.Close returns to this method, so the flag is still set and saved after the
            // window starts closing.
            Properties.Settings.Default.settingcontrol = true;
            Properties.Settings.Default.Save();
        }

        private void MainGrid_MouseMove(object sender, MouseEventArgs e)
        {
            // The pressed check matters because DragMove throws InvalidOperationException when the
            // left mouse button is not down.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        /// <summary>
        /// Sets the blue theme by writing every appearance key that the other two handlers also
        /// write, so switching themes overwrites every earlier value.
        /// </summary>
        private void Blue(object sender, RoutedEventArgs e)
        {
            //网关界面背景图片
            Properties.Settings.Default.mainback = "../Assets/Images/mainbackBlue.png";
            //网关界面Logo.png图片
            Properties.Settings.Default.mainlogo = "../Assets/Images/mainlogoBlue.png";
            //字体颜色
            Properties.Settings.Default.fontcolor = "#1C57A0";
            //标题图标
            Properties.Settings.Default.titlelogo = "../Assets/Images/selnedor50.png";
            //标题的背景颜色
            Properties.Settings.Default.titlecolor = "#64BCE0";
            //块状背景颜色
            Properties.Settings.Default.gridcolor  = "#BCE9FC";
            //左上方LOGO图标
            Properties.Settings.Default.childlogo = "../Assets/Images/selnedor50.png";
            //radionbutton单选中状态
            Properties.Settings.Default.radiobutton1 = true;
            // The three radio-button flags are set in every handler so that exactly one is true:
            // blue sets the first, yellow the second, grey the third.
            Properties.Settings.Default.radiobutton2 = false;
            Properties.Settings.Default.radiobutton3 = false;
            //设备鼠标移入背景色
            Properties.Settings.Default.hover = "#64BCDF";
            //listbox移入背景色
            Properties.Settings.Default.listhover = "#E5F3FB";
            //listbox选中背景色
            Properties.Settings.Default.listselected = "#CBE8F6";
            //刷新按钮
            Properties.Settings.Default.refresh = "../Assets/Images/refreshblue.png";
            //设备登陆界面:左上角logo
            Properties.Settings.Default.loginlogo = "../Assets/Images/loginlogo.png";
            // Persists the new values to the user settings store; without Save they would last
            // only for this run.
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Sets the yellow theme with the same keys in the same order as Blue, selecting the second
        /// radio-button flag.
        /// </summary>
        private void Yellow(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.mainback = "../Assets/Images/mainbackYellow.png";
            Properties.Settings.Default.mainlogo = "../Assets/Images/mainlogoYellow.png";
            Properties.Settings.Default.fontcolor = "#58472E";
            Properties.Settings.Default.titlelogo = "../Assets/Images/selnedor50yello.png";
            Properties.Settings.Default.titlecolor = "#E0CEAA";
            Properties.Settings.Default.gridcolor = "#F2E7D1";
            Properties.Settings.Default.childlogo = "../Assets/Images/selnedor50yellow.png";
            Properties.Settings.Default.radiobutton1 = false;
            Properties.Settings.Default.radiobutton2 = true;
            Properties.Settings.Default.radiobutton3 = false;
            Properties.Settings.Default.hover = "#E0CEAA";
            Properties.Settings.Default.listhover = "#FFFAF0";
            Properties.Settings.Default.listselected = "#FFEFD5";
            Properties.Settings.Default.refresh = "../Assets/Images/refreshyello.png";
            Properties.Settings.Default.loginlogo = "../Assets/Images/loginlogoyello.png";
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Sets the grey theme with the same keys as Blue, selecting the third radio-button flag.
        /// </summary>
        private void Grey(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.mainback = "../Assets/Images/mainbackGrey.png";
            Properties.Settings.Default.mainlogo = "../Assets/Images/mainlogoGrey.png";
            Properties.Settings.Default.fontcolor = "#393E3F";
            Properties.Settings.Default.titlelogo = "../Assets/Images/selnedor50grey.png";
            Properties.Settings.Default.titlecolor = "#B8CACE";
            Properties.Settings.Default.gridcolor = "#DFE9EA";
            Properties.Settings.Default.childlogo = "../Assets/Images/selnedor50grey.png";
            Properties.Settings.Default.radiobutton1 = false;
            Properties.Settings.Default.radiobutton2 = false;
            Properties.Settings.Default.radiobutton3 = true;
            Properties.Settings.Default.hover = "#B9CBCF";
            Properties.Settings.Default.listhover = "#F8F8FF";
            Properties.Settings.Default.listselected = "#DCDCDC";
            Properties.Settings.Default.refresh = "../Assets/Images/refreshgrey.png";
            Properties.Settings.Default.loginlogo = "../Assets/Images/loginlogoyello.png";
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Works like MainGrid_MouseMove but is wired to a mouse-button event, so a drag can begin
        /// on the press itself.
        /// </summary>
        private void Drag_Click(object sender, MouseButtonEventArgs e)
        {
            //判断拖动
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
    }
}

/*
 * Code-behind for a user control that gives its parent window drag, minimize, maximize, back and
 * close actions, and hosts start and end date-time picker dialogs. The constructor makes a fresh
 * ICAViewModel the DataContext. Each picker dialog is filled from the view model's Pickers when it
 * opens and writes the chosen value back when it closes with the confirm parameter. A numeric text
 * handler keeps the last valid integer of each TextBox in its Tag.
 */
using SolvoDex.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace SolvoDex.Views
{
    public partial class ICA : UserControl
    {
        /// <summary>
        /// Set by whoever creates this control; every window handler dereferences it unchecked, so
        /// it must be assigned before the user can drag or press a window button.
        /// </summary>
        public MainWindow ParentWindow { get; set; }

        public ICA()
        {
            this.InitializeComponent();
            DataContext = new ICAViewModel();
        }

        private void Drag_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                ParentWindow.DragMove();
            }
        }

        /// <summary>
        /// Shrinks the window's mainContent control to zero height over 150 ms; the 180 ms wait
        /// outlasts the animation by 30 ms before the handler returns.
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
            // On Yes, settingcontrol is saved as true before shutdown is requested, so the value
            // persists; on No nothing changes.
            MessageBoxResult dia = MessageBox.Show("是否关闭工业互联网边缘云安全防护系统服务器端？", "提示", MessageBoxButton.YesNo, MessageBoxImage.Information);
            if (dia == MessageBoxResult.Yes)
            {
                Properties.Settings.Default.settingcontrol = true;
                Properties.Settings.Default.Save();

                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// 开始弹窗中的当前时间选择
        /// </summary>
        public void CombinedDialogOpenedEventHandlerStart(object sender, MaterialDesignThemes.Wpf.DialogOpenedEventArgs eventArgs)
        {
            // The calendar gets the start value cut to midnight, and the clock gets the full
            // value, whose time of day it shows.
            CombinedCalendarStart.SelectedDate = ((ICAViewModel)DataContext).Pickers.Date.Date;
            CombinedClockStart.Time = ((ICAViewModel)DataContext).Pickers.Time;
        }

        /// <summary>
        /// 开始弹窗中点击确认修改当前时间选择
        /// </summary> 
        public void CombinedDialogClosingEventHandlerStart(object sender, MaterialDesignThemes.Wpf.DialogClosingEventArgs eventArgs)
        {
            // Only the string "1" matches, because Equals compares objects; any other parameter or
            // an empty calendar leaves Pickers unchanged.
            if (Equals(eventArgs.Parameter, "1") && CombinedCalendarStart.SelectedDate is DateTime dateTime)
            {
                // The clock's time of day is added as seconds to the chosen day, e.g. 14:30:15
                // adds 52215 s, and both Time and Date receive that one combined value.
                var dateTime1 = dateTime.AddSeconds(CombinedClockStart.Time.TimeOfDay.TotalSeconds);
                ((ICAViewModel)DataContext).Pickers.Time = dateTime1;
                ((ICAViewModel)DataContext).Pickers.Date = dateTime1;
            }
        }

        /// <summary>
        /// 结束弹窗中的当前时间选择
        /// </summary>
        public void CombinedDialogOpenedEventHandlerEnd(object sender, MaterialDesignThemes.Wpf.DialogOpenedEventArgs eventArgs)
        {
            CombinedCalendarEnd.SelectedDate = ((ICAViewModel)DataContext).Pickers.Rq.Date;
            CombinedClockEnd.Time = ((ICAViewModel)DataContext).Pickers.Sj;
        }

        /// <summary>
        /// 结束弹窗中点击确认修改当前时间选择
        /// </summary> 
        public void CombinedDialogClosingEventHandlerEnd(object sender, MaterialDesignThemes.Wpf.DialogClosingEventArgs eventArgs)
        {
            if (Equals(eventArgs.Parameter, "1") && CombinedCalendarEnd.SelectedDate is DateTime dateTime)
            {
                var dateTime1 = dateTime.AddSeconds(CombinedClockEnd.Time.TimeOfDay.TotalSeconds);
                ((ICAViewModel)DataContext).Pickers.Rq = dateTime1;
                ((ICAViewModel)DataContext).Pickers.Sj = dateTime1;
            }
        }

        /// <summary>
        /// 防止输入框中输入空格或符号或字母，只允许输入0~9的数字
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var markTxb = sender as TextBox;
            // Empty text returns early without clearing Tag, so a later rejected input still
            // restores the last number.
            if (markTxb is null || string.IsNullOrEmpty(markTxb.Text))
            {
                return;
            }
            try
            {
                markTxb.Text = markTxb.Text.Trim();
                // Tag holds the last text that parsed as an Int32; letters or values past Int32
                // range throw and land in the catch.
                markTxb.Tag = Convert.ToInt32(markTxb.Text);
            }
            catch
            {
                // Reverts to the last good value, e.g. Tag 12 and input "12a" gives "12"; with no
                // earlier value the box is cleared.
                if (markTxb.Tag != null)
                    markTxb.Text = markTxb.Tag.ToString();
                else
                    markTxb.Text = "";
                markTxb.SelectionStart = markTxb.Text.Length; //光标定位到文本框末尾
            }
        }
    }
}

/*
 * Code-behind for a user control with the same window actions and start and end picker dialogs as
 * its sibling views, backed by a fresh IIDViewModel. Picker dialogs copy Pickers into the calendar
 * and clock on open, and on confirm write the combined day and time back. The control also opens a
 * popup while the pointer is over a log border, and restricts text boxes to integers. It hands
 * work to the view model through two commands. One fires after a confirmed change of a label combo
 * box, and the other fires from the send button.
 */
using SolvoDex.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace SolvoDex.Views
{
    public partial class IID : UserControl
    {
        /// <summary>
        /// Must be set before any window handler runs, since each dereferences it without a check.
        /// </summary>
        public MainWindow ParentWindow { get; set; }

        public IID()
        {
            this.InitializeComponent();
            DataContext = new IIDViewModel();
        }

        private void Drag_Click(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                ParentWindow.DragMove();
            }
        }

        /// <summary>
        /// Animates mainContent's Height to 0 in 150 ms; the 180 ms delay lets the animation end
        /// before the handler completes.
        /// </summary>
        private async void Back_Click(object sender, RoutedEventArgs e)
        {
            ContentControl contentRenderer = ParentWindow.FindName("mainContent") as ContentControl;

            Storyboard sto = new Storyboard();
            System.Windows.Media.Animation.DoubleAnimation da = new System.Windows.Media.Animation.DoubleAnimation();
            da.To = 0;
            da.Duration = new Duration(new TimeSpan(0, 0, 0, 0, 150));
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
            // Saving settingcontrol as true precedes the shutdown request so the stored value
            // survives; choosing No keeps the application running.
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
            // Calendar receives the start value at midnight; the clock reads the time of day from
            // the full Time value.
            CombinedCalendarStart.SelectedDate = ((IIDViewModel)DataContext).Pickers.Date.Date;
            CombinedClockStart.Time = ((IIDViewModel)DataContext).Pickers.Time;
        }

        /// <summary>
        /// 开始弹窗中点击确认修改当前时间选择
        /// </summary>
        public void CombinedDialogClosingEventHandlerStart(object sender, MaterialDesignThemes.Wpf.DialogClosingEventArgs eventArgs)
        {
            // "1" is the confirm parameter; a cancel or an empty calendar skips the update.
            if (Equals(eventArgs.Parameter, "1") && CombinedCalendarStart.SelectedDate != null)
            {
                // Day plus the clock's time of day in seconds, e.g. 08:15:00 adds 29700 s; the
                // result is stored in both Time and Date.
                var dateTime = ((DateTime)CombinedCalendarStart.SelectedDate).AddSeconds(CombinedClockStart.Time.TimeOfDay.TotalSeconds);
                ((IIDViewModel)DataContext).Pickers.Time = dateTime;
                ((IIDViewModel)DataContext).Pickers.Date = dateTime;
            }
        }

        /// <summary>
        /// 结束弹窗中的当前时间选择
        /// </summary>
        public void CombinedDialogOpenedEventHandlerEnd(object sender, MaterialDesignThemes.Wpf.DialogOpenedEventArgs eventArgs)
        {
            // The end dialog pairs Rq with the calendar and Sj with the clock, as Date and Time
            // pair in the start dialog.
            CombinedCalendarEnd.SelectedDate = ((IIDViewModel)DataContext).Pickers.Rq.Date;
            CombinedClockEnd.Time = ((IIDViewModel)DataContext).Pickers.Sj;
        }

        /// <summary>
        /// 结束弹窗中点击确认修改当前时间选择
        /// </summary>
        public void CombinedDialogClosingEventHandlerEnd(object sender, MaterialDesignThemes.Wpf.DialogClosingEventArgs eventArgs)
        {
            if (Equals(eventArgs.Parameter, "1") && CombinedCalendarEnd.SelectedDate is DateTime dateTime)
            {
                var dateTime1 = dateTime.AddSeconds(CombinedClockEnd.Time.TimeOfDay.TotalSeconds);
                ((IIDViewModel)DataContext).Pickers.Rq = dateTime1;
                ((IIDViewModel)DataContext).Pickers.Sj = dateTime1;
            }
        }

        /// <summary>
        /// 针对日志内容的气泡提示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void border_MouseEnter(object sender, MouseEventArgs e)
        {
            // FindName looks pop1 up in the name scope this border belongs to, so the popup opened
            // is the one beside the hovered border.
            Border b = (Border)sender;
            var pop1 = (System.Windows.Controls.Primitives.Popup)b.FindName("pop1");
            pop1.IsOpen = true;
        }

        private void border_MouseLeave(object sender, MouseEventArgs e)
        {
            Border b = (Border)sender;
            var pop1 = (System.Windows.Controls.Primitives.Popup)b.FindName("pop1");
            pop1.IsOpen = false;
        }

        /// <summary>
        /// 防止输入框中输入空格或符号或字母，只允许输入0~9的数字
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var markTxb = sender as TextBox;
            // Empty input returns before Tag is touched, so the previous valid integer is kept.
            if (markTxb is null || string.IsNullOrEmpty(markTxb.Text))
            {
                return;
            }
            try
            {
                markTxb.Text = markTxb.Text.Trim();
                // Tag stores the last value Convert.ToInt32 accepted; non-numeric or out-of-range
                // text throws into the catch.
                markTxb.Tag = Convert.ToInt32(markTxb.Text);
            }
            catch
            {
                // Restores the last accepted number, e.g. Tag 7 and input "7x" gives "7", or
                // clears the box if none was accepted.
                if (markTxb.Tag != null)
                    markTxb.Text = markTxb.Tag.ToString();
                else
                    markTxb.Text = "";
                markTxb.SelectionStart = markTxb.Text.Length; //光标定位到文本框末尾
            }
        }

        /// <summary>
        /// 监听标注下拉菜单的值改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A change with no removed item, such as the first selection, is not a user edit and
            // asks nothing.
            if (e.RemovedItems.Count > 0)
            {
                var combobox = sender as ComboBox;
                if (combobox.SelectedItem != null)
                {
                    // The dialog offers only Yes and No, so one of the two branches below always
                    // runs.
                    MessageBoxResult result = MessageBox.Show("确认要更新标注吗？", "更新提示", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (result == MessageBoxResult.Yes)
                    {
                        var viewModel = DataContext as IIDViewModel;
                        if (viewModel is not null)
                        {
                            // The combo box itself is the command parameter, so the view model
                            // reads the new selection from it.
                            viewModel.RgbzChangedCommand.Execute(combobox);
                        }
                    }
                    else if (result == MessageBoxResult.No)
                    {
                        // Detaching first stops the revert from raising this handler and prompting
                        // again; it is reattached right after.
                        combobox.SelectionChanged -= ComboBox_SelectionChanged;
                        // The revert flips between index 0 and 1, e.g. a move from 0 to 1 that is
                        // declined sets 1 back to 0; this restores the old choice only when the
                        // list holds exactly those two items.
                        if (combobox.SelectedIndex == 0)
                            combobox.SelectedIndex = 1;
                        else
                            combobox.SelectedIndex = 0;
                        combobox.SelectionChanged += ComboBox_SelectionChanged;

                    }
                }
            }
        }

        /// <summary>
        /// 发送事件进入点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Send_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as IIDViewModel;
            if (viewModel is not null)
            {
                // The command runs with a null parameter, so the view model works from its own
                // state.
                viewModel.SendSomethingCommand.Execute(null);
            }
        }
    }
}

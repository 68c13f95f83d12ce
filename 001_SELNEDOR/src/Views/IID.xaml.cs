/*
 * Code-behind for a user control shown inside a MainWindow. It runs the host window's chrome
 * through ParentWindow: dragging, minimizing, toggling maximized, and a confirmed shutdown. It
 * also links dialog pickers, a numeric text box, combo boxes and menu items to an IIDViewModel
 * created in the constructor. Both date-time dialogs follow one pattern: on open they load a
 * calendar and a clock from the view model's Pickers, and on a closing with parameter "1" they
 * merge the chosen day and clock time into one DateTime and write it back. The command handlers
 * pass the sending control itself to view model commands.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using SELNEDOR.Utils;
using SELNEDOR.ViewModels;
using MaterialDesignThemes.Wpf;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using TextBox = System.Windows.Controls.TextBox;
using ComboBox = System.Windows.Controls.ComboBox;
using UserControl = System.Windows.Controls.UserControl;
using MessageBox = System.Windows.MessageBox;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;

namespace SELNEDOR.Views
{
    public partial class IID : UserControl
    {
        /// <summary>
        /// Must be set before any chrome handler runs, since each of them calls into this window
        /// directly.
        /// </summary>
        public MainWindow ParentWindow
        {
            get; set;
        }

        public IID()
        {
            InitializeComponent();
            // The view model is created here. The dialog handlers cast DataContext straight to
            // IIDViewModel, while the command handlers use a type test and do nothing when it is
            // something else.
            DataContext = new IIDViewModel();
        }

        private void Drag_Click(object sender, MouseButtonEventArgs e)
        {
            // DragMove works only while the left button is down, so this check stops other buttons
            // from starting a drag.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                ParentWindow.DragMove();
            }
        }

        private async void Back_Click(object sender, RoutedEventArgs e)
        {
            // Finds the host's mainContent by name and animates its Height to 0 over 0.15 s. The
            // 180 ms await keeps the handler suspended until just after the 150 ms animation has
            // ended.
            var mainContent = ParentWindow.FindName("mainContent") as ContentControl;
            var sto = new Storyboard();
            var da = new DoubleAnimation();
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
            // Maximized goes back to Normal, and any other state, Normal included, becomes
            // maximized.
            if (ParentWindow.WindowState == WindowState.Maximized)
                ParentWindow.WindowState = WindowState.Normal;
            else
            {
                ParentWindow.WindowState = WindowState.Maximized;
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // On Yes, the settingcontrol flag is set and saved before Shutdown, so the value is
            // written before the application exits.
            if (MessageBox.Show("是否关闭工业互联网边缘云安全防护系统客户端？", "提示", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                Properties.Settings.Default.settingcontrol = true;
                Properties.Settings.Default.Save();
                System.Windows.Application.Current.Shutdown();
            }
        }


        public void CombinedDialogOpenedEventHandlerStart(object sender, DialogOpenedEventArgs eventArgs)
        {
            // The calendar gets only the day part of Pickers.Date, and the clock gets
            // Pickers.Time.
            CombinedCalendarStart.SelectedDate =
                ((IIDViewModel)DataContext).Pickers.Date.Date;
            CombinedClockStart.Time =
                ((IIDViewModel)DataContext).Pickers
                .Time;
        }

        public void CombinedDialogClosingEventHandlerStart(object sender, DialogClosingEventArgs eventArgs)
        {
            // Commits only for a close whose parameter is the string "1" and only when a day is
            // selected. Any other close leaves the view model untouched.
            if (Equals(eventArgs.Parameter, "1") && CombinedCalendarStart.SelectedDate != null)
            {
                // Adds the clock's time of day, in seconds, to the selected day. For example, a
                // day at midnight plus 08:30:00 (30600 s) gives 08:30 on that day. Time and Date
                // then hold the same value.
                var dateTime = ((DateTime)CombinedCalendarStart.SelectedDate).AddSeconds(CombinedClockStart.Time.TimeOfDay.TotalSeconds);
                ((IIDViewModel)DataContext).Pickers.Time = dateTime;
                ((IIDViewModel)DataContext).Pickers.Date = dateTime;
            }
        }

        public void CombinedDialogOpenedEventHandlerEnd(object sender, DialogOpenedEventArgs eventArgs)
        {
            // Same pattern as the start dialog, for the end picker: Pickers.Rq supplies the day
            // and Pickers.Sj the clock.
            CombinedCalendarEnd.SelectedDate =
                ((IIDViewModel)DataContext).Pickers.Rq.Date;
            CombinedClockEnd.Time =
                ((IIDViewModel)DataContext).Pickers
                .Sj;
        }


        public void CombinedDialogClosingEventHandlerEnd(object sender, DialogClosingEventArgs eventArgs)
        {
            // Commits on parameter "1" with a selected day and writes the combined value to both
            // Rq and Sj.
            if (Equals(eventArgs.Parameter, "1") && CombinedCalendarEnd.SelectedDate != null)
            {
                var dateTime = ((DateTime)CombinedCalendarEnd.SelectedDate).AddSeconds(CombinedClockEnd.Time.TimeOfDay.TotalSeconds);
                ((IIDViewModel)DataContext).Pickers.Rq = dateTime;
                ((IIDViewModel)DataContext).Pickers.Sj = dateTime;
            }
        }

        private void border_MouseEnter(object sender, MouseEventArgs e)
        {
            Border border = (Border)sender;
            // FindName resolves pop1 in the border's name scope, so the popup shows while the
            // pointer is over the border and hides when it leaves.
            Popup pop1 = (Popup)border.FindName("pop1");
            pop1.IsOpen = true;
        }

        private void border_MouseLeave(object sender, MouseEventArgs e)
        {
            Border border = (Border)sender;
            Popup pop1 = (Popup)border.FindName("pop1");
            pop1.IsOpen = false;
        }


        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            // Empty text returns early, so clearing the box is allowed and Tag keeps the last
            // accepted number.
            if (tb == null || string.IsNullOrEmpty(tb.Text))
            {
                return;
            }

            try
            {
                //剪切板中有非数字时抛出异常
                tb.Text = tb.Text.Trim();
                // Tag holds the last text that parsed as an int. Non-digits throw FormatException
                // and values past the Int32 range throw OverflowException, and both end up in the
                // catch.
                tb.Tag = Convert.ToInt32(tb.Text);
            }
            catch
            {
                // Puts back the last accepted value, or clears the box if no value was ever
                // accepted. For example, typing "12a" after "12" restores "12". The assignment
                // raises TextChanged again, and the restored text parses cleanly on that pass.
                if (tb.Tag == null)
                {
                    tb.Text = "";
                }
                else
                {
                    tb.Text = tb.Tag.ToString();
                }

                // Places the caret after the restored text, so typing continues at the end.
                tb.SelectionStart = tb.Text.Length;
            }
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A change that removed no item, such as the first selection, is not treated as an
            // edit and gets no prompt.
            if (e.RemovedItems.Count != 0)
            {
                ComboBox cb = (ComboBox)sender;
                if (cb.SelectedItem != null)
                {
                    MessageBoxResult result = MessageBox.Show("确认要更新标注吗？", "更新提示", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (result == MessageBoxResult.Yes)
                    {
                        if (this.DataContext is IIDViewModel dataContext)
                        {
                            // The command receives the ComboBox itself, not the selected item.
                            dataContext.SelectionChangedCommand.Execute(cb);
                        }
                    }
                    else
                    {
                        // The handler is detached while reverting, so the change made here does
                        // not prompt again, and is then reattached. The revert flips between
                        // indexes 0 and 1, which puts back the previous choice when the box holds
                        // two items.
                        cb.SelectionChanged -= ComboBox_SelectionChanged;
                        if (cb.SelectedIndex == 0) cb.SelectedIndex = 1;
                        else cb.SelectedIndex = 0;
                        cb.SelectionChanged += ComboBox_SelectionChanged;
                    }
                }
            }
        }

        private void startPort_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = (MenuItem)sender;
            if (this.DataContext is IIDViewModel dataContext)
            {
                // The clicked MenuItem becomes the command parameter.
                dataContext.StartPortCommand.Execute(mi);
            }
        }

        private void closePort_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = (MenuItem)sender;
            if (this.DataContext is IIDViewModel dataContext)
            {
                dataContext.ClosePortCommand.Execute(mi);
            }
        }
    }
}

/*
 * Version dialog that takes the installed version from application settings and compares it with
 * the newest row of the INSGversion table; the user can drag it by its grid. The check reads the
 * version column of the first row ordered by update_time descending. It splits both strings on
 * dots and compares the first three parts in turn, showing the download prompt as soon as a
 * database part is larger, and otherwise an up-to-date message.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using SELNEDOR.Utils;
using MessageBox = System.Windows.MessageBox;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;

namespace SELNEDOR.Views
{
    /// <summary>
    /// Version.xaml 的交互逻辑
    /// </summary>
    public partial class Version
    {
        /// <summary>
        /// Read once, when the window is constructed.
        /// </summary>
        private string ver = Properties.Settings.Default.version;

        public Version()
        {
            InitializeComponent();
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        private void Close(object sender, RoutedEventArgs e)
        {
            // Resolves to the parameterless Window.Close. The settings lines still run afterwards
            // because closing does not end this method.
            this.Close();

            Properties.Settings.Default.settingcontrol = true;
            Properties.Settings.Default.Save();
        }

        private void MainGrid_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove needs the left button down, hence the check.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void Checkversion(object sender, RoutedEventArgs e)
        {
            var sql = "select * from INSGversion order by update_time desc";
            DataTable dt = DBhelp.Getdt(sql);
            // Row 0 is the newest release because of the descending update_time order.
            var db_ver = dt.Rows[0]["version"].ToString();
            string[] verArr = ver.Split('.');
            string[] dbVerArr = db_ver.Split('.');
            // Parts are compared as integers, so "1.10.0" ranks above "1.9.0". Each part has its
            // own Convert.ToInt32 call, and counts only when the parts before it are equal.
            if (Convert.ToInt32(dbVerArr[0]) > Convert.ToInt32(verArr[0]))
            {
                MessageBox.Show("请下载最新版本", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Example: local 1.2.5 against database 1.3.0 has equal first parts and 3 > 2, so the
            // download prompt shows.
            if (Convert.ToInt32(dbVerArr[0]) == Convert.ToInt32(verArr[0]) && Convert.ToInt32(dbVerArr[1]) > Convert.ToInt32(verArr[1]))
            {
                MessageBox.Show("请下载最新版本", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (Convert.ToInt32(dbVerArr[0]) == Convert.ToInt32(verArr[0]) && Convert.ToInt32(dbVerArr[1]) == Convert.ToInt32(verArr[1]) && Convert.ToInt32(dbVerArr[2]) > Convert.ToInt32(verArr[2]))
            {
                MessageBox.Show("请下载最新版本", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Reached when no database part wins at the first point of difference. For example,
            // local 2.0.0 against database 1.9.9 is decided by 2 > 1. Parts after the third are
            // never compared.
            MessageBox.Show("已经是最新版本", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}

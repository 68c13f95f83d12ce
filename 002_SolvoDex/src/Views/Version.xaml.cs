/*
 * Compares the application's stored version setting with the newest version row in the INSGversion
 * table and tells the user whether to download an update. The comparison splits both strings on
 * dots and compares major, minor and patch numbers as integers. Closing the window sets and saves
 * the settingcontrol flag.
 */
using System;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SolvoDex.Views
{
    /// <summary>
    /// Version.xaml 的交互逻辑
    /// </summary>
    public partial class Version : Window
    {
        /// <summary>
        /// Captured when the window is constructed, so the check compares against the version
        /// setting as it was at that moment.
        /// </summary>
        string ver = Properties.Settings.Default.version;
        public Version()
        {
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        private void Close(object sender, RoutedEventArgs e)
        {
            this.Close();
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

        /// <summary>
        /// Runs on demand and reports only through a message box.
        /// </summary>
        private void Checkversion(object sender, RoutedEventArgs e)
        {
            // Sorting by update_time descending puts the most recently updated row first; only
            // that row is used.
            string sqlStr = "select * from INSGversion order by update_time desc";
            var dt = Utils.DBhelp.Getdt(sqlStr);
            // Requires at least one row, because Rows[0] throws on an empty table.
            string vernow = dt.Rows[0]["version"].ToString();
            string[] verarry;
            string[] vernowarry;
            // Each part must parse as an integer. For example, "1.2.3" splits into 1, 2 and 3.
            verarry= ver.Split('.');
            vernowarry= vernow.Split('.');
            // Example: stored "1.2.3" against database "2.0" already differs at major, so the
            // minor and patch parts are never read.
            if(Convert.ToInt32(vernowarry[0]) > Convert.ToInt32(verarry[0]))
            {
                MessageBox.Show("请下载最新版本","提示",MessageBoxButton.OK,MessageBoxImage.Information);
            }
            else
            {
                // Minor is checked only when the majors are equal. Example: stored 1.2.3 and
                // database 1.3.0 give 3 > 2, so the user is told to download.
                if (Convert.ToInt32(vernowarry[0]) == Convert.ToInt32(verarry[0]) && Convert.ToInt32(vernowarry[1]) > Convert.ToInt32(verarry[1]))
                {
                    MessageBox.Show("请下载最新版本", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    // Patch is reached only when major and minor are equal, and then both strings
                    // need a third part.
                    if (Convert.ToInt32(vernowarry[0]) == Convert.ToInt32(verarry[0]) && Convert.ToInt32(vernowarry[1]) == Convert.ToInt32(verarry[1]) && Convert.ToInt32(vernowarry[2]) > Convert.ToInt32(verarry[2]))
                    {
                        MessageBox.Show("请下载最新版本", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        // Reached when the database version is equal or older. Example: 1.2.3
                        // against 1.2.3, or 0.9.9 against 1.2.3.
                        MessageBox.Show("已经是最新版本", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            
        }


    }
}

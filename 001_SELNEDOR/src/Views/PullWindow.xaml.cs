using System;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using MessageBox = System.Windows.MessageBox;

namespace SELNEDOR.Views
{
    /// <summary>
    /// PullWindow.xaml 的交互逻辑：the remote file path(s) and the local save path(s), each
    /// ';'-terminated as PushWindow produces them.
    /// </summary>
    public partial class PullWindow : Window
    {
        private string savePath;
        private string path;
        private string targetId;
        private bool go = false;

        public PullWindow()
        {
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();
        }

        /// <summary>
        /// 本地目录: fills the save paths with the chosen folder joined to the file name of each
        /// remote path entered so far.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            string[] remotes = tb1.Text.Split(';', StringSplitOptions.RemoveEmptyEntries);
            if (remotes.Length == 0)
            {
                MessageBox.Show("请先填写远程路径", "提示");
                return;
            }

            var folderDialog = new OpenFolderDialog
            {
                Title = "请选择保存目录",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)
            };
            if (folderDialog.ShowDialog() != true)
            {
                MessageBox.Show("目录未选择", "提示");
                return;
            }

            string text = "";
            foreach (var remote in remotes)
            {
                text += Path.Combine(folderDialog.FolderName, Path.GetFileName(remote.Trim())) + ";";
            }
            tb2.Text = text;
        }

        /// <summary>
        /// Blocks until the window closes. go is true only after submit; closing any other way
        /// returns false with null outs.
        /// </summary>
        public bool SelectRequest(out string request, out string save, out string targetId)
        {
            this.ShowDialog();
            request = this.path;
            save = this.savePath;
            targetId = this.targetId;
            return go;
        }

        /// <summary>
        /// 提交
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            path = tb1.Text;
            savePath = tb2.Text;
            targetId = tb3.Text;
            go = true;
            this.Close();
        }
    }
}

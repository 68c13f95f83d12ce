/*
 * Modal window that gathers a push request. Picked local files are appended as semicolon-ended
 * full paths to tb1 and as file names to tb2, and tb3 holds the target. A caller uses
 * SelectRequest, which blocks in ShowDialog. The submit button copies the three boxes into fields,
 * sets go and closes the window. SelectRequest then returns true with those values; when the
 * window is closed without submitting, it returns false and the outputs stay null.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using SELNEDOR.Utils;
using Microsoft.Win32;
using TouchSocket.Core;
using MessageBox = System.Windows.MessageBox;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;

namespace SELNEDOR.Views
{
    /// <summary>
    /// PushWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PushWindow : Window
    {
        private string savePath;
        private string path;
        private string targetId;
        /// <summary>
        /// Set only by the submit button, so closing the window any other way makes SelectRequest
        /// report false.
        /// </summary>
        private bool go = false;

        public PushWindow()
        {
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();
        }

        private string[] GetFiles()
        {
            string[] files = null;
            var openFileDialog = new OpenFileDialog
            {
                Title = "请选择文件",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                Multiselect = true
            };
            // ShowDialog returns true only on confirmation; when the dialog is cancelled, files
            // stays null.
            if (openFileDialog.ShowDialog() == true)
                files = openFileDialog.FileNames;
            return files;
        }

        /// <summary>
        /// 本地文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            var files = GetFiles();
            try
            {
                // Cancelling makes files null, so files[0] throws and the catch shows the
                // not-selected message. Each pick appends to the boxes: choosing a.txt and then
                // b.txt leaves tb2 as "a.txt;b.txt;".
                if (!string.IsNullOrEmpty(files[0]))
                {
                    foreach (var file in files)
                    {
                        tb1.Text = tb1.Text + file + ";";
                        tb2.Text = tb2.Text + Path.GetFileName(file) + ";";
                    }
                }
            }
            catch
            {
                MessageBox.Show("文件未选择", "提示");
            }
        }

        public bool SelectRequest(out string path, out string savePath, out string targetId)
        {
            // Blocks until the window closes; the outputs are then read from the fields the submit
            // button filled.
            this.ShowDialog();
            path = this.path;
            savePath = this.savePath;
            targetId = this.targetId;
            return go;
        }

/// <summary>
/// 提交
/// </summary>
/// <param name="sender"></param>
/// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Text is copied as it stands, so path and savePath keep the trailing semicolons added
            // by the file picker.
            path = tb1.Text;
            savePath = tb2.Text;
            targetId = tb3.Text;
            go = true;
            this.Close();
        }
    }
}

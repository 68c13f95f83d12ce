/*
 * Holds the main window's size and its swappable content area. Its commands switch that area
 * between two views, show a placeholder, or upload the behavior log. Each view is created on first
 * use and reused afterwards. Every switch replays a short height animation on the window's
 * mainContent element.
 */
using System;
using System.Windows;
using CommunityToolkit.Mvvm;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using SELNEDOR.Views;
using SELNEDOR.Utils;
using MaterialDesignThemes.Wpf;

namespace SELNEDOR.ViewModels
{
    public partial class MainWindowViewModel : ObservableObject
    {
        /// <summary>
        /// The CommunityToolkit generator turns these fields into WindowHeight, WindowWidth and
        /// MainContent properties that raise change notifications.
        /// </summary>
        [ObservableProperty]
        double windowHeight;
        [ObservableProperty]
        double windowWidth;

        [ObservableProperty]
        ContentControl mainContent = new ContentControl();

        public IID iid;
        public Client client;


        public MainWindowViewModel()
        {
            this.WindowHeight = 680;
            this.WindowWidth = 1100;
        }

        /// <summary>
        /// Generated as CreateIIDCommand; the view keeps its state across switches because the same
        /// instance is put back into MainContent.
        /// </summary>
        [RelayCommand]
        private void CreateIID(MainWindow window)
        {
            if (iid == null)
            {
                iid = new IID();
                iid.ParentWindow = window;
                MainContent = iid;
            }
            else
            {
                MainContent = iid;
            }
            OpenMainContent(window);
        }

        [RelayCommand]
        private void CreateClient(MainWindow window)
        {
            if (client == null)
            {
                client = new Client();
                client.ParentWindow = window;
                MainContent = client;
            }
            else
            {
                MainContent = client;
            }
            OpenMainContent(window);
        }

        [RelayCommand]
        private void CreateMore()
        {
            MessageBox.Show("版本更新ing");
        }


        [RelayCommand]
        private void UpLoadBehaviorLog()
        {
            try
            {
                // Errors during open or execute are caught inside SaveSql, so this message covers
                // only exceptions raised outside those catches.
                BehaviorLogHepler.UploadData();
            }
            catch (Exception)
            {
                MessageBox.Show("用户操作行为上传失败，请检查网络问题！");
            }

        }

        private void OpenMainContent(Window window)
        {
            // This local is the element found in the window by name, not the MainContent property.
            ContentControl mainContent = window.FindName("mainContent") as ContentControl;
            Storyboard storyboard = new Storyboard();
            // With no To value, the animation grows Height from 0 back to the element's base value
            // over 0.15 seconds.
            DoubleAnimation doubleAnimation = new DoubleAnimation()
            {
                From = 0,
                Duration = TimeSpan.FromSeconds(0.15),

            };
            Storyboard.SetTarget(doubleAnimation, mainContent);
            Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath("Height"));

            storyboard.Children.Add(doubleAnimation);
            storyboard.Begin();
        }
    }
}

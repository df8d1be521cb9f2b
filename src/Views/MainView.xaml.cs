/*
 * Code-behind for the main menu window. It pins the window to the top-right corner of the primary
 * screen when created, and again whenever its DPI, size or state changes. It also starts the
 * scheduled task for users whose role id is above 1.
 */
using EvlaNia.Helpers;
using EvlaNia.Services;
using System;
using System.Windows;
using System.Windows.Controls;

namespace EvlaNia.Views
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : Window
    {
        public MainView()
        {
            InitializeComponent();
            CreateScheduleJob();

            SetFormPosition();
        }

        public async void CreateScheduleJob()
        {
            // Runs only if a user is already stored in StaticData when the window is constructed,
            // and role ids of 1 or below skip it. Being async void, it returns to the constructor
            // at its first await without being awaited.
            if (Data.StaticData.User != null && Data.StaticData.User.RoleId > 1)
            {
                TaskSchedulerHelper taskScheduler = new TaskSchedulerHelper();
                await taskScheduler.Execute();
            }
        }
        
        private void Window_DpiChanged(object sender, DpiChangedEventArgs e)
        {
            SetFormPosition();
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetFormPosition();
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            SetFormPosition();
        }

        public void SetFormPosition()
        {
            // Screen bounds are in physical pixels but Left is in device-independent units, so the
            // width is divided by the DPI scale. For example, a 1920-pixel screen at scale 1.5
            // gives 1280, and a 300-wide window gets Left 980.
            var scale = Microsoft.VisualStudio.Utilities.DpiAwareness.GetDpiXScale(this);
            double ScreenWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width / scale;
            double FormWidth = this.Width;

            this.Top = 0;
            this.Left = ScreenWidth - FormWidth;
        }

    }
}

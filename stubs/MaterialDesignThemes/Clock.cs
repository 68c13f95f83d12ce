// Stands in for MaterialDesignThemes (not served here); written for this project.
using System;
using System.Windows;
using System.Windows.Controls;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// Picks a time of day with three drop-downs (hours 00-23, minutes, seconds) from the template
    /// in Themes/Generic.xaml. Changing one keeps the date part of Time. Hours are always shown
    /// 00-23; Is24Hours is kept only so XAML can set it.
    /// </summary>
    [TemplatePart(Name = HoursPartName, Type = typeof(ComboBox))]
    [TemplatePart(Name = MinutesPartName, Type = typeof(ComboBox))]
    [TemplatePart(Name = SecondsPartName, Type = typeof(ComboBox))]
    public class Clock : Control
    {
        private const string HoursPartName = "PART_Hours";
        private const string MinutesPartName = "PART_Minutes";
        private const string SecondsPartName = "PART_Seconds";

        public static readonly DependencyProperty TimeProperty = DependencyProperty.Register(
            nameof(Time), typeof(DateTime), typeof(Clock),
            new FrameworkPropertyMetadata(DateTime.MinValue, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTimeChanged));

        public static readonly DependencyProperty Is24HoursProperty = DependencyProperty.Register(
            nameof(Is24Hours), typeof(bool), typeof(Clock), new FrameworkPropertyMetadata(false));

        private ComboBox _hours;
        private ComboBox _minutes;
        private ComboBox _seconds;
        private bool _syncing;

        static Clock()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Clock), new FrameworkPropertyMetadata(typeof(Clock)));
        }

        public Clock()
        {
            // A binding or a value set later replaces this.
            SetCurrentValue(TimeProperty, DateTime.Now);
        }

        public DateTime Time
        {
            get => (DateTime)GetValue(TimeProperty);
            set => SetValue(TimeProperty, value);
        }

        public bool Is24Hours
        {
            get => (bool)GetValue(Is24HoursProperty);
            set => SetValue(Is24HoursProperty, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _hours = Hook(_hours, HoursPartName, 24);
            _minutes = Hook(_minutes, MinutesPartName, 60);
            _seconds = Hook(_seconds, SecondsPartName, 60);
            ShowTime();
        }

        private ComboBox Hook(ComboBox old, string name, int count)
        {
            if (old != null)
            {
                old.SelectionChanged -= OnPartSelectionChanged;
            }

            var box = GetTemplateChild(name) as ComboBox;
            if (box != null)
            {
                // Item i is the text of the number i, so SelectedIndex is the value.
                box.Items.Clear();
                for (int i = 0; i < count; i++)
                {
                    box.Items.Add(i.ToString("00"));
                }

                box.SelectionChanged += OnPartSelectionChanged;
            }

            return box;
        }

        private static void OnTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Clock)d).ShowTime();
        }

        private void ShowTime()
        {
            if (_hours == null || _minutes == null || _seconds == null)
            {
                return;
            }

            _syncing = true;
            try
            {
                DateTime time = Time;
                _hours.SelectedIndex = time.Hour;
                _minutes.SelectedIndex = time.Minute;
                _seconds.SelectedIndex = time.Second;
            }
            finally
            {
                _syncing = false;
            }
        }

        private void OnPartSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The drop-downs' own events must not reach a parent Selector as if they were its own.
            e.Handled = true;
            if (_syncing || _hours == null || _minutes == null || _seconds == null
                || _hours.SelectedIndex < 0 || _minutes.SelectedIndex < 0 || _seconds.SelectedIndex < 0)
            {
                return;
            }

            DateTime time = Time;
            SetCurrentValue(TimeProperty, time.Date.Add(new TimeSpan(_hours.SelectedIndex, _minutes.SelectedIndex, _seconds.SelectedIndex)));
        }
    }
}

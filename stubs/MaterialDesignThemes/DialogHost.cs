// Stands in for MaterialDesignThemes (not served here); written for this project.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace MaterialDesignThemes.Wpf
{
    public delegate void DialogOpenedEventHandler(object sender, DialogOpenedEventArgs eventArgs);

    public delegate void DialogClosingEventHandler(object sender, DialogClosingEventArgs eventArgs);

    public class DialogOpenedEventArgs : EventArgs
    {
    }

    public class DialogClosingEventArgs : EventArgs
    {
        public DialogClosingEventArgs(object parameter)
        {
            Parameter = parameter;
        }

        /// <summary>The CommandParameter of the CloseDialogCommand that closes the dialog.</summary>
        public object Parameter { get; }
    }

    /// <summary>
    /// Shows its Content; OpenDialogCommand shows DialogContent in a popup centred over the window,
    /// CloseDialogCommand raises DialogClosing with the command parameter and hides it again.
    /// The template (Themes/Generic.xaml) puts DialogContent in a Popup named PART_Popup inside
    /// this control, so commands raised from the dialog's buttons bubble up to this host.
    /// </summary>
    [TemplatePart(Name = PopupPartName, Type = typeof(Popup))]
    public class DialogHost : ContentControl
    {
        private const string PopupPartName = "PART_Popup";

        public static readonly RoutedCommand OpenDialogCommand = new RoutedCommand("OpenDialog", typeof(DialogHost));

        public static readonly RoutedCommand CloseDialogCommand = new RoutedCommand("CloseDialog", typeof(DialogHost));

        public static readonly DependencyProperty DialogContentProperty = DependencyProperty.Register(
            nameof(DialogContent), typeof(object), typeof(DialogHost),
            new FrameworkPropertyMetadata(null, OnDialogContentChanged));

        private Popup _popup;
        private bool _isOpen;

        static DialogHost()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogHost), new FrameworkPropertyMetadata(typeof(DialogHost)));
        }

        public DialogHost()
        {
            CommandBindings.Add(new CommandBinding(OpenDialogCommand, OnOpenExecuted, OnCanExecute));
            CommandBindings.Add(new CommandBinding(CloseDialogCommand, OnCloseExecuted, OnCanExecute));

            // A WPF Calendar keeps the mouse captured after a day is clicked, which would swallow
            // the next click (e.g. on the dialog's confirm button); let go of it on mouse up.
            AddHandler(PreviewMouseUpEvent, new MouseButtonEventHandler((s, e) =>
            {
                if (Mouse.Captured is CalendarItem)
                {
                    Mouse.Capture(null);
                }
            }));

            // A host leaving the window (e.g. the view is swapped) takes its open popup with it.
            Unloaded += (s, e) =>
            {
                _isOpen = false;
                if (_popup != null)
                {
                    _popup.IsOpen = false;
                }
            };
        }

        public event DialogOpenedEventHandler DialogOpened;

        public event DialogClosingEventHandler DialogClosing;

        public object DialogContent
        {
            get => GetValue(DialogContentProperty);
            set => SetValue(DialogContentProperty, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _popup = GetTemplateChild(PopupPartName) as Popup;
            if (_popup != null)
            {
                _popup.IsOpen = _isOpen;
            }
        }

        // DialogContent is a logical child of the host (like Content), so names, resources and
        // DataContext reach it; visually it sits in the template's popup.
        protected override IEnumerator LogicalChildren
        {
            get
            {
                var children = new List<object>();
                IEnumerator baseChildren = base.LogicalChildren;
                if (baseChildren != null)
                {
                    while (baseChildren.MoveNext())
                    {
                        children.Add(baseChildren.Current);
                    }
                }

                if (DialogContent != null)
                {
                    children.Add(DialogContent);
                }

                return children.GetEnumerator();
            }
        }

        private static void OnDialogContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var host = (DialogHost)d;
            if (e.OldValue != null)
            {
                host.RemoveLogicalChild(e.OldValue);
            }

            if (e.NewValue != null)
            {
                host.AddLogicalChild(e.NewValue);
            }
        }

        private static void OnCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void OnOpenExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            if (_isOpen)
            {
                return;
            }

            _isOpen = true;
            ApplyTemplate();
            if (_popup != null)
            {
                _popup.PlacementTarget = Window.GetWindow(this) ?? (UIElement)this;
                _popup.IsOpen = true;
            }

            // The dialog's buttons were not in a window until now; have them ask CanExecute again.
            CommandManager.InvalidateRequerySuggested();
            DialogOpened?.Invoke(this, new DialogOpenedEventArgs());
        }

        private void OnCloseExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            if (!_isOpen)
            {
                return;
            }

            DialogClosing?.Invoke(this, new DialogClosingEventArgs(e.Parameter));
            _isOpen = false;
            if (_popup != null)
            {
                _popup.IsOpen = false;
            }
        }
    }
}

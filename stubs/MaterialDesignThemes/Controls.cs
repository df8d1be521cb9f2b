/*
 * Stand-in for the MaterialDesignThemes library (not served here): the few pieces the client's
 * XAML and code use, under the library's xmlns. DialogHost shows a dialog over its content and
 * hands back the value it is closed with; Card is a padded panel; PackIconKind names the icons the
 * client switches between.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    public enum PackIconKind
    {
        WindowMaximize,
        WindowRestore
    }

    public class Card : ContentControl
    {
        public Card()
        {
            Padding = new Thickness(8);
            Background = Brushes.WhiteSmoke;
        }
    }

    /// <summary>
    /// Lays its content out as usual; while IsOpen, DialogContent is shown centred above it on a
    /// dimmed layer. CloseDialogCommand, raised from inside the dialog, closes it with the
    /// command's parameter as the result; setting IsOpen to false closes it with null.
    /// </summary>
    public class DialogHost : ContentControl
    {
        public static readonly RoutedCommand CloseDialogCommand = new RoutedCommand();

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            nameof(IsOpen), typeof(bool), typeof(DialogHost), new PropertyMetadata(false, (d, e) => ((DialogHost)d).OnIsOpenChanged((bool)e.NewValue)));

        public static readonly DependencyProperty DialogContentProperty = DependencyProperty.Register(
            nameof(DialogContent), typeof(object), typeof(DialogHost));

        private static readonly List<DialogHost> loadedHosts = new List<DialogHost>();
        private TaskCompletionSource<object> pending;
        private object closeResult;

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public object DialogContent
        {
            get => GetValue(DialogContentProperty);
            set => SetValue(DialogContentProperty, value);
        }

        public DialogHost()
        {
            Template = BuildTemplate();
            CommandBindings.Add(new CommandBinding(CloseDialogCommand, (s, e) =>
            {
                closeResult = e.Parameter;
                IsOpen = false;
            }));
            Loaded += (s, e) => loadedHosts.Add(this);
            Unloaded += (s, e) => loadedHosts.Remove(this);
        }

        /// <summary>
        /// Opens the one loaded host with the given content and completes with the value the
        /// dialog is closed with.
        /// </summary>
        public static Task<object> Show(object content)
        {
            var host = loadedHosts.LastOrDefault() ?? throw new InvalidOperationException("No loaded DialogHost.");
            host.pending?.TrySetResult(null);
            host.pending = new TaskCompletionSource<object>();
            var task = host.pending.Task;
            host.DialogContent = content;
            host.closeResult = null;
            host.IsOpen = true;
            return task;
        }

        private void OnIsOpenChanged(bool open)
        {
            if (open) return;
            var finished = pending;
            pending = null;
            DialogContent = null;
            finished?.TrySetResult(closeResult);
        }

        private static ControlTemplate BuildTemplate()
        {
            var root = new FrameworkElementFactory(typeof(Grid));
            root.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));

            var layer = new FrameworkElementFactory(typeof(Grid));
            layer.SetValue(Panel.BackgroundProperty, new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)));
            layer.SetBinding(UIElement.VisibilityProperty, new Binding(nameof(IsOpen))
            {
                RelativeSource = RelativeSource.TemplatedParent,
                Converter = new BooleanToVisibilityConverter()
            });
            var frame = new FrameworkElementFactory(typeof(Border));
            frame.SetValue(Border.BackgroundProperty, Brushes.White);
            frame.SetValue(Border.PaddingProperty, new Thickness(16));
            frame.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            frame.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            var dialog = new FrameworkElementFactory(typeof(ContentPresenter));
            dialog.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(DialogContent)) { RelativeSource = RelativeSource.TemplatedParent });
            frame.AppendChild(dialog);
            layer.AppendChild(frame);
            root.AppendChild(layer);

            return new ControlTemplate(typeof(DialogHost)) { VisualTree = root };
        }
    }
}

// Stand-in for MaterialDesignThemes (not served): a Snackbar that shows the last message queued on its MessageQueue.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    public class SnackbarMessageQueue
    {
        public event Action<object> Queued;

        /// <summary>
        /// Content is handed straight to the Snackbar with no queueing or display time, unlike
        /// MaterialDesign's queue, which shows messages one after another, each for a while.
        /// </summary>
        public void Enqueue(object content) => Queued?.Invoke(content);
    }

    /// <summary>{materialDesign:MessageQueue} in XAML: a new queue.</summary>
    public class MessageQueueExtension : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider) => new SnackbarMessageQueue();
    }

    public class Snackbar : ContentControl
    {
        public static readonly DependencyProperty MessageQueueProperty = DependencyProperty.Register(
            nameof(MessageQueue), typeof(SnackbarMessageQueue), typeof(Snackbar),
            new PropertyMetadata(null, (d, e) =>
            {
                if (e.NewValue is SnackbarMessageQueue queue)
                    queue.Queued += content => ((Snackbar)d).Content = content;
            }));

        public SnackbarMessageQueue MessageQueue
        {
            get => (SnackbarMessageQueue)GetValue(MessageQueueProperty);
            set => SetValue(MessageQueueProperty, value);
        }
    }
}

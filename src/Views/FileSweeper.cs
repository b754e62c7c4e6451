/*
 * While monitoring is on, a two-second poll moves files with the listed extensions from a source
 * folder into a destination folder. The start/stop button toggles both the shared timer and the
 * running flag. Each tick marshals onto the UI thread, where it reads the text boxes and does the
 * moves. Every outcome appears in the status text with a brief colored flash.
 */
using System;
using System.IO;
using System.Windows;
using System.Linq;
using System.Timers;
using System.Windows.Media;
using System.Windows.Controls;
using Timer = System.Timers.Timer;

namespace BrilaNor.Views
{
    public partial class FileSweeper : Window
    {
        private Timer _timer;
        /// <summary>
        /// Decides whether the button runs Start or Stop next; the button caption is kept in step
        /// with it.
        /// </summary>
        private bool _isRunning;

        public FileSweeper()
        {
            InitializeComponent();

            var userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            SourceFolderTextBox.Text = Path.Combine(userProfile, "Downloads");

            _timer = new Timer(2000); // 2 seconds interval
            // Elapsed fires on a thread-pool thread rather than the UI thread, which is why the
            // handler wraps its work in Dispatcher.Invoke.
            _timer.Elapsed += Timer_Elapsed;
            // Selecting another view discards this one, so its monitoring stops with it.
            ((FrameworkElement)Content).Unloaded += (s, e) => Stop();
        }

        private void StartStopButton_Click(object sender, RoutedEventArgs e)
        {
            if (_isRunning)
            {
                Stop();
            }
            else
            {
                Start();
            }
        }

        private void Start()
        {
            _isRunning = true;
            StartStopButton.Content = "Stop";
            _timer.Start();
            StatusTextBlock.Text = "Monitoring started...";
        }

        private void Stop()
        {
            _isRunning = false;
            StartStopButton.Content = "Start";
            _timer.Stop();
            StatusTextBlock.Text = "Monitoring stopped.";
        }

        private void Timer_Elapsed(object? sender, ElapsedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                // With no destination, Path.Combine leaves a bare file name, which would move the
                // file into the working directory, so nothing moves until one is given.
                if (string.IsNullOrWhiteSpace(DestinationFolderTextBox.Text))
                {
                    FlashStatus("Please choose a destination folder.", Colors.Red);
                    return;
                }

                // Commas and spaces both separate entries, so ".pdf, .zip" yields .pdf and .zip,
                // each searched as *.pdf and so on; an entry without a dot, such as pdf, matches
                // any name ending in pdf.
                var extensions = FileExtensionsTextBox.Text
                    .Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(ext => ext.Trim());

                foreach (var extension in extensions)
                {
                    var files = Directory.GetFiles(SourceFolderTextBox.Text, "*" + extension);

                    foreach (var file in files)
                    {
                        try
                        {
                            var destinationFile = Path.Combine(DestinationFolderTextBox.Text, Path.GetFileName(file));
                            // Files keep their names in the destination. File.Move throws if a
                            // file of that name already exists there, and that failure is reported
                            // for the one file without stopping the rest.
                            File.Move(file, destinationFile);
                            FlashStatus("Successfully moved " + file, Colors.Green);
                        }
                        catch (System.Exception ex)
                        {
                            FlashStatus($"Failed to move {file}: {ex.Message}", Colors.Red);
                        }
                    }
                }
            });
        }

        private void FlashStatus(string message, Color color)
        {
            StatusTextBlock.Text = message;
            StatusTextBlock.Background = new SolidColorBrush(color);

            // Clear the background after 500 ms
            var flashTimer = new Timer(500);
            // Each call gets its own 500 ms timer, which stops itself after its first tick, so the
            // background is cleared only once.
            flashTimer.Elapsed += (s, e) =>
            {
                Dispatcher.Invoke(() => StatusTextBlock.Background = Brushes.Transparent);
                flashTimer.Stop();
            };
            flashTimer.Start();
        }
    }
}

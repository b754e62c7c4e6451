/*
 * Cuts one video file between a start time and an optional end time with ffmpeg, writing a copy
 * with a _trimmed suffix beside the source. The trim button reads the three text boxes and turns
 * hours-minutes-seconds shorthand into seconds. It then hands these to TrimVideo, which formats
 * them as hh:mm:ss, runs ffmpeg without blocking the window, and reports either success or
 * ffmpeg's error output in the same text block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using Microsoft.Win32;

namespace BrilaNor.Views
{
    public partial class VideoTrimmer : Window
    {
        public VideoTrimmer()
        {
            InitializeComponent();
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog
            {
                Filter = "Video Files (*.mp4;*.webm)|*.mp4;*.webm|All Files (*.*)|*.*"
            };
            // ShowDialog returns a nullable bool, so comparing with true treats a cancelled or
            // closed dialog as no choice.
            if (openFileDialog.ShowDialog() == true)
            {
                InputFileNameTextBox.Text = openFileDialog.FileName;
            }
        }

        private void TrimVideoButton_Click(object sender, RoutedEventArgs e)
        {
            string inputFile = InputFileNameTextBox.Text;
            string startTimeInput = StartTimeTextBox.Text;
            string endTimeInput = EndTimeTextBox.Text;

            // Check if input file exists
            if (!File.Exists(inputFile))
            {
                OutputTextBlock.Text = "Video file not found. Supported formats: mp4, webm";
                return;
            }

            int startTime = ParseTimeInput(startTimeInput);
            // An empty start box parses to 0, the start of the file. An empty end box becomes
            // null, so no end time is passed and the trim runs to the end.
            int? endTime = string.IsNullOrEmpty(endTimeInput) ? null : ParseTimeInput(endTimeInput);

            string directory = Path.GetDirectoryName(inputFile);
            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(inputFile);
            string extension = Path.GetExtension(inputFile);
            // For example, C:\v\clip.mp4 gives C:\v\clip_trimmed.mp4; keeping the extension lets
            // ffmpeg pick the same container.
            string outputFile = Path.Combine(directory, $"{fileNameWithoutExtension}_trimmed{extension}");

            // TrimVideo is async void, so this handler returns at its first await and the window
            // stays responsive while ffmpeg runs.
            TrimVideo(inputFile, outputFile, startTime, endTime);
        }

        private int ParseTimeInput(string timeInput)
        {
            // All three groups are optional, and Regex.Match returns the first match, even an
            // empty one. "1h2m3s" gives 3723, "2m30s" gives 150 and "45s" gives 45. A bare "90"
            // with no unit matches as empty at position 0 and gives 0.
            string pattern = @"(?:(\d+)h)?(?:(\d+)m)?(?:(\d+)s)?";
            Match match = Regex.Match(timeInput, pattern);

            int hours = match.Groups[1].Success ? int.Parse(match.Groups[1].Value) : 0;
            int minutes = match.Groups[2].Success ? int.Parse(match.Groups[2].Value) : 0;
            int seconds = match.Groups[3].Success ? int.Parse(match.Groups[3].Value) : 0;

            return (hours * 3600) + (minutes * 60) + seconds;
        }

        private string FormatTimeInput(int timeInSeconds)
        {
            TimeSpan timeSpan = TimeSpan.FromSeconds(timeInSeconds);
            // The total hours are written, days included, so 90000 seconds formats as 25:00:00
            // and 3723 as 01:02:03.
            return $@"{(int)timeSpan.TotalHours:00}:{timeSpan:mm\:ss}";
        }

        private async void TrimVideo(string inputFile, string outputFile, int startTime, int? endTime)
        {
            string start = FormatTimeInput(startTime);
            string end = endTime.HasValue ? FormatTimeInput(endTime.Value) : null;

            // -ss comes after -i, so it acts as an output option: ffmpeg decodes from the start
            // and discards frames up to the start time, and -to is measured on the input timeline.
            // -y overwrites the output of an earlier trim, since ffmpeg gets no input to answer
            // its own prompt.
            string args = $"-y -i \"{inputFile}\" -ss {start}" + (end != null ? $" -to {end}" : "") + $" \"{outputFile}\"";
            // Shown before the run starts, then replaced by the outcome when it ends.
            OutputTextBlock.Text = "Running command: ffmpeg " + args;

            var processStartInfo = new ProcessStartInfo
            {
                FileName = "ffmpeg",
                Arguments = args,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            try
            {
                using (var process = new Process())
                {
                    var errorOutput = new StringBuilder();
                    process.StartInfo = processStartInfo;
                    // Both streams are read asynchronously. Stdout lines are discarded, but
                    // reading them keeps that pipe from filling and stalling ffmpeg.
                    process.OutputDataReceived += (sender, e) => { };
                    process.ErrorDataReceived += (sender, e) =>
                    {
                        if (e.Data != null)
                        {
                            // ffmpeg writes its log to stderr. These lines arrive on a thread-pool
                            // thread, hence the lock shared with the final read below.
                            lock (errorOutput)
                            {
                                errorOutput.AppendLine(e.Data);
                            }
                        }
                    };

                    process.Start();

                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();

                    // The await resumes on the UI thread, so the text block can be set directly
                    // afterwards.
                    await process.WaitForExitAsync();

                    // Exit code 0 means ffmpeg succeeded; any other code shows the collected
                    // stderr lines.
                    if (process.ExitCode == 0)
                    {
                        OutputTextBlock.Text = "Video trimmed successfully!";
                    }
                    else
                    {
                        lock (errorOutput)
                        {
                            OutputTextBlock.Text = "Error trimming video: " + errorOutput.ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures to start, such as ffmpeg not being found on the PATH.
                OutputTextBlock.Text = "An error occurred: " + ex.Message;
            }
        }
    }
}

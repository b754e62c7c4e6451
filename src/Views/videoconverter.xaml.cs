/*
 * Batch-converts every file in a folder whose extension matches the chosen format into .webm files
 * with ffmpeg, on a worker thread, and reports progress back to the window. The format combo box
 * sets the quality slider's range and also the extension filter used to count and pick input
 * files. ConvertButton_Click creates the cancellation source that ConvertVideo, the overwrite
 * prompt and the Stop button share, runs ConvertVideo through Task.Run, and restores the buttons
 * afterwards. Both ffprobe and ffmpeg are started through ExecuteCommand, which returns whatever
 * they write to standard output.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace BrilaNor.Views
{
    public partial class VideoConverter : Window
    {
        /// <summary>
        /// Replaced by a new source at the start of every conversion. Stop and the Cancel answer of
        /// the overwrite prompt both cancel whichever source is current, and the worker reads its
        /// token when the run starts.
        /// </summary>
        private CancellationTokenSource? _cancellationTokenSource;

        // Constructor
        public VideoConverter()
        {
            InitializeComponent();
            // Loaded fires once the window's elements exist, so the initial format selection can
            // be applied to the slider there.
            this.Loaded += VideoConverter_Loaded;

            // Handle TextBox lost focus events
            InputDirectoryTextBox.LostFocus += InputDirectoryTextBox_LostFocus;
            OutputDirectoryTextBox.LostFocus += OutputDirectoryTextBox_LostFocus;
        }

        // Event handler for the Loaded event of the VideoConverter window
        private void VideoConverter_Loaded(object sender, RoutedEventArgs e)
        {
            // Initialize the default selected format
            if (FileFormatComboBox.SelectedItem != null)
            {
                // Null event args are accepted because the handler reads only the combo box
                // itself; this sets the slider range and value for the preselected format.
                FileFormatComboBox_SelectionChanged(this, null);
            }
        }

        private void BrowseInputDirectory_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new CommonOpenFileDialog
            {
                IsFolderPicker = true
            };
            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                InputDirectoryTextBox.Text = dialog.FileName;
                // Counting runs right after a folder is picked, so the label matches the new
                // folder without waiting for focus to leave the text box.
                UpdateValidVideosCount();
            }
        }

        private void BrowseOutputDirectory_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new CommonOpenFileDialog
            {
                IsFolderPicker = true
            };
            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                OutputDirectoryTextBox.Text = dialog.FileName;
            }
        }

        private void InputDirectoryTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Typed paths are counted here. An empty or missing folder makes Directory.GetFiles
            // throw, and UpdateValidVideosCount shows that as an error box.
            UpdateValidVideosCount();
        }

        private void OutputDirectoryTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // No specific action needed for output directory
        }

        private void FileFormatComboBox_SelectionChanged(object sender, SelectionChangedEventArgs? e)
        {
            // Handle null SelectedItem explicitly
            if (FileFormatComboBox.SelectedItem == null)
            {
                return;
            }

            var selectedItem = FileFormatComboBox.SelectedItem as ComboBoxItem;
            var fileFormat = selectedItem?.Content?.ToString();

            if (fileFormat == null)
            {
                return;
            }

            // Only "webm" and "mp4" set a range; any other format keeps the slider's current
            // range. After either branch the value jumps to the top of the range, e.g. 63 for webm
            // or 51 for mp4.
            if (fileFormat == "webm")
            {
                QualitySlider.Minimum = 0;
                QualitySlider.Maximum = 63;
            }
            else if (fileFormat == "mp4")
            {
                QualitySlider.Minimum = 18;
                QualitySlider.Maximum = 51;
            }

            // Explicitly set the value to Maximum for non-null Value
            QualitySlider.Value = QualitySlider.Maximum;

            // Use interpolated string handler for safe string interpolation
            QualityValueTextBlock.Text = $"Quality: {(int)QualitySlider.Value}";
        }

        private void QualitySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // ValueChanged can fire while InitializeComponent is still building the window, before
            // this text block field is assigned.
            if (QualityValueTextBlock != null)
            {
                QualityValueTextBlock.Text = $"Quality: {(int)QualitySlider.Value}";
            }
        }

        private void ResizeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (ResizeValueTextBlock != null)
            {
                ResizeValueTextBlock.Text = $"Resize: {(int)ResizeSlider.Value}%";
            }
        }

        /// <summary>
        /// Counts files in the input folder whose extension equals the selected format and whose
        /// first video stream reports codec_type video. Files where ffprobe prints nothing or
        /// another type are left out. One ffprobe process runs per file on the UI thread, so the
        /// window waits for all of them.
        /// </summary>
        private void UpdateValidVideosCount()
        {
            try
            {
                string inputDir = InputDirectoryTextBox.Text;
                var fileFormat = (FileFormatComboBox.SelectedItem as ComboBoxItem)?.Content?.ToString();

                if (fileFormat == null)
                {
                    return;
                }

                int count = 0;
                // The filter is built from the combo box text, e.g. "mp4" gives "*.mp4".
                foreach (string file in Directory.GetFiles(inputDir, "*." + fileFormat))
                {
                    string codec = ExecuteCommand("ffprobe", $"-v error -select_streams v:0 -show_entries stream=codec_type -of default=noprint_wrappers=1:nokey=1 \"{file}\"").Trim();
                    if (codec == "video")
                    {
                        count++;
                    }
                }

                ValidVideosCountTextBlock.Text = $"Valid videos found: {count}";
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void ConvertButton_Click(object sender, RoutedEventArgs? e)
        {
            string inputDir = InputDirectoryTextBox.Text;
            string outputDir = OutputDirectoryTextBox.Text;
            string quality = QualitySlider.Value.ToString();
            var fileFormat = (FileFormatComboBox.SelectedItem as ComboBoxItem)?.Content?.ToString();
            int resizePercentage = (int)ResizeSlider.Value;

            // Ensure fileFormat is not null before continuing
            if (fileFormat == null)
            {
                return;
            }

            // A fresh source is created for each run. Convert stays disabled until the finally
            // block, so only one run uses it at a time.
            _cancellationTokenSource = new CancellationTokenSource();
            StopButton.IsEnabled = true;
            ConvertButton.IsEnabled = false; // Disable convert button during conversion
            ConversionProgressBar.Visibility = Visibility.Visible;
            ProgressTextBlock.Visibility = Visibility.Visible;

            try
            {
                // ConvertVideo lets a cancellation through unwrapped, so Stop ends in the
                // canceled branch below; every other error arrives wrapped as a plain Exception.
                await Task.Run(() => ConvertVideo(inputDir, outputDir, quality, fileFormat, resizePercentage, _cancellationTokenSource.Token));
                MessageBox.Show("Conversion completed.", "Conversion Complete", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (OperationCanceledException)
            {
                MessageBox.Show("Conversion canceled.", "Canceled", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Runs after success, cancellation or error alike, so the buttons and progress
                // display always return to their idle state.
                ConversionProgressBar.Visibility = Visibility.Collapsed;
                ProgressTextBlock.Visibility = Visibility.Collapsed;
                StopButton.IsEnabled = false;
                ConvertButton.IsEnabled = true; // Enable convert button after conversion
            }
        }

        private void ConvertVideo(string inputDir, string outputDir, string quality, string fileFormat, int resizePercentage, CancellationToken token)
        {
            try
            {
                // CreateDirectory does nothing if the folder already exists, so reruns into the
                // same folder proceed.
                Directory.CreateDirectory(outputDir);
                // The file list is taken once up front, and its length is the denominator for
                // progress.
                string[] files = Directory.GetFiles(inputDir, "*." + fileFormat);
                int totalFiles = files.Length;
                int processedFiles = 0;

                foreach (string file in files)
                {
                    // Cancellation is checked before each file. A running ffmpeg is not stopped,
                    // so Stop takes effect at the next file.
                    token.ThrowIfCancellationRequested();
                    string fileName = Path.GetFileName(file);
                    // ffprobe prints "width,height" for the first video stream, e.g. "1920,1080".
                    // A file with no video stream yields fewer than two parts and is skipped
                    // without advancing progress.
                    string[] dimensions = ExecuteCommand("ffprobe", $"-v error -select_streams v:0 -show_entries stream=width,height -of csv=p=0 \"{file}\"").Trim().Split(',');

                    if (dimensions.Length >= 2)
                    {
                        int originalWidth = int.Parse(dimensions[0]);
                        int originalHeight = int.Parse(dimensions[1]);

                        // Integer math truncates: 1920x1080 at 50% gives 960x540, and a width of
                        // 1921 at 50% gives 960 (96050 / 100).
                        int resizedWidth = originalWidth * resizePercentage / 100;
                        int resizedHeight = originalHeight * resizePercentage / 100;

                        // The output is always named .webm in the output folder, whatever the
                        // input format, e.g. clip.mp4 becomes clip.webm.
                        var outputPath = Path.Combine(outputDir, Path.GetFileNameWithoutExtension(fileName) + ".webm");

                        // Overwrite prompt; ffmpeg gets no input to answer its own, so Yes
                        // passes -y to let it overwrite, and Cancel stops the run as Stop does.
                        string overwriteOption = "";
                        if (File.Exists(outputPath))
                        {
                            // Invoke blocks the worker until the user answers the prompt, so the
                            // changes made inside the lambda are visible before ffmpeg starts.
                            Dispatcher.Invoke(() =>
                            {
                                var messageBoxResult = MessageBox.Show($"The file '{outputPath}' already exists. Do you want to overwrite it?", "File Exists", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
                                switch (messageBoxResult)
                                {
                                    case MessageBoxResult.Cancel:
                                        // For YesNoCancel, closing the box also returns Cancel.
                                        // Cancelling here only sets the token; the check after
                                        // Invoke is what ends the run.
                                        _cancellationTokenSource?.Cancel();
                                        return;
                                    case MessageBoxResult.Yes:
                                        overwriteOption = "-y ";
                                        break;
                                    case MessageBoxResult.No:
                                        // Change the output path to a different file name to avoid overwriting
                                        outputPath = Path.Combine(outputDir, Path.GetFileNameWithoutExtension(fileName) + "1.webm");
                                        break;
                                }
                            });
                            // Turns a Cancel answer into OperationCanceledException, which the
                            // catch filter below lets through unwrapped.
                            token.ThrowIfCancellationRequested();
                        }

                        // The quality value goes to -crf alongside -b:v 1M, and the scale filter
                        // uses the truncated sizes, e.g. scale=960:540.
                        string conversionCommand = $"{overwriteOption}-i \"{file}\" -vf scale={resizedWidth}:{resizedHeight} -c:v libvpx -crf {quality} -b:v 1M -c:a libvorbis \"{outputPath}\"";
                        // Blocks this worker until ffmpeg closes its standard output, normally
                        // when it exits, so files are converted one at a time.
                        ExecuteCommand("ffmpeg", conversionCommand, token);
                        processedFiles++;
                        Dispatcher.Invoke(() =>
                        {
                            // processedFiles is read on the UI thread while the worker waits in
                            // Invoke, e.g. 3 of 8 files shows 37.5%.
                            ConversionProgressBar.Value = (double)processedFiles / totalFiles * 100;
                            ProgressTextBlock.Text = $"Progress: {(double)processedFiles / totalFiles * 100:0.0}%";
                        });
                    }
                }
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // The new exception carries only the message text, not the original exception's
                // type or stack trace.
                throw new Exception("Error during conversion: " + ex.Message);
            }
        }

        /// <summary>
        /// Starts the tool with standard output redirected and no window, then returns everything
        /// it wrote there as one string, or an empty string if it wrote nothing. EndOfStream blocks
        /// until output arrives or the stream closes. The token is checked once, and only when
        /// there is output to read. Standard error is not redirected.
        /// </summary>
        private string ExecuteCommand(string cmd, string args, CancellationToken token = default)
        {
            var processStartInfo = new ProcessStartInfo
            {
                FileName = cmd,
                Arguments = args,
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true,
            };

            // Disposing the Process object does not end the process. On both paths out of this
            // block, the stdout stream has already closed.
            using (var process = Process.Start(processStartInfo))
            {
                using StreamReader reader = process.StandardOutput;
                while (!reader.EndOfStream)
                {
                    token.ThrowIfCancellationRequested();
                    return reader.ReadToEnd();
                }
            }

            return string.Empty;
        }

        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            // Only signals the token; the worker notices at its next check. Nothing happens while
            // the field is still null.
            _cancellationTokenSource?.Cancel();
        }
    }
}

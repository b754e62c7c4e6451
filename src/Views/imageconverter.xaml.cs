/*
 * Converts images between formats with ImageSharp from a WPF window, either one file or every
 * readable image at the top level of a folder, with optional resizing by percentage or to exact
 * pixels. ConvertButton_Click reads the radio buttons and text boxes into short string codes and
 * sends them to ConvertSingleFile or ConvertBatch. Both parse the resize text once through
 * GetResizeValue and hand each file to ConvertImage, which loads, resizes, encodes and saves it.
 * StatusTextBlock carries progress, counts and errors, so each new message replaces the last. The
 * browse handlers fill the path boxes and report how many images ImageSharp can identify.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.WindowsAPICodePack.Dialogs;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using SixLabors.ImageSharp.Formats;
using SixLabors.ImageSharp.Metadata;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.Formats.Webp;
using SixLabors.ImageSharp.Formats.Gif;
using SixLabors.ImageSharp.Formats.Tiff;
using SixLabors.ImageSharp.Formats.Bmp;
namespace BrilaNor.Views
{
    public partial class ImageConverter : Window
    {
        /// <summary>
        /// The handler is attached to the Loaded event of the root content element, so the default
        /// radio choices are set once the visual tree exists.
        /// </summary>
        public ImageConverter()
        {
            InitializeComponent();
            ((FrameworkElement)Content).Loaded += ImageConverter_Loaded;
        }

        private void ImageConverter_Loaded(object sender, RoutedEventArgs e)
        {
            // Ensure options are correctly enabled
            BatchConversionRadio.IsChecked = true;
            NoResizeRadio.IsChecked = true;
        }

        private void ConvertButton_Click(object sender, RoutedEventArgs e)
        {
            string conversionOption = BatchConversionRadio.IsChecked == true ? "1" : "2"; // 1 for Batch Conversion, 2 for Single File Conversion
            string resizeOption = NoResizeRadio.IsChecked == true ? "0" : PercentageResizeRadio.IsChecked == true ? "1" : "2"; // 0 for No Resize, 1 for Resize by Percentage, 2 for Resize by Pixels
            // For no-resize the width,height text is still built, but GetResizeValue ignores it
            // when the code is "0".
            string resizeValueText = resizeOption == "1" ? ResizePercentageTextBox.Text : $"{ResizeWidthTextBox.Text},{ResizeHeightTextBox.Text}";
            // Uses the display text of the selected item in lower case, so "JPG" becomes "jpg";
            // with nothing selected the null-conditional gives null and the check below stops.
            string outputFormat = (OutputFormatComboBox.SelectedItem as ComboBoxItem)?.Content.ToString().ToLower(); // Selected output format

            string inputPath = InputPathTextBox.Text;
            string outputPath = OutputPathTextBox.Text;

            // Validate inputs
            if (string.IsNullOrEmpty(outputFormat) || string.IsNullOrEmpty(inputPath) || string.IsNullOrEmpty(outputPath))
            {
                StatusTextBlock.Text = "Please fill in all required fields.";
                return;
            }

            // Additional validation for resize options
            if (conversionOption == "1" && resizeOption == "2")
            {
                // Only batch plus pixel resize asks. Answering No leaves everything unchanged.
                // Percentage resizing keeps each image's own aspect, so it needs no warning.
                var result = MessageBox.Show("Batch Conversion with Resize by Pixels will apply the same absolute dimensions to all images, which may look weird for mixed orientations. Do you want to proceed?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (result == MessageBoxResult.No)
                {
                    return;
                }
            }

            // Perform the conversion based on the selected options
            if (conversionOption == "1")
            {
                // The parameter order differs between the two calls: ConvertBatch takes the format
                // last, ConvertSingleFile takes it third.
                ConvertBatch(inputPath, outputPath, resizeOption, resizeValueText, outputFormat);
            }
            else
            {
                ConvertSingleFile(inputPath, outputPath, outputFormat, resizeOption, resizeValueText);
            }
        }

        /// <summary>
        /// The input file is used as given and not checked here, so a missing file or folder shows
        /// up as the exception message from ConvertImage. For example, in\photo.png with "webp"
        /// writes photo.webp into outputFolder.
        /// </summary>
        private void ConvertSingleFile(string inputFile, string outputFolder, string outputFormat, string resizeOption, string resizeValueText)
        {
            var resizeValue = GetResizeValue(resizeOption, resizeValueText, out bool useOpenCV);

            var outputFile = Path.Combine(outputFolder, Path.GetFileNameWithoutExtension(inputFile) + $".{outputFormat}");
            ConvertImage(inputFile, outputFile, outputFormat, resizeOption, resizeValue, useOpenCV);
        }

        private async void ConvertBatch(string inputFolder, string outputFolder, string resizeOption, string resizeValueText, string outputFormat)
        {
            // A missing folder, or a file named instead, would make GetFiles throw out of this
            // async void method and end the program.
            if (!Directory.Exists(inputFolder))
            {
                StatusTextBlock.Text = "Error: Input folder not found.";
                return;
            }

            if (!Directory.Exists(outputFolder))
            {
                // Created so that each Save has a target; ConvertSingleFile does not do this.
                Directory.CreateDirectory(outputFolder);
            }

            // Only the top level is listed, and each file is opened by Identify here and again by
            // Load in ConvertImage. Two inputs with one base name, such as a.png and a.jpg, map to
            // the same output name, so the one converted later replaces the other.
            var imageFiles = Directory.GetFiles(inputFolder).Where(file => IsValidImage(file)).ToList();
            int totalFiles = imageFiles.Count;
            int convertedFiles = 0;
            // Parsed once for the whole batch, so every image gets the same resize value.
            var resizeValue = GetResizeValue(resizeOption, resizeValueText, out bool useOpenCV);

            // The conversions themselves run on the UI thread; only the short delay after each
            // success lets the window repaint.
            foreach (var file in imageFiles)
            {
                var outputFile = Path.Combine(outputFolder, Path.GetFileNameWithoutExtension(file) + $".{outputFormat}");
                // A failed file is not counted. Its error message stays in the status line until
                // the next success replaces it.
                if (ConvertImage(file, outputFile, outputFormat, resizeOption, resizeValue, useOpenCV))
                {
                    convertedFiles++;
                    StatusTextBlock.Text = $"Converted {convertedFiles}/{totalFiles} files.";
                    await Task.Delay(50); // Yield so the UI can update
                }
            }

            // totalFiles counts identified images, so the two numbers differ only by files whose
            // conversion threw.
            StatusTextBlock.Text = $"Conversion completed. {convertedFiles}/{totalFiles} files converted.";
        }

        /// <summary>
        /// Returns (percent, 0) for option "1", (width, height) for "2", and (0, 0) for "0" or
        /// unparsable text, which ConvertImage treats as no resize. For example, "50%" gives (50,
        /// 0); "12.7" is truncated to (12, 0); "800,600" gives (800, 600); the placeholder text
        /// "Width,600" fails parsing and gives (0, 0).
        /// </summary>
        private (int, int) GetResizeValue(string resizeOption, string resizeValueText, out bool useOpenCV)
        {

            useOpenCV = false;

            if (resizeOption == "1") // Percentage
            {
                if (double.TryParse(resizeValueText.TrimEnd('%'), out double percentage))
                {
                    return ((int)percentage, 0); // Width value as percentage, height as 0 indicates proportional scaling
                }
            }
            else if (resizeOption == "2") // Pixels
            {
                var dimensions = resizeValueText.Split(',');
                if (dimensions.Length == 2 && int.TryParse(dimensions[0], out int width) && int.TryParse(dimensions[1], out int height))
                {
                    return (width, height);
                }
            }

            return (0, 0);
        }

        /// <summary>
        /// Returns true after a successful save and false after any exception, whose message goes
        /// to StatusTextBlock. A resize happens only when the matching option carries positive
        /// values.
        /// </summary>
        private bool ConvertImage(string inputFile, string outputFile, string outputFormat, string resizeOption, (int, int) resizeValue, bool useOpenCV)
        {
            try
            {
                using (var image = SixLabors.ImageSharp.Image.Load(inputFile))
                {
                    if (resizeOption == "1" && resizeValue.Item1 > 0) // Percentage
                    {
                        // Both sides get the same factor and are truncated: 1920x1080 at 50
                        // becomes 960x540, and a width of 1000 at 33 becomes 330.
                        int newWidth = (int)(image.Width * resizeValue.Item1 / 100.0);
                        int newHeight = (int)(image.Height * resizeValue.Item1 / 100.0);
                        image.Mutate(x => x.Resize(newWidth, newHeight));
                    }
                    else if (resizeOption == "2" && resizeValue.Item1 > 0 && resizeValue.Item2 > 0) // Pixels
                    {
                        // Resizes to the exact target size; the aspect ratio is not kept.
                        image.Mutate(x => x.Resize(resizeValue.Item1, resizeValue.Item2));
                    }

                    // The extension in outputFile comes from the format string, while an
                    // unrecognised string gets the PNG encoder.
                    var encoder = GetImageEncoder(outputFormat);
                    image.Save(outputFile, encoder);
                }
                return true;
            }
            catch (Exception ex)
            {
                StatusTextBlock.Text = "Error: " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Maps the lowercased combo text to an encoder with default settings. jpg and jpeg share
        /// the JPEG encoder, and any other text falls back to PNG.
        /// </summary>
        private IImageEncoder GetImageEncoder(string format)
        {
            switch (format)
            {
                case "png": return new PngEncoder();
                case "jpg": return new JpegEncoder();
                case "jpeg": return new JpegEncoder();
                case "webp": return new WebpEncoder();
                case "gif": return new GifEncoder();
                case "tiff": return new TiffEncoder();
                case "bmp": return new BmpEncoder();
                default: return new PngEncoder();
            }
        }

        private void BrowseInputPath_Click(object sender, RoutedEventArgs e)
        {
            // The dialog type follows the mode: a folder for batch, a single file otherwise.
            if (BatchConversionRadio.IsChecked == true)
            {
                using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
                {
                    if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        InputPathTextBox.Text = dialog.SelectedPath;
                        UpdateValidImageCount(dialog.SelectedPath);
                    }
                }
            }
            else
            {
                var dialog = new Microsoft.Win32.OpenFileDialog();
                dialog.Filter = "Image Files|*.jpg;*.jpeg;*.png;*.bmp;*.gif;*.tiff;*.webp";
                if (dialog.ShowDialog() == true)
                {
                    // Set before UpdateValidImageCount, because in single mode that method checks
                    // this text box rather than its path argument.
                    InputPathTextBox.Text = dialog.FileName;
                    UpdateValidImageCount(Path.GetDirectoryName(dialog.FileName));
                }
            }
        }

        private void BrowseOutputPath_Click(object sender, RoutedEventArgs e)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    OutputPathTextBox.Text = dialog.SelectedPath;
                }
            }
        }

        /// <summary>
        /// In batch mode it identifies every top-level file in path; in single mode path is
        /// ignored.
        /// </summary>
        private void UpdateValidImageCount(string path)
        {
            if (BatchConversionRadio.IsChecked == true)
            {
                int validImageCount = Directory.GetFiles(path).Count(file => IsValidImage(file));
                StatusTextBlock.Text = $"Found {validImageCount} valid images in the selected directory.";
            }
            else
            {
                StatusTextBlock.Text = IsValidImage(InputPathTextBox.Text) ? "1 valid image selected." : "No valid image selected.";
            }
        }

        /// <summary>
        /// Identify reads image metadata without decoding pixels. Any exception, such as an
        /// unreadable file or an unknown format, counts as not an image.
        /// </summary>
        private bool IsValidImage(string filePath)
        {
            try
            {
                var image = SixLabors.ImageSharp.Image.Identify(filePath);
                return image != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Clears any text box that gets focus, including a value typed earlier. The LostFocus
        /// handlers put a placeholder back if the box is left unparsable.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox != null)
            {
                textBox.Text = string.Empty;
            }
        }

        /// <summary>
        /// An empty or non-numeric percentage becomes "100", which keeps the original size. A
        /// trailing percent sign is accepted.
        /// </summary>
        private void ResizePercentageTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox != null && !double.TryParse(textBox.Text.TrimEnd('%'), out _))
            {
                textBox.Text = "100";
            }
        }

        /// <summary>
        /// The "Width" and "Height" placeholders fail int parsing in GetResizeValue, so a blank
        /// dimension means no resize.
        /// </summary>
        private void ResizeWidthTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox != null && !int.TryParse(textBox.Text, out _))
            {
                textBox.Text = "Width";
            }
        }

        private void ResizeHeightTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox != null && !int.TryParse(textBox.Text, out _))
            {
                textBox.Text = "Height";
            }
        }
    }
}

/*
 * Lets the user pick a file, then writes a copy of it, with every bit of every byte flipped, next
 * to the original. The run handler checks that the path exists before calling the inversion. Any
 * read or write failure goes to a message box and leaves the result text as it was.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace BrilaNor.Views
{
    public partial class FileInverter : Window
    {
        public FileInverter()
        {
            InitializeComponent();
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog();
            // ShowDialog returns a nullable bool, so cancelling or closing the dialog leaves the
            // text box unchanged.
            if (dialog.ShowDialog() == true)
            {
                InputFileTextBox.Text = dialog.FileName;
            }
        }

        private void RunScriptButton_Click(object sender, RoutedEventArgs e)
        {
            var inputFile = InputFileTextBox.Text;

            if (string.IsNullOrEmpty(inputFile) || !File.Exists(inputFile))
            {
                MessageBox.Show("Please enter a valid file path.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            try
            {
                // Call the method to invert bits
                var outputFile = InvertBits(inputFile);
                ResultTextBlock.Text = "Bits inverted. Inverted file saved as: " + outputFile;
            }
            catch (Exception ex)
            {
                MessageBox.Show($"An error occurred: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private string InvertBits(string inputFile)
        {
            var directory = Path.GetDirectoryName(inputFile);
            // The name keeps its extension, so a.txt becomes inverse_a.txt in the same folder;
            // File.WriteAllBytes replaces any existing file of that name.
            var fileName = Path.GetFileName(inputFile);
            
            // Read all bytes from the input file
            byte[] fileBytes = File.ReadAllBytes(inputFile);
            
            // Invert the bits
            byte[] invertedBytes = new byte[fileBytes.Length];
            for (int i = 0; i < fileBytes.Length; i++)
            {
                // XOR with 0xFF flips each bit, so 0x0F becomes 0xF0; inverting the output again
                // restores the original bytes.
                invertedBytes[i] = (byte)(fileBytes[i] ^ 0xFF);
            }

            // Construct output file path with "inverse_" prefix
            string outputFilePath = Path.Combine(directory, "inverse_" + fileName);

            // Write the inverted bytes to the new file
            File.WriteAllBytes(outputFilePath, invertedBytes);

            return outputFilePath;
        }
    }
}

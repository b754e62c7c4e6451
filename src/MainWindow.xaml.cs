using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace BrilaNor
{
    public partial class MainWindow : Window
    {
        private readonly Dictionary<string, Type> _windows;

        public MainWindow()
        {
            InitializeComponent();

            // Collect all window types in the "BrilaNor.Views" namespace
            _windows = GetWindowTypes();

            // Populate the ListBox with window names
            PopulateWindowList();
        }

        /// <summary>
        /// Takes Window subclasses whose namespace is exactly BrilaNor.Views, keyed by simple type
        /// name; ToDictionary throws if two share a name, which would fail this window's
        /// constructor.
        /// </summary>
        private Dictionary<string, Type> GetWindowTypes()
        {
            // Get all types in the current assembly that are subclasses of Window
            return Assembly.GetExecutingAssembly()
                .GetTypes()
                .Where(t => t.IsSubclassOf(typeof(Window)) && t.Namespace == "BrilaNor.Views")
                .ToDictionary(t => t.Name, t => t);
        }

        private void PopulateWindowList()
        {
            foreach (var windowName in _windows.Keys)
            {
                WindowList.Items.Add(windowName);
            }
        }

        private void WindowList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (WindowList.SelectedItem != null)
            {
                // Get the selected window name
                var selectedWindowName = WindowList.SelectedItem.ToString();

                if (_windows.TryGetValue(selectedWindowName!, out var windowType))
                {
                    // Create an instance of the selected window and display it
                    var window = (Window)Activator.CreateInstance(windowType)!;
                    // The window itself is never shown. Its content is detached first because a
                    // WPF element can have only one logical parent. Each selection builds a fresh
                    // instance.
                    var content = window.Content;
                    window.Content = null;
                    ContentContainer.Content = content;
                }
            }
        }
    }
}

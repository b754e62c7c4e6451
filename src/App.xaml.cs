using System.Windows;

namespace BrilaNor;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
}

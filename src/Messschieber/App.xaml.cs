using System.Windows;

namespace seltemex.messschieber;

/// <summary>
/// Interaktionslogik für "App.xaml"
/// </summary>
public partial class App
{
}

using Avalonia.Controls;
using Avalonia.Markup.Xaml;


namespace TalneNex.Tortarex.Views;

/// <summary>
/// Интерфейс конфигурации коэффициентов усиления
/// </summary>
public partial class GainsConfigPageView : UserControl
{
    /// <summary>
    /// Конструктор интерфейса конфигурации коэффициентов усиления
    /// </summary>
    public GainsConfigPageView() => InitializeComponent();
}

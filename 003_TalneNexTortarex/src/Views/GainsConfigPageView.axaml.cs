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

    /// <inheritdoc/>
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}

/*
 * Avalonia user control whose constructor only loads its markup-defined content; it adds no
 * behavior of its own.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Microsoft.Extensions.DependencyInjection;
using TalneNex.ViewModels;

namespace TalneNex.Views.Actions {
    public partial class ExportModulesView : UserControl
    {
        public ExportModulesView() => InitializeComponent(true);
    }
}

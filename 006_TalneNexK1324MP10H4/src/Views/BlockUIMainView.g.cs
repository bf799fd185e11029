#pragma warning disable 1591
#pragma warning disable 414
#pragma warning disable 649
namespace TalneNex.K1324MP10H4.Views {
    using System;
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Controls.Primitives;
    using Avalonia.Layout;
    using Avalonia.Media;
    using Avalonia.Media.Immutable;
    
    
    /// <summary>
    /// Представление для блока K1324MP10H4
    /// </summary>
    public partial class BlockUIMainView : UserControl {
        
        private static void y(TalneNex.K1324MP10H4.Views.BlockUIMainView e) {
            if ((w != null)) {
                w(e);
                return;
            }
            x(global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.CreateRootServiceProviderV3(null), e);
        }

        private class XamlClosure_2 {

            public static object Build(IServiceProvider e) {
                CompiledAvaloniaXaml.XamlIlContext.Context<global::TalneNex.K1324MP10H4.Views.BlockUIMainView> context = new CompiledAvaloniaXaml.XamlIlContext.Context<TalneNex.K1324MP10H4.Views.BlockUIMainView>(e, new object[] {
                            CompiledAvaloniaXaml.l.o.Singleton}, "avares://TalneNex.K1324MP10H4/Views/BlockUIMainView.axaml");
                if ((e != null)) {
                    object rootObject = e.GetService(typeof(global::Avalonia.Markup.Xaml.IRootObjectProvider));
                    if ((rootObject != null)) {
                        rootObject = ((global::Avalonia.Markup.Xaml.IRootObjectProvider)(rootObject)).RootObject;
                        context.RootObject = ((global::TalneNex.K1324MP10H4.Views.BlockUIMainView)(rootObject));
                    }
                }
                return new TalneNex.K1324MP10H4.Converters.BoolToStringConverter() {
                    TrueValue = "2 МГц",
                    FalseValue = "250 кГц"
                }.ProvideValue(context);
            }
        }

        private class XamlClosure_3 {

            public static object Build(IServiceProvider e) {
                CompiledAvaloniaXaml.XamlIlContext.Context<global::TalneNex.K1324MP10H4.Views.BlockUIMainView> context = new CompiledAvaloniaXaml.XamlIlContext.Context<TalneNex.K1324MP10H4.Views.BlockUIMainView>(e, new object[] {
                            CompiledAvaloniaXaml.l.o.Singleton}, "avares://TalneNex.K1324MP10H4/Views/BlockUIMainView.axaml");
                if ((e != null)) {
                    object rootObject = e.GetService(typeof(global::Avalonia.Markup.Xaml.IRootObjectProvider));
                    if ((rootObject != null)) {
                        rootObject = ((global::Avalonia.Markup.Xaml.IRootObjectProvider)(rootObject)).RootObject;
                        context.RootObject = ((global::TalneNex.K1324MP10H4.Views.BlockUIMainView)(rootObject));
                    }
                }
                return new TalneNex.K1324MP10H4.Converters.InverseBooleanConverter();
            }
        }

        private class XamlClosure_4 {

            public static object Build(IServiceProvider e) {
                CompiledAvaloniaXaml.XamlIlContext.Context<global::TalneNex.K1324MP10H4.Views.BlockUIMainView> context = new CompiledAvaloniaXaml.XamlIlContext.Context<TalneNex.K1324MP10H4.Views.BlockUIMainView>(e, new object[] {
                            CompiledAvaloniaXaml.l.o.Singleton}, "avares://TalneNex.K1324MP10H4/Views/BlockUIMainView.axaml");
                if ((e != null)) {
                    object rootObject = e.GetService(typeof(global::Avalonia.Markup.Xaml.IRootObjectProvider));
                    if ((rootObject != null)) {
                        rootObject = ((global::Avalonia.Markup.Xaml.IRootObjectProvider)(rootObject)).RootObject;
                        context.RootObject = ((global::TalneNex.K1324MP10H4.Views.BlockUIMainView)(rootObject));
                    }
                }
                context.IntermediateRoot = new global::Avalonia.Controls.Shapes.Ellipse();
                object xaml = context.IntermediateRoot;
                ((System.ComponentModel.ISupportInitialize)(xaml)).BeginInit();
                ((global::Avalonia.AvaloniaObject)(xaml)).SetValue(global::Avalonia.Layout.Layoutable.WidthProperty, 30D, Avalonia.Data.BindingPriority.Template);
                ((global::Avalonia.AvaloniaObject)(xaml)).SetValue(global::Avalonia.Layout.Layoutable.HeightProperty, 30D, Avalonia.Data.BindingPriority.Template);
                object lab = xaml;
                global::Avalonia.AvaloniaObjectExtensions.Bind(((global::Avalonia.AvaloniaObject)(lab)), global::Avalonia.Controls.Shapes.Shape.FillProperty, new Avalonia.Data.TemplateBinding(global::Avalonia.Controls.Primitives.TemplatedControl.BackgroundProperty).ProvideValue());
                ((System.ComponentModel.ISupportInitialize)(lab)).EndInit();
                return xaml;
            }
        }
    }
}
#pragma warning restore 1591

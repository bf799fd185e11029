using DynamicData.Binding;
using Microsoft.Extensions.DependencyInjection;
using TalneNex.Tortarex.Device;
using TalneNex.Tortarex.Models;
using TalneNex.Core;
using TalneNex.Core.Utils;
using System;
using System.Reactive.Linq;

namespace TalneNex.Tortarex.ViewModels;

public class ConfigurationConfigPageVM : DisposableViewModelBase
{
    public static readonly EnumElementInfo<BurnoutCurrent>[] BurnoutCurrentElements = EnumHelper.Get<BurnoutCurrent>();
    public static readonly EnumElementInfo<RefSel>[] RefSelElements = EnumHelper.Get<RefSel>();
    public static readonly EnumElementInfo<Pga>[] PgaElements = EnumHelper.Get<Pga>();

    /// <summary>
    /// Backing wrappers are set from the model's values, here and at each change of the model, so
    /// the pickers show the stored selection.
    /// </summary>
    private EnumElementInfo<BurnoutCurrent> _burnout;
    private EnumElementInfo<RefSel> _refSel;
    private EnumElementInfo<Pga> _pga;

    public ConfigurationConfigPageVM(Configuration configuration)
    {
        Configuration = configuration;

        (_burnout, _refSel, _pga) = (
            EnumHelper.Get<BurnoutCurrent>(configuration.Burnout),
            EnumHelper.Get<RefSel>(configuration.RefSel),
            EnumHelper.Get<Pga>(configuration.Pga)
            );

        // The method `WhenValueChanged` causes initial notification,
        // which changes values to the same values. Thats' why
        // we need to ignore notifications which provide the same values.

        this.WhenValueChanged(m => m.Configuration.Burnout, true)
            .Subscribe(v => { _burnout = EnumHelper.Get(v); OnPropertyChanged(nameof(Burnout)); })
            .DisposeWith(Disposable);

        // Each subscription fires once at subscribe time and at every later change of the model,
        // refreshes the wrapper from it and raises PropertyChanged, so a bound picker re-reads it.
        this.WhenValueChanged(m => m.Configuration.RefSel, true)
            .Subscribe(v => { _refSel = EnumHelper.Get(v); OnPropertyChanged(nameof(RefSel)); })
            .DisposeWith(Disposable);

        this.WhenValueChanged(m => m.Configuration.Pga, true)
            .Subscribe(v => { _pga = EnumHelper.Get(v); OnPropertyChanged(nameof(Pga)); })
            .DisposeWith(Disposable);
    }

    public Configuration Configuration { get; }

    public EnumElementInfo<BurnoutCurrent> Burnout
    {
        get => _burnout;
        // Setting the element already held is a no-op, so echoes from a picker that re-sends the
        // current selection never write back to the model.
        set
        {
            if (Configuration.Burnout == value.Element)
                return;

            _burnout = value;
            Configuration.Burnout = value.Element;
        }
    }

    public EnumElementInfo<RefSel> RefSel
    {
        get => _refSel;
        set
        {
            if (Configuration.RefSel == value.Element)
                return;

            _refSel = value;
            Configuration.RefSel = value.Element;
        }
    }

    public EnumElementInfo<Pga> Pga
    {
        get => _pga;
        set
        {
            if (Configuration.Pga == value.Element)
                return;

            _pga = value;
            Configuration.Pga = value.Element;
        }
    }
}

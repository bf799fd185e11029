/*
 * Edits one channel's two analog input selections. The constructor seeds the AinP and AinM
 * wrappers from the channel, and each later change of a wrapper writes its Element back to the
 * channel.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using TalneNex.Tortarex.Device;
using TalneNex.Tortarex.Models;
using TalneNex.Core;
using TalneNex.Core.Utils;

namespace TalneNex.Tortarex.ViewModels;

public partial class ChannelConfigPageVM : ViewModelBase
{
    public static readonly EnumElementInfo<Ain>[] AinElements = EnumHelper.Get<Ain>();

    [ObservableProperty]
    private EnumElementInfo<Ain> _ainP;
    [ObservableProperty]
    private EnumElementInfo<Ain> _ainM;

    public ChannelConfigPageVM(Channel channel)
    {
        Channel = channel;

        (_ainP, _ainM) = (
            EnumHelper.Get<Ain>(channel.AinP),
            EnumHelper.Get<Ain>(channel.AinM)
            );
    }

    public Channel Channel { get; }

    /// <summary>
    /// The generated setters call these only when the value changes. The constructor writes the
    /// backing fields directly, so construction never writes back to the channel.
    /// </summary>
    partial void OnAinPChanged(EnumElementInfo<Ain> value) => Channel.AinP = value.Element;
    partial void OnAinMChanged(EnumElementInfo<Ain> value) => Channel.AinM = value.Element;
}

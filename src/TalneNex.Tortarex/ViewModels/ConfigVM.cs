/*
 * Hosts the configuration pages and decides which one Content shows. List and single-value pages
 * are injected once and reused, while pages for editing one channel, configuration or filter come
 * from the factories when a ConfigPageChangeMessage carries that item. Content changes through the
 * Select commands, through Back, which climbs from an edit page to its list, and through messages
 * received from other view models.
 */
namespace TalneNex.Tortarex.ViewModels;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using TalneNex.Core;

public partial class ConfigVM : ViewModelBase, IRecipient<ConfigPageChangeMessage>
{
    private readonly IMessenger _messenger;

    private readonly GeneralConfigPageVM _generalConfigPageVM;

    private readonly ChannelsConfigPageVM _channelsConfigPageVM;
    private readonly ChannelConfigPageVMFactory _channelConfigPageVMFactory;

    private readonly ConfigurationsConfigPageVM _configurationsConfigPageVM;

    private readonly ConfigurationConfigPageVMFactory _configurationConfigPageVMFactory;

    private readonly FiltersConfigPageVM _filtersConfigPageVM;
    private readonly FilterConfigPageVMFactory _filterConfigPageVMFactory;

    private readonly OffsetsConfigPageVM _offsetsConfigPageVM;

    private readonly GainsConfigPageVM _gainsConfigPageVM;

    /// <summary>
    /// The page being shown; it starts at the channels list, and assigning a different page runs
    /// OnContentChanged.
    /// </summary>
    [ObservableProperty] private ViewModelBase _content;

    public ConfigVM(
        IMessenger messenger,
        GeneralConfigPageVM generalConfigPageVM,
        ChannelsConfigPageVM channelsConfigPageVM,
        ChannelConfigPageVMFactory channelConfigPageVMFactory,
        ConfigurationsConfigPageVM configurationsConfigPageVM,
        ConfigurationConfigPageVMFactory configurationConfigPageVMFactory,
        FiltersConfigPageVM filtersConfigPageVM,
        FilterConfigPageVMFactory filterConfigPageVMFactory,
        OffsetsConfigPageVM offsetsConfigPageVM,
        GainsConfigPageVM gainsConfigPageVM)
    {
        _messenger = messenger;
        _generalConfigPageVM = generalConfigPageVM;
        _channelsConfigPageVM = channelsConfigPageVM;
        _channelConfigPageVMFactory = channelConfigPageVMFactory;
        _configurationsConfigPageVM = configurationsConfigPageVM;
        _configurationConfigPageVMFactory = configurationConfigPageVMFactory;
        _filtersConfigPageVM = filtersConfigPageVM;
        _filterConfigPageVMFactory = filterConfigPageVMFactory;
        _offsetsConfigPageVM = offsetsConfigPageVM;
        _gainsConfigPageVM = gainsConfigPageVM;
        // Assigned through the field, so OnContentChanged does not run for the starting page.
        _content = _channelsConfigPageVM;

        // Registering here lets other view models, such as FiltersConfigPageVM, switch Content by
        // sending a ConfigPageChangeMessage without holding a reference to this view model.
        messenger.Register<ConfigPageChangeMessage>(this);
    }

    /// <summary>
    /// A configuration page is built anew for each edit, so the one left is disposed with its
    /// subscriptions to the model; the list pages are kept.
    /// </summary>
    partial void OnContentChanged(ViewModelBase oldValue, ViewModelBase newValue) =>
        (oldValue as ConfigurationConfigPageVM)?.Dispose();

    [RelayCommand]
    private void Back()
    {
        // Edit pages go back to their list page; on any other page Back leaves the configuration
        // view by asking for the main view.
        if (Content is ChannelConfigPageVM)
            Content = _channelsConfigPageVM;
        else if (Content is ConfigurationConfigPageVM)
            Content = _configurationsConfigPageVM;
        else if (Content is FilterConfigPageVM)
            Content = _filtersConfigPageVM;
        else
            _messenger.Send(MainViewChangeMessage.Main);
    }

    /// <summary>
    /// Each Select command shows its reused page instance, so state kept in those view models
    /// survives switching between pages.
    /// </summary>
    [RelayCommand]
    private void SelectGeneralPage() => Content = _generalConfigPageVM;

    [RelayCommand]
    private void SelectChannelsPage() => Content = _channelsConfigPageVM;

    [RelayCommand]
    private void SelectConfigurationsPage() => Content = _configurationsConfigPageVM;

    [RelayCommand]
    private void SelectFiltersPage() => Content = _filtersConfigPageVM;

    [RelayCommand]
    private void SelectOffsetsPage() => Content = _offsetsConfigPageVM;

    [RelayCommand]
    private void SelectGainsPage() => Content = _gainsConfigPageVM;

    public void Receive(ConfigPageChangeMessage message)
    {
        // Element decides between the reused list page and an edit page from the factory. The
        // casts match because each model constructor of the message pairs the model type with its
        // page. An unknown page value keeps Content, which the generated setter treats as no
        // change.
        Content = message.Value switch
        {
            ConfigPages.General => _generalConfigPageVM,
            ConfigPages.Channels =>
                message.Element is null
                    ? _channelsConfigPageVM
                    : _channelConfigPageVMFactory.CreateInstance((Models.Channel)message.Element),
            ConfigPages.Configurations => message.Element is null
                ? _configurationsConfigPageVM
                : _configurationConfigPageVMFactory.CreateInstance((Models.Configuration)message.Element),
            ConfigPages.Filters => message.Element is null
                ? _filtersConfigPageVM
                : _filterConfigPageVMFactory.CreateInstance(
                    (Models.Filter)message.Element),
            ConfigPages.Offsets => _offsetsConfigPageVM,
            ConfigPages.Gains => _gainsConfigPageVM,
            _ => Content
        };
    }
}

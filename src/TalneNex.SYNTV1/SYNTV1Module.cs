/*
 * Exports a factory that builds the SPI-attached module, and the module itself. The module opens
 * its SPI device in the constructor, then builds a private dependency container only when Model or
 * Control is first read. It saves and loads four register settings as JSON. LoadData must run
 * before that first read for loaded settings to reach the container, and Dispose releases both the
 * SPI device and the container.
 */
using Avalonia.Controls;
using Microsoft.Extensions.DependencyInjection;
using TalneNex.Core;
using TalneNex.Core.Services;
using TalneNex.SYNTV1.Device;
using TalneNex.SYNTV1.ViewModels;
using System.ComponentModel.Composition;
using System.Device.Gpio;
using System.Device.Spi;
using System.Text.Json;


namespace TalneNex.SYNTV1
{
    [Export(typeof(ModuleFactory))]
    [ModuleMetadata(
        Title = "ФАПЧ 010i2",
        KitPartCategory = "Разработка",
        KitPartNumber = "010i2",
        Manufacturer = "Пример",
        ManufacturerPartNumber = "010i2",
        InterfaceType = InterfaceType.Spi)]
    public class SYNTV1ModuleFactory : ModuleFactory
    {
        public override SYNTV1Module CreateInstance(IServiceProvider serviceProvider, DeviceOptions deviceOptions)
        {
            // The cast throws if the host passes options that are not SpiDeviceOptions.
            return new SYNTV1Module(serviceProvider, (SpiDeviceOptions)deviceOptions);
        }
    }

    public sealed class SYNTV1Module : ModuleInstance, IDisposable
    {
        private ServiceProvider? _services;
        private readonly IModuleTools _moduleTools;
        private MainVM? _model;
        private readonly ISpiDeviceWrapper _spiDevice;
        private SYNTV1ModuleData? _loadedData;
        private Control? _control;

        public SYNTV1Module(IServiceProvider serviceProvider, SpiDeviceOptions deviceOptions)
        {
            _moduleTools = serviceProvider.GetRequiredService<IModuleTools>();
            var spiDeviceFactory = serviceProvider.GetRequiredService<SpiDeviceFactory>();
            var serialPort = serviceProvider.GetRequiredService<ISerialPortService>();

            // SPI mode 0 at a 100000 Hz clock is applied to the device settings at creation.
            _spiDevice = spiDeviceFactory.CreateInstance(
                deviceOptions,
                settings =>
                {
                    settings.Mode = SpiMode.Mode0;
                    settings.ClockFrequency = 100000;
                },
                serialPort);
        }

        /// <summary>
        /// Resolves from the existing container if there is one, otherwise builds it and stores it
        /// in _services; MainVM is a singleton, so the result is the same instance every time.
        /// </summary>
        public MainVM Model => _model ??= _services?.GetRequiredService<MainVM>() ??
            (_services = ConfigureServices()).GetRequiredService<MainVM>();

        /// <summary>
        /// Built once, and reading Model here triggers the container build.
        /// </summary>
        public override Control Control => _control ??= new Views.MainView
        {
            DataContext = Model
        };

        public override bool IsNumpadRequired => false;

        private ServiceProvider ConfigureServices()
        {
            var services = new ServiceCollection();

            // The existing wrapper is registered as an instance, so the container shares it rather
            // than owning it, and Dispose releases it separately.
            services.AddSingleton<ISpiDevice>(_spiDevice);
            services.AddSingleton<SYNTV1Device>();
            services.AddSingleton(_moduleTools);
            // Registered only if LoadData ran before the container was built; later loads never
            // reach the view model.
            if (_loadedData != null)
                services.AddSingleton(_loadedData);

            services.AddSingleton<Models.DeviceState>();
            services.AddSingleton<MainVM>();


            return services.BuildServiceProvider();
        }

        public override JsonElement? SaveData()
        {
            // Prefers live view-model state and falls back to the loaded data, so a module that
            // was never opened still saves what it loaded; returns null if neither exists.
            var data = _model?.GetData() ?? _loadedData;
            return data != null
                ? JsonSerializer.SerializeToElement(data)
                : null;
        }

        public override void LoadData(JsonElement data)
        {
            _loadedData = JsonSerializer.Deserialize<SYNTV1ModuleData>(data);
        }

        public void Dispose()
        {
            _spiDevice?.Dispose();
            _services?.Dispose();
        }

    }

    /// <summary>
    /// All four properties are required, so deserialization fails if any is missing from the JSON.
    /// </summary>
    public class SYNTV1ModuleData
    {
        public required RegisterFactoryLibrary.RegisterSettings.RegisterSettings Register0Settings { get; init; }
        public required RegisterFactoryLibrary.RegisterSettings.RegisterSettings Register1Settings { get; init; }
        public required RegisterFactoryLibrary.RegisterSettings.RegisterSettings Register2Settings { get; init; }
        public required RegisterFactoryLibrary.RegisterSettings.RegisterSettings Register3Settings { get; init; }
    }
}

/*
 * Builds an SPI-connected module through an exported factory. The module opens its SPI device in
 * the constructor and builds a private service container only on first access to Model; the
 * container holds that device, the module tools, any loaded data, the device state and the main
 * view model. Saved data comes from the live model once it exists, otherwise from earlier loaded
 * data, so LoadData must run before Model is first read for its data to reach the container.
 */
using System;
using System.ComponentModel.Composition;

using Microsoft.Extensions.DependencyInjection;

using TalneNex.Core;
using TalneNex.MN075.Models;
using TalneNex.MN075.ViewModels;
using TalneNex.MN075.Views;
using TalneNex.Core.Services;

using Avalonia.Controls;
using TalneNex.MN075.Device;
using System.Device.Spi;
using System.Text.Json;

namespace TalneNex.MN075
{
	[Export(typeof(ModuleFactory))]
	[ModuleMetadata(Title = "1367МН075", KitPartCategory = "Микросхемы интегральные", KitPartNumber = "PS-1367МН075-0805",
	    Manufacturer = "ОАО «НИИМА «ПРОГРЕСС»", ManufacturerPartNumber = "1367МН075", InterfaceType = InterfaceType.Spi)]
	public class MN075ModuleFactory : ModuleFactory
	{
        public override MN075Module CreateInstance(IServiceProvider serviceProvider, DeviceOptions deviceOptions)
        {
            // The cast throws InvalidCastException when the options are not SpiDeviceOptions.
            return new MN075Module(serviceProvider, (SpiDeviceOptions)deviceOptions);
        }
	}
	
	public sealed class MN075Module : ModuleInstance, IDisposable
	{
		private ServiceProvider _services;
		private readonly IModuleTools _moduleTools;
		private readonly ISpiDeviceWrapper _spiDevice;

		private MainVM _model;
		private Control _control;
		private MN075ModuleData _loadedData;

		public MN075Module(IServiceProvider serviceProvider, SpiDeviceOptions deviceOptions)
		{
			_moduleTools = serviceProvider.GetRequiredService<IModuleTools>();

			var spiDeviceCreator = serviceProvider.GetRequiredService<SpiDeviceFactory>();
			var serialPortManager = serviceProvider.GetRequiredService<ISerialPortService>();

			// The callback sets SPI mode 0 and the clock rate on the device settings at creation.
			_spiDevice = spiDeviceCreator.CreateInstance(deviceOptions, settings =>
			{
				settings.Mode = SpiMode.Mode0;
				settings.ClockFrequency = 100000; // Частота SPI в Гц
			}, serialPortManager);
		}

		/// <summary>
		/// Both the container and the model are created once, so a later LoadData changes only what
		/// SaveData falls back to.
		/// </summary>
		public MainVM Model => _model ??= (_services ??= ConfigureServices()).GetRequiredService<MainVM>();

		public override Control Control => _control ??= new MainView
		{
			DataContext = Model
		};

		public override bool IsNumpadRequired => false;

        private ServiceProvider ConfigureServices()
        {
            var serviceCollection = new ServiceCollection();

            serviceCollection.AddSingleton<ISpiDevice>(_spiDevice);

            serviceCollection.AddSingleton<MN075Device>();
            serviceCollection.AddSingleton(_moduleTools);
            // Without a prior LoadData, no MN075ModuleData is registered in the container.
            if (_loadedData != null) serviceCollection.AddSingleton(_loadedData);
            serviceCollection.AddSingleton<DeviceState>();

            serviceCollection.AddSingleton<MainVM>();

            return serviceCollection.BuildServiceProvider();
        }

        public override JsonElement? SaveData()
        {
            // Before Model is read, data from LoadData is serialized back unchanged; with neither
            // a model nor loaded data, the result is null.
            return (_model?.GetData() ?? _loadedData) 
                is { } data ? JsonSerializer.SerializeToElement(data) : null;
        }
        
        public override void LoadData(JsonElement data) => _loadedData = data.Deserialize<MN075ModuleData>();
        public void Dispose()
        {
            // The container does not dispose instances it was handed, so the SPI device is
            // released here.
            _spiDevice?.Dispose();
            _services?.Dispose();
        }
    }

    public class MN075ModuleData
    {
        /// <summary>
        /// Each of the five register settings is required, so deserializing JSON that lacks one
        /// fails.
        /// </summary>
        public required Register0Settings Register0Settings { get; init; }
        public required Register1Settings Register1Settings { get; init; }
        public required Register2Settings Register2Settings { get; init; }
        public required Register3Settings Register3Settings { get; init; }
        public required Register4Settings Register4Settings { get; init; }
    }
}

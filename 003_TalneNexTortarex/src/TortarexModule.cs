using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using TalneNex.Tortarex.ViewModels;
using TalneNex.Tortarex.Views;
using TalneNex.Core;
using TalneNex.Core.Definition;
using TalneNex.Core.Devices;
using System;
using System.Device.Gpio;
using System.Text.Json;

namespace TalneNex.Tortarex
{
    public partial class TortarexModule : Module, IMessengerRegisterAll
    {
        private const int Cs = 0; //выбор чипа 0 или 1
        private const int Freq = 10_000_000; //10 МГц
        /// <summary>
        /// Mode 3 means clock idles high and data is sampled on the rising edge.
        /// </summary>
        private const int SpiMode = 3;
        private const int Bits = 8;

        private SpiDevice spiDevice = null!;
        private GpioDevice gpioDevice = null!;

        private readonly IServiceProvider serviceProvider;
        private readonly IMessenger messenger;

        public TortarexModule(IServiceProvider serviceProvider, SpiDeviceOptions? deviceOptions = null) : base(deviceOptions)
        {
            this.serviceProvider = serviceProvider;
            messenger = serviceProvider.GetRequiredService<IMessenger>();

            // Registered in the constructor so message handlers are active before Create runs.
            messenger.RegisterAll(this);
        }

        private TortarexVM moduleVM = null!;
        public override void Create(Ixvotor ixvotor, ref DeviceOptions deviceOptions)
        {
            // The device under ConnectionId must be an SpiDevice, or the cast throws.
            spiDevice = (SpiDevice)ixvotor.Devices[DeviceOptions.ConnectionId];

            // Missing saved settings fall back to "{}", which yields default options.
            var options = JsonSerializer.Deserialize<ConfigVM.Options>(ModuleOptions ?? "{}");
            // Deserialize returns null for JSON "null", so defaults are used then too.
            var moduleVM = new TortarexVM(this, options ?? new ConfigVM.Options());
            // The view model is registered as a singleton in the service collection.
            serviceProvider.GetRequiredService<IServiceCollection>().AddSingleton(moduleVM);
        }

        public override Control CreateControl(Ixvotor ixvotor, DeviceOptions deviceOptions)
        {
            return new TortarexView(ixvotor, deviceOptions);
        }

        public override Control CreateConfigControl()
        {
            return new TortarexConfigView();
        }


    }
}

/*
 * Exposes a six-pin parallel attenuator control as a pluggable module: the exported factory builds
 * a module, which lazily creates a view model and an Avalonia view bound to it. The view model
 * keeps a 6-bit number and a list of per-pin states in sync in both directions. It writes the pin
 * states to GPIO output pins either on demand or, with auto-write on, through a throttle
 * dispatcher. Saved settings travel as a record: LoadData stores it, the view model reads it once
 * on first Model access, and SaveData takes the live values once the model exists.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using TalneNex.Core;
using TalneNex.Core.Services;
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Device.Gpio;
using System.Text.Json;
using TalneNex.Core.Utils;
using TalneNex.Core.Devices;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;

namespace TalneNex.K1324PM1U
{
	/// <summary>
	/// Фабрика на создание экземпляров модулей управления аттенюатором К1324ПМ1У
	/// </summary>
	[Export(typeof(ModuleFactory))]
	[ModuleMetadata(
		Title = "Аттенюатор К1324ПМ1У",
		KitPartCategory = "Аттенюаторы",
		KitPartNumber = " PS-К1324ПМ1У-0605",
		Manufacturer = "ЭЛЕКТРОН-МАШ",
		ManufacturerPartNumber = "К1324ПМ1У",
		InterfaceType = InterfaceType.Parallel,
		ParallelPins = 6)]
	public class K1324PM1UModuleFactory : ModuleFactory
	{
		/// <summary>
		/// The cast assumes the host passes parallel device options; any other options type throws
		/// InvalidCastException here.
		/// </summary>
		public override K1324PM1UModule CreateInstance(IServiceProvider serviceProvider, DeviceOptions deviceOptions)
			=> new(serviceProvider, (ParallelDeviceOptions)deviceOptions);
	}

	/// <summary>
	/// Модуль управления аттенюатором К1324ПМ1У
	/// </summary>
	public sealed class K1324PM1UModule : ModuleInstance, IDisposable
	{
		#region Private
		private readonly IModuleTools _moduleTools;
		private readonly IParallelDeviceWrapper _parallelDevice;

		private K1324PM1UVM _model;
		private Control _control;
		/// <summary>
		/// Only read when Model is first built, so LoadData must run before the first access to
		/// Model or Control to take effect.
		/// </summary>
		private K1324PM1UModuleData _loadedData;
		#endregion

		public K1324PM1UModule(IServiceProvider serviceProvider, ParallelDeviceOptions deviceOptions)
		{
			_moduleTools = (IModuleTools)serviceProvider.GetService(typeof(IModuleTools));

			var deviceFactory = (IParallelDeviceFactory)serviceProvider.GetService(typeof(IParallelDeviceFactory));

			_parallelDevice = deviceFactory.CreateInstance(deviceOptions, PinMode.Output);
		}

		public K1324PM1UVM Model
			=> _model ??= new(_parallelDevice, _moduleTools, _loadedData);

		public override Control Control => _control ??= new Main() { DataContext = Model };

		public override JsonElement? SaveData()
		{
			// Before the view model exists, the loaded data is saved back unchanged; with neither
			// present, null is returned.
			var data = _model?.GetData() ?? _loadedData;
			return data != null ? JsonSerializer.SerializeToElement(data) : null;
		}

		public override void LoadData(JsonElement data) => _loadedData = JsonSerializer.Deserialize<K1324PM1UModuleData>(data);

		public void Dispose()
		{
			_model?.Dispose();
			_parallelDevice?.Dispose();
		}
	}

	public record K1324PM1UModuleData(uint Number, bool AutoWrite, int AutoWriteMaxRate);

	public class K1324PM1UVM : ViewModelBase, IDisposable
	{
		#region Fields
		private readonly IParallelDeviceWrapper _parallelDevice;
		private readonly IModuleTools _moduleTools;

		public static int PinCount { get => 6; }
		private bool _pinsStateChanging = false;

		private uint _number;
		private ThrottleDispatcher _autoWriteThrottleDispatcher;
		private bool _autoWrite;
		private int _autoWriteMaxRate = 10;
		#endregion

		public K1324PM1UVM(IParallelDeviceWrapper parallelDevice, IModuleTools moduleTools, K1324PM1UModuleData data = null)
		{
			_parallelDevice = parallelDevice;
			_moduleTools = moduleTools;

			// Извлечение номера из данных и контроль его валидности
			uint number;
			// Out-of-range stored numbers fall back to 0. The field is set directly, not through
			// Number, because PinsState does not exist yet and NumberChanged would index it.
			if (data != null) { number = data.Number; if (number > MaxNumber) number = 0; }
			else number = 0;
			_number = number;

			// The pin list is reversed, so PinsState[0] holds bit 5 (the most significant) and
			// PinsState[5] holds bit 0. Each Modifier is that bit's share of TransferCoefficient:
			// bit 5 gives -8, bit 0 gives -0.25.
			PinsState = new BindingList<PinState>(
				parallelDevice.Options.Pins.Reverse().Select(
					(p, i) => new PinState
					{
						Pin = p,
						State = (number & (1 << (PinCount - 1 - i))) > 0,
						Index = PinCount - (1 + i),
						Modifier = -0.25 * (int)Math.Pow(2, PinCount - 1 - i)
					}
					).ToList())
			{
				AllowNew = false,
				AllowRemove = false,
				AllowEdit = false
			};
			// PinState raises PropertyChanged, so toggling a State surfaces here as an ItemChanged
			// event and recomputes Number.
			PinsState.ListChanged += (_, _) => PinsStateChanged();

			// AutoWrite is applied after PinsState is built because enabling it queues
			// WriteParallel, which reads PinsState.
			if (data != null)
			{
				AutoWrite = data.AutoWrite;
				AutoWriteMaxRate = data.AutoWriteMaxRate;
			}
		}

		public static uint MaxNumber { get; } = (uint)Math.Pow(2, PinCount) - 1;

		public BindingList<PinState> PinsState { get; set; }
		public uint Number
		{
			get => _number;
			set
			{
				// NumberChanged runs even when the value is unchanged, so every assignment
				// refreshes pins and may queue a write.
				SetProperty(ref _number, VMUtils.Range(value, 0, MaxNumber));
				NumberChanged();
			}
		}
		/// <summary>
		/// Equals the sum of Modifier over set pins. For example, Number 5 (bits 0 and 2) gives
		/// -0.25 + -1 = -1.25.
		/// </summary>
		public double TransferCoefficient => Number / -4d;

		/// <summary>
		/// Номер, записанный в аттенюатор
		/// </summary>
		public uint? WrittenNumber { get; set; }

		/// <summary>
		/// true, если состояния выводов соответствуют записанному числу
		/// </summary>
		public bool PinsWritten => WrittenNumber == Number;

		public bool AutoWrite
		{
			get => _autoWrite;
			set
			{
				if (_autoWrite == value) return;

				if (value)
				{
					// The dispatcher is built with the current rate, and one write is queued at
					// once so the pins match Number as soon as auto-write turns on.
					_autoWriteThrottleDispatcher = new ThrottleDispatcher(AutoWriteMaxRate);
					_autoWriteThrottleDispatcher.Throttle(WriteParallel);
				}
				else
				{
					_autoWriteThrottleDispatcher?.Dispose();
					_autoWriteThrottleDispatcher = null;
				}

				SetProperty(ref _autoWrite, value);
			}
		}

		public int AutoWriteMaxRate
		{
			get => _autoWriteMaxRate;
			set
			{
				if (_autoWriteMaxRate == value) return;

				// A running dispatcher is replaced so the new rate takes effect; when auto-write
				// is off, the rate is only stored for the next enable.
				if (AutoWrite)
				{
					_autoWriteThrottleDispatcher?.Dispose();
					_autoWriteThrottleDispatcher = new ThrottleDispatcher(value);
				}

				SetProperty(ref _autoWriteMaxRate, value);
			}
		}

		/// <summary>
		/// Состояния выводов обновляются на основании значения Number
		/// </summary>
		private void NumberChanged()
		{
			// The flag stops each single pin update from recomputing Number out of half-updated
			// pins while the loop runs.
			_pinsStateChanging = true;
			for (int i = 0; i < PinCount; i++)
				PinsState[PinCount - 1 - i].State = (Number & (1 << i)) > 0;
			_pinsStateChanging = false;

			// Once the pins match Number, this call recomputes the same value, so it does not set
			// Number again.
			PinsStateChanged();

			if (AutoWrite) _autoWriteThrottleDispatcher.Throttle(WriteParallel);

			OnPropertyChanged(nameof(TransferCoefficient));
			OnPropertyChanged(nameof(PinsWritten));
		}

		/// <summary>
		/// Если состояния выводов изменились, то обновляется значение Number
		/// </summary>
		private void PinsStateChanged()
		{
			// Во избежании парадокса коррелирующих обновлений
			if (_pinsStateChanging) return;

			// Rebuilds the number from the pins. For example, only PinsState[5] and PinsState[3]
			// set gives bits 0 and 2, so n = 5.
			uint n = 0;
			for (int i = 0; i < PinCount; i++)
			{
				var bit = (uint)((PinsState[PinCount - 1 - i].State ? 1 : 0) << i);
				n |= bit;
			}
			if (Number != n) Number = n;
		}

		public void WriteParallel()
		{
			try
			{
				for (int i = 0; i < _parallelDevice.Pins.Length; i++)
				{
					GpioPin pin = _parallelDevice.Pins[i];
					// Device pin i carries bit i, read from the reversed PinsState position.
					var currentPinState = PinsState[PinCount - 1 - i].State;

					if (pin.GetPinMode() != PinMode.Output)
						pin.SetPinMode(PinMode.Output);

					pin.Write(currentPinState);
				}

				// Reached only if every pin was written; on failure WrittenNumber keeps its old
				// value, so PinsWritten stays false.
				WrittenNumber = Number;
				OnPropertyChanged(nameof(PinsWritten));
			}
			catch (Exception ex)
			{
				_moduleTools.LogErrorAndShowMessage(ex, $"Ошибка\n{ex.ToShortString()}");
			}
		}

		public void Dispose()
		{
			_autoWriteThrottleDispatcher?.Dispose();
		}

		public K1324PM1UModuleData GetData() => new(Number, AutoWrite, AutoWriteMaxRate);
	}

	public partial class PinState : ObservableObject
	{
		public required ParallelPin Pin { get; init; }
		[ObservableProperty]
		private bool _state;
		public int Index { get; init; }
		public double Modifier { get; init; }
	}
}

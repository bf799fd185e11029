/*
 * Backs a generic SPI panel with three groups of fields (write, read and response), each showing
 * one value in binary, decimal and hex plus a bit count. The change observers keep each group's
 * bases in step. The commands send only the hex text to the SPI device, and a command that gets a
 * reply stores it as response hex, whose observer then fills in the other response fields. GetData
 * saves the two hex inputs, and the constructor restores them.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TalneNex.Core;
using System.Reactive.Disposables;
using TalneNex.Core.Services;
using TalneNex.Core.Utils;
using System.Globalization;

using static TalneNex.Core.Utils.BinaryUtils;

namespace TalneNex.GenericSPI.ViewModels
{
    public partial class GenericSPIVM : ViewModelBase, IDisposable
    {
        /// <summary>
        /// The device that all three commands send through.
        /// </summary>
        private readonly ISpiDevice _spi;
        private readonly IModuleTools _moduleTools;
        private readonly CompositeDisposable _disposable = new();

        public GenericSPIVM(ISpiDevice spi, IModuleTools moduleTools, GenericSPIModuleData? data = null)
        {
            _spi = spi;
            _moduleTools = moduleTools;
            if(data != null)
            {
                // Setting these runs the hex observers, which rebuild the decimal, binary and
                // bit-count fields from the saved hex. With no data, the field defaults below
                // stand.
                HexWriteValue = data.HexWriteValue;
                HexReadValue = data.HexReadValue;
            }
        }

        #region Write Form Bindings
        [ObservableProperty] private string _binWriteValue = "1101111010101101";
        [ObservableProperty] private string _decWriteValue = "57005";
        [ObservableProperty] private string _hexWriteValue = "DEAD";
        /// <summary>
        /// Set only by the hex observer, from the hex digit count rather than from the value.
        /// </summary>
        [ObservableProperty] private string _bitsWriteValue = "16";
        #endregion

        #region Read Form Bindings
        [ObservableProperty] private string _binReadValue = "1011111011101111";
        [ObservableProperty] private string _decReadValue = "48879";
        [ObservableProperty] private string _hexReadValue = "BEEF";
        [ObservableProperty] private string _bitsReadValue = "16";
        #endregion

        #region Responce Form Bindings
        /// <summary>
        /// These start empty and are first filled when a command sets the response hex.
        /// </summary>
        [ObservableProperty] private string _binResponceValue = "";
        [ObservableProperty] private string _decResponceValue = "";
        [ObservableProperty] private string _hexResponceValue = "";
        [ObservableProperty] private string _bitsResponceValue = "";
        #endregion

        #region Write Form Bindings Observers
        /// <summary>
        /// Each observer writes the other two bases. The binary and decimal ones fire the others'
        /// observers in turn, and the generated setters skip unchanged values, so the chain stops
        /// once all three agree; the hex one sets the other two without their observers, so these
        /// never write the hex back without its leading zeros. Text that fails to parse leaves the
        /// other fields as they were.
        /// </summary>
        partial void OnBinWriteValueChanged(string value)
        {
            // Example: "111110100" parses to 500, which gives decimal "500" and hex "1F4".
            if (long.TryParse(value, NumberStyles.BinaryNumber, null, out long parsed_long))
            {
                DecWriteValue = parsed_long.ToString();
                HexWriteValue = parsed_long.ToString("X");
            }
        }

        partial void OnDecWriteValueChanged(string value)
        {
            if (long.TryParse(value, out long parsed_long))
            {
                // The result has no leading zeros: 500 gives "111110100".
                BinWriteValue = Convert.ToString(parsed_long, 2);
                HexWriteValue = parsed_long.ToString("X");
            }
        }

        partial void OnHexWriteValueChanged(string value)
        {
            if (long.TryParse(value, NumberStyles.HexNumber, null, out long parsed_long))
            {
                SetProperty(ref _decWriteValue, parsed_long.ToString(), nameof(DecWriteValue));
                SetProperty(ref _binWriteValue, Convert.ToString(parsed_long, 2), nameof(BinWriteValue));
                // Leading zeros count here: "1F4" gives 12 bits and "00FF" gives 16. Typing 500 in
                // decimal sets the hex to "1F4", which reaches this line and gives 12.
                BitsWriteValue = (HexWriteValue.Length * 4).ToString();
            }
        }
        #endregion

        #region Read Form Bindings Observers
        /// <summary>
        /// The read group follows the same rules as the write group.
        /// </summary>
        partial void OnBinReadValueChanged(string value)
        {
            if (long.TryParse(value, NumberStyles.BinaryNumber, null, out long parsed_long))
            {
                DecReadValue = parsed_long.ToString();
                HexReadValue = parsed_long.ToString("X");
            }
        }

        partial void OnDecReadValueChanged(string value)
        {
            if (long.TryParse(value, out long parsed_long))
            {
                BinReadValue = Convert.ToString(parsed_long, 2);
                HexReadValue = parsed_long.ToString("X");
            }
        }

        partial void OnHexReadValueChanged(string value)
        {
            if (long.TryParse(value, NumberStyles.HexNumber, null, out long parsed_long))
            {
                SetProperty(ref _decReadValue, parsed_long.ToString(), nameof(DecReadValue));
                SetProperty(ref _binReadValue, Convert.ToString(parsed_long, 2), nameof(BinReadValue));
                BitsReadValue = (HexReadValue.Length * 4).ToString();
            }
        }
        #endregion

        #region Responce Form Bindings Observers
        /// <summary>
        /// The response group follows the same rules; its hex usually comes from a command rather
        /// than from typing.
        /// </summary>
        partial void OnBinResponceValueChanged(string value)
        {
            if (long.TryParse(value, NumberStyles.BinaryNumber, null, out long parsed_long))
            {
                DecResponceValue = parsed_long.ToString();
                HexResponceValue = parsed_long.ToString("X");
            }
        }

        partial void OnDecResponceValueChanged(string value)
        {
            if (long.TryParse(value, out long parsed_long))
            {
                BinResponceValue = Convert.ToString(parsed_long, 2);
                HexResponceValue = parsed_long.ToString("X");
            }
        }

        partial void OnHexResponceValueChanged(string value)
        {
            if (long.TryParse(value, NumberStyles.HexNumber, null, out long parsed_long))
            {
                SetProperty(ref _decResponceValue, parsed_long.ToString(), nameof(DecResponceValue));
                SetProperty(ref _binResponceValue, Convert.ToString(parsed_long, 2), nameof(BinResponceValue));
                BitsResponceValue = (HexResponceValue.Length * 4).ToString();
            }
        }
        #endregion

        #region Methods / Commands
        [RelayCommand]
        private void Write()
        {
            // Only the hex form is sent; the binary and decimal fields matter only because editing
            // them rewrites this hex.
            _spi.Write(ConvertStringToByteSpan(HexWriteValue));
        }

        [RelayCommand]
        private void WriteFullDuplex()
        {
            // The reply is as long as the data sent, one byte per two hex digits rounded up: "DEAD"
            // gives 2 bytes, "1F4" too.
            Span<byte> responce = new byte[(HexWriteValue.Length + 1)/2];

            // The reply is written into the buffer passed as the second argument.
            _spi.TransferFullDuplex(ConvertStringToByteSpan(HexWriteValue), responce);
            // Setting the hex fires its observer, which fills the decimal, binary and bit-count
            // response fields.
            HexResponceValue = ConvertToHexString(responce);
        }

        [RelayCommand]
        private void WriteThenRead()
        {
            // This buffer is sized from the read hex, not the write hex, so the read hex sets how
            // many bytes are read back.
            Span<byte> responce = new byte[(HexReadValue.Length + 1)/2];
            // The buffer starts out holding the read value's bytes before the transfer.
            ConvertStringToByteSpan(HexReadValue).CopyTo(responce);

            _spi.WriteThenRead(ConvertStringToByteSpan(HexWriteValue), responce);
            HexResponceValue = ConvertToHexString(responce);
        }
        #endregion

        /// <summary>
        /// Disposes whatever has been registered in the composite.
        /// </summary>
        public void Dispose() => _disposable.Dispose();

        /// <summary>
        /// Only the two hex inputs are saved; the constructor rebuilds the other forms from them
        /// through the hex observers.
        /// </summary>
        internal GenericSPIModuleData GetData() => new GenericSPIModuleData(HexWriteValue, HexReadValue);
    }
}

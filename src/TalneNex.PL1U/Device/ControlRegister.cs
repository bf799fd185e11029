/*
 * Packs a 48-bit device control word into one ulong and exposes each bit field as a typed property
 * that reads or rewrites its bits in place through BinaryUtils. Several properties address the
 * same bits at different widths, so setting one changes what the overlapping ones return. GetBytes
 * serialises the packed word for PL1UDevice to send over SPI.
 */
using TalneNex.Core.Utils;
using System;

namespace TalneNex.PL1U.Device
{
    public struct ControlRegister
    {
        /// <summary>
        /// Holds every field, and the properties read and modify it in place; because this is a
        /// struct, each copy carries its own independent value.
        /// </summary>
        private ulong _register;

        public ControlRegister()
        {
            _register = 0;
        }

        public ControlRegister(ulong register)
        {
            // Masked with CreateBitmask<ulong>(48) so that only the bits the properties address (0
            // through 47) are kept from the caller's value.
            _register = register & BinaryUtils.CreateBitmask<ulong>(48);
        }

        public OutputMultiplexerOperatingMode OutputMultiplexerOperatingMode
        {
            get => (OutputMultiplexerOperatingMode)BinaryUtils.GetBits(_register, 0, 3);
            set => BinaryUtils.SetBits(ref _register, 0, 3, (ulong)value);
        }

        public bool MultiplexerEnable
        {
            get => BinaryUtils.GetBit(_register, 3);
            set => BinaryUtils.SetBit(ref _register, 3, value);
        }

        /// <summary>
        /// Bits 5–9, so values run 0–31; bit 4, between MultiplexerEnable and this field, is
        /// covered by no property.
        /// </summary>
        public byte CaptureDetectorDividerDivisionFactor
        {
            get => (byte)BinaryUtils.GetBits(_register, 5, 5);
            set => BinaryUtils.SetBits(ref _register, 5, 5, (ulong)value);
        }

        public bool CaptureDetectorOperatingMode
        {
            get => BinaryUtils.GetBit(_register, 10);
            set => BinaryUtils.SetBit(ref _register, 10, value);
        }

        public bool CurrentSettingModeOfTheCurrentSwitch
        {
            get => BinaryUtils.GetBit(_register, 11);
            set => BinaryUtils.SetBit(ref _register, 11, value);
        }

        /// <summary>
        /// Five-bit view of bits 12–16, the same bits that Cp3Cs, Cp2Cm, Cp2Cs, Cp1Cs0 and Cp1Cs1
        /// expose one at a time; setting this to 1 sets Cp3Cs and clears the other four.
        /// </summary>
        public byte CurrentSettingModeForCurrentSectionsOfTheCurrentSwitch
        {
            get => (byte)BinaryUtils.GetBits(_register, 12, 5);
            set => BinaryUtils.SetBits(ref _register, 12, 5, (ulong)value);
        }

        public bool Cp3Cs
        {
            get => BinaryUtils.GetBit(_register, 12);
            set => BinaryUtils.SetBit(ref _register, 12, value);
        }

        public bool Cp2Cm
        {
            get => BinaryUtils.GetBit(_register, 13);
            set => BinaryUtils.SetBit(ref _register, 13, value);
        }

        public bool Cp2Cs
        {
            get => BinaryUtils.GetBit(_register, 14);
            set => BinaryUtils.SetBit(ref _register, 14, value);
        }

        public bool Cp1Cs0
        {
            get => BinaryUtils.GetBit(_register, 15);
            set => BinaryUtils.SetBit(ref _register, 15, value);
        }

        public bool Cp1Cs1
        {
            get => BinaryUtils.GetBit(_register, 16);
            set => BinaryUtils.SetBit(ref _register, 16, value);
        }

        /// <summary>
        /// Bits 17–22, so values run 0–63; bit 23 is covered by no property.
        /// </summary>
        public byte ReferenceDividerDivisionFactor
        {
            get => (byte)BinaryUtils.GetBits(_register, 17, 6);
            set => BinaryUtils.SetBits(ref _register, 17, 6, (ulong)value);
        }

        /// <summary>
        /// Thirteen bits at 24–36, so values run 0–8191.
        /// </summary>
        public ushort InputFrequencyDivisionFactor
        {
            get => (ushort)BinaryUtils.GetBits(_register, 24, 13);
            set => BinaryUtils.SetBits(ref _register, 24, 13, (ulong)value);
        }

        /// <summary>
        /// Three-bit view of bits 37–39, the same bits as Pfd3C0, Pfd2C0 and Pfd1C0.
        /// </summary>
        public byte CurrentSwitchSections
        {
            get => (byte)BinaryUtils.GetBits(_register, 37, 3);
            set => BinaryUtils.SetBits(ref _register, 37, 3, (ulong)value);
        }

        public bool Pfd3C0
        {
            get => BinaryUtils.GetBit(_register, 37);
            set => BinaryUtils.SetBit(ref _register, 37, value);
        }

        public bool Pfd2C0
        {
            get => BinaryUtils.GetBit(_register, 38);
            set => BinaryUtils.SetBit(ref _register, 38, value);
        }

        public bool Pfd1C0
        {
            get => BinaryUtils.GetBit(_register, 39);
            set => BinaryUtils.SetBit(ref _register, 39, value);
        }

        public FpdAndCurrentSwitchesOperatingMode FpdAndCurrentSwitchesOperatingMode
        {
            get => (FpdAndCurrentSwitchesOperatingMode)BinaryUtils.GetBits(_register, 40, 2);
            set => BinaryUtils.SetBits(ref _register, 40, 2, (ulong)value);
        }

        /// <summary>
        /// Three-bit view of bits 42–44, the same bits as Pfd3En, Pfd2En and Pfd1En.
        /// </summary>
        public byte FrequencyPhaseDetectorSections
        {
            get => (byte)BinaryUtils.GetBits(_register, 42, 3);
            set => BinaryUtils.SetBits(ref _register, 42, 3, (ulong)value);
        }

        public bool Pfd3En
        {
            get => BinaryUtils.GetBit(_register, 42);
            set => BinaryUtils.SetBit(ref _register, 42, value);
        }

        public bool Pfd2En
        {
            get => BinaryUtils.GetBit(_register, 43);
            set => BinaryUtils.SetBit(ref _register, 43, value);
        }

        public bool Pfd1En
        {
            get => BinaryUtils.GetBit(_register, 44);
            set => BinaryUtils.SetBit(ref _register, 44, value);
        }

        /// <summary>
        /// Gathers bits 44, 43, 42, 39, 38 and 37 into value bits 0 to 5 in that order, skipping
        /// bits 40–41, which hold FpdAndCurrentSwitchesOperatingMode. It therefore overlaps
        /// FrequencyPhaseDetectorSections and CurrentSwitchSections, but with their bit order
        /// reversed.
        /// </summary>
        public OutputCurrentOfCurrentSwitch OutputCurrentOfCurrentSwitch
        {
            get
            {
                return (OutputCurrentOfCurrentSwitch)(((Convert.ToByte(BinaryUtils.GetBit(_register, 44)) << 0) |
                                                       (Convert.ToByte(BinaryUtils.GetBit(_register, 43)) << 1) |
                                                       (Convert.ToByte(BinaryUtils.GetBit(_register, 42)) << 2) |
                                                       (Convert.ToByte(BinaryUtils.GetBit(_register, 39)) << 3) |
                                                       (Convert.ToByte(BinaryUtils.GetBit(_register, 38)) << 4) |
                                                       (Convert.ToByte(BinaryUtils.GetBit(_register, 37)) << 5)));
            }
            set
            {
                // Each value bit goes back to the register bit the getter reads it from. For
                // example, 5 (binary 000101) sets bits 44 and 42 and clears bits 43, 39, 38 and
                // 37, and the getter then returns 5. Value bits above bit 5 are not written.
                BinaryUtils.SetBit(ref _register, 44, BinaryUtils.GetBit((byte)value, 0));
                BinaryUtils.SetBit(ref _register, 43, BinaryUtils.GetBit((byte)value, 1));
                BinaryUtils.SetBit(ref _register, 42, BinaryUtils.GetBit((byte)value, 2));
                BinaryUtils.SetBit(ref _register, 39, BinaryUtils.GetBit((byte)value, 3));
                BinaryUtils.SetBit(ref _register, 38, BinaryUtils.GetBit((byte)value, 4));
                BinaryUtils.SetBit(ref _register, 37, BinaryUtils.GetBit((byte)value, 5));
            }
        }

        public PreDividerFrequencyOperatingMode PreDividerFrequencyOperatingMode
        {
            // Bits 45–46; bit 47, just above this field, is ChipMode.
            get => (PreDividerFrequencyOperatingMode)BinaryUtils.GetBits(_register, 45, 2);
            set => BinaryUtils.SetBits(ref _register, 45, 2, (ulong)value);
        }

        public bool ChipMode
        {
            get => BinaryUtils.GetBit(_register, 47);
            set => BinaryUtils.SetBit(ref _register, 47, value);
        }

        public ulong Register => _register;

        public byte[] GetBytes()
        {
            // Produces the byte form that PL1UDevice.Write passes to the SPI device unchanged.
            return BinaryUtils.GetBytes48(_register);
        }

        /// <summary>
        /// All-zero register built by the parameterless constructor.
        /// </summary>
        public static readonly ControlRegister Default = new();
    }
}

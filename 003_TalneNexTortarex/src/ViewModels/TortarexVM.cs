using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using DynamicData;
using TalneNex.Tortarex.Registers;
using static TalneNex.Tortarex.Registers.Adc;
using static TalneNex.Tortarex.Registers.Adc.REG;
using static TalneNex.Tortarex.Registers.Adc.REG.ADM;
using static TalneNex.Tortarex.Registers.Adc.REG.CH;
using static TalneNex.Tortarex.Registers.Adc.REG.COM;
using static TalneNex.Tortarex.Registers.Adc.REG.CH.FLT;

namespace TalneNex.Tortarex.ViewModels
{
    public partial class TortarexVM(TortarexModule module, ConfigVM.Options options) : ObservableRecipient
    {

        public void Send(CMM.MODE mode)
        {
            // The mode value is truncated to a single byte before sending.
            module.Send((byte)mode);
        }

        public byte Receive()
        {
            // Returns one raw byte read from the bus.
            return module.Receive();
        }

        public void Send(REGISTER register, uint value)
        {
            // The register's data width is handled by the module.
            module.Send(register, value);
        }

        public uint Receive(REGISTER register)
        {
            return module.Receive(register);
        }

        // Команда выбора ADC-регистра
        public void Reg(REGISTER register)
        {
            module.Send(register);
        }

    }
}

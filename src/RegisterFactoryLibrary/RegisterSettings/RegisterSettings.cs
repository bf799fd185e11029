/*
 * Observable, editable set of named segments for one register id that converts to and from a
 * Register. ToRegister and FromRegister hand the same segment objects across, so editing a value
 * on one side changes the bits of the other. Clone instead gives each segment its own copy.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using RegisterFactoryLibrary.DataSegments;
using RegisterFactoryLibrary.Registers;

namespace RegisterFactoryLibrary.RegisterSettings;

public partial class RegisterSettings : ObservableObject, IRegisterSettings
{
    /// <summary>
    /// The toolkit generates an observable Segments property from this field.
    /// </summary>
    [ObservableProperty]
    public Dictionary<string, IDataSegment> _segments;
    public uint _id { get; private set; }

    public RegisterSettings(uint _id)
    {
        this._id = _id;
        _segments = new Dictionary<string, IDataSegment>();
    }

    /// <summary>
    /// A duplicate name throws from Dictionary.Add.
    /// </summary>
    public void AddSegment(string name, IDataSegment segment) => _segments.Add(name, segment);

    public RegisterSettings FromRegister(Register register)
    {
        // The result takes this object's id, not the register's.
        RegisterSettings registerSettings = new RegisterSettings(_id);

        foreach (var segment in register._segments)
        {
            registerSettings._segments.Add(segment.Key, segment.Value);
        }

        return registerSettings;
    }

    IRegisterSettings IRegisterSettings.FromRegister(IRegister register)
    {
        // Throws InvalidCastException for any IRegister that is not a boxed Register.
        return FromRegister((Register)register);
    }

    public IRegister ToRegister()
    {
        var register = new Register(_id);

        foreach (var segment in _segments)
        {
            register.AddSegment(segment.Key, segment.Value);
        }

        return register;
    }

    public RegisterSettings Clone()
    {
        var clonedRegisterSettings = new RegisterSettings(this._id);

        foreach (var segment in _segments)
        {
            // Entries are typed IDataSegment, so only a null one fails here.
            if (segment.Value is IDataSegment cloneable)
            {
                clonedRegisterSettings.Segments.Add(segment.Key, cloneable.Clone());
            }
            else
            {
                throw new InvalidOperationException("Segment does not support cloning.");
            }
        }

        return clonedRegisterSettings;
    }
}

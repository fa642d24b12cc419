/*
 * Models one I/O channel with a fixed kind, number, size, name and text formatter, plus a value,
 * active flag, diagnosis and extra info that raise change notifications. Value and IsActive also
 * fire their own typed events, after the property notification. A setter that receives the current
 * value returns early and raises nothing, so listeners only hear about real changes.
 */
namespace Zallevia.CPX.Control.Model
{
  public enum IOChannelType
  {
    ForceInput,

    ForceOutput,

    IdleOutput,

    FailSafeOutput
  }

  public delegate void IOChannelValueChangedEventHandler(IOChannel channel);

  public delegate void IOChannelActiveChangedEventHandler(IOChannel channel);

  public class IOChannel : ModelBase
  {
    private ulong _value;

    private bool _isActive;

    private int _diagnosis;

    private string _additionalInfo;

    public event IOChannelValueChangedEventHandler ValueChanged;

    public event IOChannelActiveChangedEventHandler IsActiveChanged;

    public IOChannel(IOChannelType type, int channelNumber, int size, string name, IIOChannelFormat format)
    {
      Type = type;
      ChannelNumber = channelNumber;
      Size = size;
      Name = name;
      Format = format;
    }

    /// <summary>
    /// Raw channel value as an unsigned 64-bit number; turning it into text or back is left to
    /// Format.
    /// </summary>
    public ulong Value
    {
      get { return _value; }
      set
      {
        if (_value == value) { return; }
        _value = value;
        OnPropertyChanged("Value");
        if (ValueChanged != null) { ValueChanged(this); }
      }
    }

    public bool IsActive
    {
      get { return _isActive; }
      set
      {
        if (_isActive == value) { return; }
        _isActive = value;
        OnPropertyChanged("IsActive");
        if (IsActiveChanged != null) { IsActiveChanged(this); }
      }
    }

    public int Diagnosis
    {
      get { return _diagnosis; }
      set
      {
        if (_diagnosis == value) { return; }
        _diagnosis = value;
        OnPropertyChanged("Diagnosis");
      }
    }
    
    public IOChannelType Type { get; set; }

    public int ChannelNumber { get; set; }

    public int Size { get; set; }

    public string Name { get; set; }

    public IIOChannelFormat Format { get; set; }

    public string AdditionalInfo
    {
      get { return _additionalInfo; }
      set
      {
        if (_additionalInfo == value) { return; }
        _additionalInfo = value;
        OnPropertyChanged("AdditionalInfo");
      }
    }
    
    /// <summary>
    /// Goes through the Value setter, so a nonzero value raises both the notification and
    /// ValueChanged, while a value already at zero raises nothing.
    /// </summary>
    public void ResetToDefault()
    {
      Value = 0;
    }
  }
}

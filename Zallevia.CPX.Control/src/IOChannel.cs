/*
 * Holds one I/O channel's fixed description (kind, number, size, name, format) with its diagnosis
 * code, current value and active state. Listeners learn of changes through two events. Value
 * raises ValueChanged on every assignment. IsActive raises IsActiveChanged only when the state
 * flips.
 */
using System;
using System.Windows;

namespace Zallevia.CPX.Control
{
    public delegate void IOChannelValueChangedEventHandler(IOChannel channel);
    public delegate void IOChannelActiveChangedEventHandler(IOChannel channel);
    public enum IOChannelType
    {
        /// <summary>
        /// ForceInput is pinned to 0, and the other kinds follow as 1, 2 and 3 in declaration
        /// order.
        /// </summary>
        ForceInput = 0,
        ForceOutput,
        IdleOutput,
        FailSafeOutput
    }

    public class IOChannel
    {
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

        public IOChannelType Type { get; set; }
        public int ChannelNumber { get; set; }
        public int Size { get; set; }        
        public string Name { get; set; }
        public IIOChannelFormat Format { get; set; }
        public int Diagnosis { get; set; }
        private ulong _Value;
        private bool _IsActive;

        public ulong Value
        {
            get { return _Value; }
            set
            {
                // The event fires even when the same value is written again, so handlers must
                // tolerate repeated notifications.
                _Value = value;
                if (ValueChanged != null)
                    ValueChanged(this);
            }
        }
        public bool IsActive
        {
            get { return _IsActive; }
            set {
                // Unlike Value, this guard makes a repeated assignment of the same state raise no
                // event.
                if (_IsActive != value)
                {
                    _IsActive = value;
                    if (IsActiveChanged != null)
                        IsActiveChanged(this);
                }
            }
        }

    }
}

/*
 * Holds one parameter's channel, address, name, raw data, default, type and visibility strings.
 * Setting Data notifies twice: first DataChanged with null event args, then a property change for
 * bindings.
 */
namespace Zallevia.CPX.Control
{
    using System;

    public class CustomParameter2CI2DO : Model.ModelBase
    {
        public event EventHandler DataChanged;

        public int Channel { get; set; }

        public int Address { get; set; }

        public string Name { get; set; }

        private byte[] _Data;

        public byte[] Data
        {
            get
            {
                return _Data;
            }
            set
            {
                // The array reference is stored, so both notifications fire on every set, even for
                // the same array, while changing bytes inside the array raises nothing.
                _Data = value;
                if (DataChanged != null)
                {
                    DataChanged(this, null);
                }
                OnPropertyChanged("Data");
            }
        }
        public byte[] Default { get; set; }

        public CustomParameter2CI2DODataType Type { get; set; }

        public string[] Visibilities { get; set; }

        private bool _ReadOnly;
        public bool ReadOnly
        {
            get
            {
                return _ReadOnly;
            }
            set
            {
                // Unlike Data, ReadOnly raises no change notification.
                _ReadOnly = value;
            }
        }
    }
}

/*
 * Presents a bitmask parameter as a list of checkboxes, one per text entry of the parameter.
 * CheckBoxEditorVM builds its items once, in its constructor. Each CheckBoxEditorItem reads and
 * writes one bit of the shared ParameterInstance.Value, chosen by its entry's Index. Each item
 * also raises Value again whenever the parameter reports a change, so a write through one checkbox
 * refreshes every other checkbox bound to the same parameter.
 */
using Zallevia.CPX.IniParser;
using Zallevia.SimplePropertyGrid;
using System;
using System.Collections.Generic;

namespace Zallevia.CPX.Control.View.PropertyEditorVMs
{
    class CheckBoxEditorVM : IMultiCheckBoxEditorVM
    {
        private ParameterInstance parameter;

        public CheckBoxEditorVM(ParameterInstance parameter)
        {
            this.parameter = parameter;
            _Items = new List<ICheckBoxEditorVM>();
            // A parameter without Text leaves Items as an empty list rather than null.
            if (parameter.Text != null)
            {
                foreach (var entry in parameter.Text.Items)
                {
                    // Entries whose text is "#" get no checkbox.
                    if (entry.ToString() != "#")
                        _Items.Add(new CheckBoxEditorItem(parameter, entry));
                }
            }
        }

        private List<ICheckBoxEditorVM> _Items;
        /// <summary>
        /// Gets the items.
        /// </summary>
        /// <value>
        /// The items.
        /// </value>
        public List<ICheckBoxEditorVM> Items
        {
            get
            {
                return _Items;
            }
        }
    }


    class CheckBoxEditorItem : ViewModelBase, ICheckBoxEditorVM
    {
        private ParameterInstance parameter;
        private CPXIniParamTextEntry textEntry;

        public CheckBoxEditorItem(ParameterInstance parameter, CPXIniParamTextEntry textEntry)
        {
            this.parameter = parameter;
            // Every item subscribes to the same parameter, so one parameter holds one handler per
            // checkbox.
            this.parameter.ValueChanged += parameter_ValueChanged;
            this.textEntry = textEntry;
        }


        #region ICheckBoxEditorVM Members

        public string Caption
        {
            get
            {
                // The caption is the entry's Text converted to a string.
                return this.textEntry.Text.ToString();
            }
        }

        private void parameter_ValueChanged(object sender, EventArgs e)
        {
            // Only Value is raised, because a parameter change can only alter which bits are set
            // and never the caption.
            this.FirePropertyChanged("Value");
        }

        /// <summary>
        /// textEntry.Index selects the bit, e.g. Index 3 gives mask 8.
        /// </summary>
        public bool Value
        {
            get
            {
                var mask = 1L << (int)this.textEntry.Index;
                return (this.parameter.Value & mask) != 0;
            }
            set
            {
                if (value)
                {
                    var mask = 1L << (int)this.textEntry.Index;
                    // OR sets the selected bit and keeps all the others; e.g. value 9 with Index 2
                    // gives 13.
                    this.parameter.Value = this.parameter.Value | mask;
                }
                else
                {
                    var mask = 1L << (int)this.textEntry.Index;
                    // XOR with all ones inverts the mask, so the AND clears only the selected bit,
                    // e.g. value 13 with Index 2 gives 9.
                    mask = mask ^ -1L; // flip all bits in mask
                    this.parameter.Value = this.parameter.Value & mask;
                }

            }
        }

        #endregion
    }

}

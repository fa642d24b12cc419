/*
 * Shows the system-level parameters of the assigned settings object and rebuilds them whenever its
 * bus master changes. The setter ignores null, moves the subscription to the new settings and
 * builds the list at once.
 */
using Zallevia.CPX.Control.View.PropertyEditorVMs;
using System;
using System.Windows.Controls;

namespace Zallevia.CPX.Control.View
{
    /// <summary>
    /// Interaction logic for SystemParameterView.xaml
    /// </summary>
    public partial class SystemParameterView : UserControl
    {
        public SystemParameterView()
        {
            InitializeComponent();
        }

        private SystemSettings _SystemSettings;

        /// <summary>
        /// Gets or sets the system settings.
        /// </summary>
        /// <value>
        /// The system settings.
        /// </value>
        public SystemSettings SystemSettings
        {
            get { return _SystemSettings; }
            set
            {
                if (value != null)
                {
                    if (_SystemSettings != null)
                        _SystemSettings.CBusMasterChanged -= _SystemSettings_CBusMasterChanged;
                    _SystemSettings = value;

                    _SystemSettings.CBusMasterChanged += _SystemSettings_CBusMasterChanged;
                    // The handler is called directly with null arguments so the section fills
                    // immediately rather than waiting for the first master change.
                    _SystemSettings_CBusMasterChanged(null, null);
                }
            }
        }

        private void _SystemSettings_CBusMasterChanged(object sender, EventArgs e)
        {
            sectionSystem.Items.Clear();
            // Settings without a parameter list get a single text placeholder in place of editors.
            if (this.SystemSettings != null && this.SystemSettings.SystemParameters != null)
            {
                foreach (var param in this.SystemSettings.SystemParameters)
                {
                    sectionSystem.Items.Add(param.GetParameterPropertyControl());
                }
            }
            else
            {
                sectionSystem.Items.Add("No master module loaded");
            }
        }

    }
}

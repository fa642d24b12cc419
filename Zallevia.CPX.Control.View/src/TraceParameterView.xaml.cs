/*
 * Lists the trace parameters of a SystemSettings object, with one property-grid editor control per
 * parameter. A control is built for each parameter whenever settings are assigned.
 */
using System.Windows;
using System.Windows.Controls;
using Zallevia.SimplePropertyGrid;
using Zallevia.CPX.Control.View.PropertyEditorVMs;

namespace Zallevia.CPX.Control.View
{
    public partial class TraceParameterView : UserControl
    {
        private SystemSettings _SystemSettings;
        public TraceParameterView()
        {
            InitializeComponent();
        }

        public SystemSettings SystemSettings
        {
            get
            {
                return _SystemSettings;
            }
            set
            {
                // A null value is ignored, so the previous settings and their editors stay in
                // place.
                if (value !=null)
                {
                    _SystemSettings = value;
                    // The list is cleared first, so assigning settings again, even the same ones,
                    // rebuilds the editors instead of appending duplicates.
                    trace.Items.Clear();
                    foreach (var parameter in _SystemSettings.TraceParameters)
                    {
                        trace.Items.Add(PropertyEditorTools.GetParameterPropertyControl(parameter));
                    }
                }
            }
        }
    }
}

/*
 * Browses a module catalog grouped into named lists. Setting Catalog fills the filter combo box
 * with the list names and selects the first one. That selection then places the matching list into
 * CurrentList, which the XAML binds against. S, M and L buttons act like radio buttons: each
 * animates ItemSize and toggles two detail visibilities. Pressing on a selected module starts a
 * drag carrying the ModuleInstance, and a double click raises ModuleDoubleClicked.
 */
using System.Windows.Media.Animation;
using System.Windows;
using System.Windows.Controls.Primitives;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace Zallevia.CPX.Control.View
{
    /// <summary>
    /// Delegate for ModuleDoubleClicked; receives the module that was double-clicked.
    /// </summary>
    public delegate void ModuleEventHandler(ModuleInstance module);

    public partial class CatalogView : UserControl
    {
        private Catalog _Catalog;

        public static readonly DependencyProperty CurrentListProperty =
               DependencyProperty.Register("CurrentList", typeof(List<ModuleInstance>), typeof(CatalogView),
                            new UIPropertyMetadata(null));

        public static readonly DependencyProperty ItemSizeProperty =
                DependencyProperty.Register("ItemSize", typeof(double), typeof(CatalogView),
                            new UIPropertyMetadata(50.0));

        public static readonly DependencyProperty Details1VisibilityProperty =
               DependencyProperty.Register("Details1Visibility", typeof(Visibility), typeof(CatalogView),
                            new UIPropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty Details2VisibilityProperty =
               DependencyProperty.Register("Details2Visibility", typeof(Visibility), typeof(CatalogView),
                            new UIPropertyMetadata(Visibility.Visible));

        public event ModuleEventHandler ModuleDoubleClicked;

        public CatalogView()
        {
            // Set before InitializeComponent so XAML bindings resolve against this control's own
            // dependency properties.
            this.DataContext = this;
            InitializeComponent();
            // Starts at medium size, matching the ItemSize default of 50.
            btnSizeM.IsChecked = true;
            // Passing true runs the handler even after the list has marked the mouse-down as
            // handled while selecting the item.
            moduleList.AddHandler(MouseDownEvent, new MouseButtonEventHandler(ListBox_MouseDown), true);

        }

        public Catalog Catalog
        {
            set
            {
                _Catalog = value;

                // Clearing raises SelectionChanged with no selected item, which is why
                // comboBoxFilter_SelectionChanged checks for null.
                comboBoxFilter.Items.Clear();
                foreach (KeyValuePair<string, List<ModuleInstance>> pair in _Catalog.ModulLists)
                {
                    comboBoxFilter.Items.Add(pair.Key);
                }
                // Selecting the first name fills CurrentList through
                // comboBoxFilter_SelectionChanged.
                comboBoxFilter.SelectedIndex = 0;
            }
            get
            {
                return _Catalog;
            }
        }

        private void comboBoxFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboBoxFilter.SelectedItem == null)
                return;
            // The selected item is a key that Catalog setter took from ModulLists, so the lookup
            // matches an existing entry.
            this.CurrentList = this.Catalog.ModulLists[(string)comboBoxFilter.SelectedItem];
        }

        private void moduleList_MouseDown(object sender, MouseButtonEventArgs e)
        {
            setDragObject();
        }

        private void ListBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            setDragObject();
        }

        void setDragObject()
        {
            // Uses the list's current selection, so a press over an item that is not yet selected
            // drags the previous selection or nothing.
            ModuleInstance module = moduleList.SelectedItem as ModuleInstance;
            if (module != null)
            {
                DataObject dtobj = new DataObject(typeof(ModuleInstance), module);
                // DoDragDrop returns only after the drop ends. Drop targets must ask for the data
                // by typeof(ModuleInstance), the format used here.
                DragDrop.DoDragDrop(moduleList, dtobj, DragDropEffects.All);
            }
        }


        public List<ModuleInstance> CurrentList
        {
            get { return (List<ModuleInstance>)GetValue(CurrentListProperty); }
            set { SetValue(CurrentListProperty, value); }
        }

        /// <summary>
        /// Size of an selected item of the display (module)
        /// </summary>
        public double ItemSize
        {
            get
            {
                return (double)GetValue(ItemSizeProperty);
            }
            set
            {
                SetValue(ItemSizeProperty, value);
            }
        }

        /// <summary>
        /// Visibility of Details1
        /// </summary>
        public Visibility Details1Visibility
        {
            get
            {
                return (Visibility)GetValue(Details1VisibilityProperty);
            }
            set
            {
                SetValue(Details1VisibilityProperty, value);
            }
        }

        /// <summary>
        /// Visibility of Details2
        /// </summary>
        public Visibility Details2Visibility
        {
            get
            {
                return (Visibility)GetValue(Details2VisibilityProperty);
            }
            set
            {
                SetValue(Details2VisibilityProperty, value);
            }
        }

        /// <summary>
        /// Small: hides both detail areas and animates items to 22. Unchecking the other two
        /// buttons keeps exactly one size active.
        /// </summary>
        private void btnSizeS_Checked(object sender, RoutedEventArgs e)
        {
            btnSizeM.IsChecked = false;
            btnSizeL.IsChecked = false;
            this.Details1Visibility = System.Windows.Visibility.Collapsed;
            this.Details2Visibility = System.Windows.Visibility.Collapsed;

            DoubleAnimation animation = new DoubleAnimation(22, new Duration(TimeSpan.FromMilliseconds(700)));
            // The animation keeps holding its end value, so a later direct set of ItemSize stays
            // hidden until another animation replaces this one.
            this.BeginAnimation(ItemSizeProperty, animation);
        }

        /// <summary>
        /// Medium: only Details2 visible, size 50.
        /// </summary>
        private void btnSizeM_Checked(object sender, RoutedEventArgs e)
        {
            btnSizeS.IsChecked = false;
            btnSizeL.IsChecked = false;
            this.Details1Visibility = System.Windows.Visibility.Collapsed;
            this.Details2Visibility = System.Windows.Visibility.Visible;

            DoubleAnimation animation = new DoubleAnimation(50, new Duration(TimeSpan.FromMilliseconds(700)));
            this.BeginAnimation(ItemSizeProperty, animation);

        }

        /// <summary>
        /// Large: both detail areas visible, size 90.
        /// </summary>
        private void btnSizeL_Checked(object sender, RoutedEventArgs e)
        {
            btnSizeS.IsChecked = false;
            btnSizeM.IsChecked = false;
            this.Details1Visibility = System.Windows.Visibility.Visible;
            this.Details2Visibility = System.Windows.Visibility.Visible;
            DoubleAnimation animation = new DoubleAnimation(90, new Duration(TimeSpan.FromMilliseconds(700)));
            this.BeginAnimation(ItemSizeProperty, animation);

        }

        private void moduleList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Raises nothing when no one subscribes or nothing is selected.
            if (ModuleDoubleClicked != null && moduleList.SelectedItem != null)
            {
                ModuleDoubleClicked(moduleList.SelectedItem as ModuleInstance);

            }
        }

    }
}

/*
 * Edits the module order of a CPXSystem through a horizontal list box. The list box is rebuilt
 * from the system's module list whenever that list changes. Its selection follows the system's
 * SelectedModule. The mouse does two jobs. A press and release inside the list reorders an
 * existing module. A drag from elsewhere carries a module, from which a new instance is built and
 * inserted. While either is in progress, a preview follows the pointer, and the target item
 * animates a 60-pixel gap on the side where the module would go. Arrow keys move the selection,
 * Delete removes the selected module, and the wheel changes the zoom slider.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Zallevia.CPX.Control;

namespace Zallevia.CPX.Control.View
{
    public partial class SystemViewGraphic : UserControl
    {
        /// <summary>
        /// Tells which half of the target item the pointer is over, and so whether to insert before
        /// or after it.
        /// </summary>
        private enum FieldPosition { Right, Left }
        /// <summary>
        /// The item being moved. It is either the ListBoxItem pressed in the list or a
        /// ContentControl wrapping a newly created instance. It is null when no operation is in
        /// progress.
        /// </summary>
        private ContentControl dragElement;
        /// <summary>
        /// The list item under the pointer that will receive the insertion. A null value means an
        /// external drop is appended and an internal move does nothing.
        /// </summary>
        private ContentControl dropElement;
        private FieldPosition dropElementSide;
        private ModuleList modulList;
        private CPXSystem _CpxSystem;

        public SystemViewGraphic()
        {
            InitializeComponent();
            // Bindings in the XAML resolve against this control's own properties.
            this.DataContext = this;
        }

        public bool IsEditEnabled
        {
            get
            {
                return moduleGrid.IsEnabled;
            }
            set
            {
                moduleGrid.IsEnabled = value;
            }
        }

        public CPXSystem CpxSystem 
        {
            get
            {
                return _CpxSystem;
            }
            set
            {
                if (_CpxSystem != null)
                {
                    this.modulList.CollectionChanged -= new NotifyCollectionChangedEventHandler(modulList_CollectionChanged);
                    _CpxSystem.PropertyChanged -= new PropertyChangedEventHandler(CpxSystem_PropertyChanged);
                }
                _CpxSystem = value;
                // The setter assumes the value is not null. The list and key handlers move from
                // the previous system to this one.
                this.modulList = value.Modules;
                this.modulList.CollectionChanged += new NotifyCollectionChangedEventHandler(modulList_CollectionChanged);
                value.PropertyChanged += new PropertyChangedEventHandler(CpxSystem_PropertyChanged);
                // Removing before adding keeps repeated assignments from registering the key
                // handler twice. The true flag makes the handler run even when a child control,
                // such as the list box, has already marked the key as handled.
                this.RemoveHandler(Keyboard.KeyDownEvent, new KeyEventHandler(grid_KeyDown));
                this.AddHandler(Keyboard.KeyDownEvent, new KeyEventHandler(grid_KeyDown), true);
                this.updateListBox();
            }
        }
       
        private void modulList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.updateListBox();
        }

        void CpxSystem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedModule")
                this.listBox.SelectedItem = _CpxSystem.SelectedModule;
        }

        #region Events
        private void grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Both mouse and drag handlers pass a delegate that measures the pointer relative to
            // any given element, so the hit-testing helpers work for either kind of event.
            dragElement = this.getMouseOverItem(listBox, (element) => { return e.GetPosition(element); });

            if (dragElement != null)
            {
                this._CpxSystem.SelectedModule = dragElement.Content as ModuleInstance;
            }
        }

        private void grid_DragEnter(object sender, DragEventArgs e)
        {
            ModuleInstance dragedModuleInstance = e.Data.GetData(typeof(ModuleInstance)) as ModuleInstance;

            if (dragedModuleInstance != null)
            {
                ModuleInstanceFactory instanceFactory = new ModuleInstanceFactory(this.CpxSystem);
                // The list receives a fresh instance built by the factory, not the dragged object
                // itself.
                ModuleInstance moduleInstance = instanceFactory.CreateInstance(dragedModuleInstance);

                dragElement = new ContentControl();
                dragElement.Content = moduleInstance;
            }
        }

        private void grid_MouseMove(object sender, MouseEventArgs e)
        {
            this.updatePreviewElement((element) => { return e.GetPosition(element); });
        }

        private void grid_DragOver(object sender, DragEventArgs e)
        {
            this.updatePreviewElement((element) => { return e.GetPosition(element); });
        }

        private void grid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.finalizeOperation();
        }

        private void grid_Drop(object sender, DragEventArgs e)
        {
            this.finalizeDropOperation();
        }

        private void grid_MouseLeave(object sender, MouseEventArgs e)
        {
            this.cancelOperation();
        }

        private void grid_DragLeave(object sender, DragEventArgs e)
        {
            this.cancelOperation();
        }

        private void grid_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Right:
                case Key.Down:
                case Key.MediaNextTrack:
                    // Selection stops at the ends instead of wrapping; with three modules and
                    // index 2 selected, pressing Right changes nothing.
                    if (this._CpxSystem.SelectedModuleIndex < this.modulList.Count - 1)
                    {
                        this._CpxSystem.SelectedModule = this.modulList[this._CpxSystem.SelectedModuleIndex + 1];
                    }
                    break;
                case Key.Left:
                case Key.Up:
                case Key.MediaPreviousTrack:
                    if (this._CpxSystem.SelectedModuleIndex > 0)
                    {
                        this._CpxSystem.SelectedModule = this.modulList[this._CpxSystem.SelectedModuleIndex - 1];
                    }
                    break;
                case Key.Delete:
                    // The removal raises CollectionChanged, which rebuilds the list box.
                    this.modulList.Remove(this._CpxSystem.SelectedModule);
                    break;
            }
        }

        private void grid_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Integer division turns the wheel delta into whole notches; a delta of 240 gives 2
            // notches and adds 0.08 to the zoom, while a delta of 60 gives 0 and changes nothing.
            var numberOfMouseWheelNotches = e.Delta/120;
            var zoomToChange = ZoomSlider.Value;
            zoomToChange = zoomToChange + numberOfMouseWheelNotches / 25.0;
            if (zoomToChange > ZoomSlider.Maximum)
                zoomToChange = ZoomSlider.Maximum;
            if (zoomToChange < ZoomSlider.Minimum)
                zoomToChange = ZoomSlider.Minimum;

            ZoomSlider.Value = zoomToChange;
        }
        #endregion

        private void updateListBox()
        {
            // The whole list is rebuilt on each change, so item containers and any running margin
            // animations are replaced too.
            listBox.Items.Clear();
            
            foreach (ModuleInstance module in modulList)
            {
                listBox.Items.Add(module);
            }
        }

        private void cancelOperation()
        {
            this.cursorPreview.Visibility = Visibility.Collapsed;

            for (int index = 0; index < listBox.Items.Count; index++)
            {
                ListBoxItem element = this.listBox.ItemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;

                if (element != null)
                {
                    // A null clock removes the margin animation, and the item falls back to its
                    // base margin, closing the gap.
                    element.ApplyAnimationClock(FrameworkElement.MarginProperty, null);
                }
            }

            dragElement = null;
            dropElement = null;
        }

        /// <summary>
        /// Checks the containers in index order and returns the first one whose own bounds contain
        /// the pointer.
        /// </summary>
        private ListBoxItem getMouseOverItem(ListBox list, Func<ListBoxItem, Point> getPosDelegate)
        {
            for (int i = 0; i < listBox.Items.Count; i++)
            {
                ListBoxItem element = listBox.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;

                Point position = getPosDelegate(element);

                if (position.X >= 0 && position.Y >= 0 && position.Y < element.ActualHeight && position.X < element.ActualWidth)
                {
                    return element;
                }
            }

            return null;
        }

        private FieldPosition mouseFieldPosition(UIElement element, Func<UIElement, Point> getPosDelegate)
        {
            Point position = getPosDelegate(element);

            // The point is tested against the element's left half; a point exactly at the middle
            // counts as Right.
            if (position.X < element.RenderSize.Width / 2)
            {
                return FieldPosition.Left;
            }
            else
            {
                return FieldPosition.Right;
            }
        }

        private void finalizeDropOperation()
        {
            // A drop with no prepared instance, for example data that was not a ModuleInstance,
            // only resets the preview state.
            if (dragElement == null)
            {
                this.cancelOperation();
                return;
            }
            if (dropElement == null)
            {
                modulList.Add(this.dragElement.Content as ModuleInstance);
                this._CpxSystem.SelectedModule = this.dragElement.Content as ModuleInstance;
            }
            else
            {
                int dropIndex = this.modulList.IndexOf(dropElement.Content as ModuleInstance);

                // Dropping on the right half inserts after the target; on the left half, it
                // inserts before it.
                if (dropElementSide == FieldPosition.Right)
                {
                    dropIndex++;
                }

                this.modulList.Insert(dropIndex, dragElement.Content as ModuleInstance);

                this._CpxSystem.SelectedModule = this.dragElement.Content as ModuleInstance;
            }

            this.cancelOperation();
        }

        private void finalizeOperation()
        {
            // A reorder needs a pressed item and a different target item; otherwise the state is
            // just reset.
            if (dragElement == null || dropElement == null || dropElement == dragElement)
            {
                this.cancelOperation();
                return;
            }

            int dragIndex = this.modulList.IndexOf(this.dragElement.Content as ModuleInstance);
            int dropIndex = this.modulList.IndexOf(this.dropElement.Content as ModuleInstance);

            if (dropElementSide == FieldPosition.Right)
            {
                dropIndex++;
            }

            if (dragIndex != dropIndex)
            {
                var dragedElement = dragElement.Content;
                    
                // After removal, later indices shift down by one. For example, in [A,B,C,D],
                // dragging A onto C's right half gives dropIndex 3, which becomes 2, and the
                // result is [B,C,A,D].
                if (dragIndex < dropIndex)
                {
                    dropIndex--;
                }

                this.modulList.Remove(dragedElement as ModuleInstance);
                this.modulList.Insert(dropIndex, dragedElement as ModuleInstance);
    
                this._CpxSystem.SelectedModule = dragedElement as ModuleInstance;
            }

            this.cancelOperation();
        }

        private void updatePreviewElement(Func<UIElement, Point?> getPosDelegate)
        {
            if (dragElement == null)
            {
                return;
            }
            // The first move of an operation shows the preview with the dragged module's content.
            if (cursorPreview.Visibility == Visibility.Collapsed)
            {
                cursorPreview.Visibility = Visibility.Visible;
                cursorPreview.Content = dragElement.Content;
            }

            Point position = getPosDelegate(cursorPreviewLayer).Value;

            // These values center the preview on the pointer within the preview layer.
            cursorPreview.SetValue(Canvas.LeftProperty, position.X - (cursorPreview.ActualWidth / 2.0));
            cursorPreview.SetValue(Canvas.TopProperty, position.Y - (cursorPreview.DesiredSize.Height / 2.0));

            ListBoxItem newDropElement = this.getMouseOverItem(listBox, (element) => { return getPosDelegate(element).Value; });

            // Off every item, the previous target and gap stay in place.
            if (newDropElement == null)
            {
                return;
            }

            // When the target and side are unchanged, the method returns early, so the animations
            // are not restarted on every pointer move.
            if (dropElement == newDropElement && dropElementSide == mouseFieldPosition(this.dropElement, (element) => { return getPosDelegate(element).Value; }))
            {
                return;
            }

            dropElement = newDropElement;

            dropElementSide = mouseFieldPosition(this.dropElement, (element) => { return getPosDelegate(element).Value; });

            // All gaps are first animated closed over 200 ms, so only the new target keeps a gap.
            for (int i = 0; i < listBox.Items.Count; i++)
            {
                ThicknessAnimation animation = new ThicknessAnimation(new Thickness(0, 0, 0, 0), new Duration(TimeSpan.FromMilliseconds(200)));
                (listBox.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem).BeginAnimation(FrameworkElement.MarginProperty, animation);
            }

            // The 60-pixel margin opens on the side where the module will be inserted.
            if (dropElementSide == FieldPosition.Left)
            {
                ThicknessAnimation animation = new ThicknessAnimation(new Thickness(60, 0, 0, 0), new Duration(TimeSpan.FromMilliseconds(200)));
                this.dropElement.BeginAnimation(FrameworkElement.MarginProperty, animation);
            }
            else
            {
                ThicknessAnimation animation = new ThicknessAnimation(new Thickness(0, 0, 60, 0), new Duration(TimeSpan.FromMilliseconds(200)));
                this.dropElement.BeginAnimation(FrameworkElement.MarginProperty, animation);
            }
        }
    }
}

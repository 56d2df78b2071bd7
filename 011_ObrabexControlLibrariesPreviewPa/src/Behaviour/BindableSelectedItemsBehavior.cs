using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Obrabex.ControlLibraries.PreviewPane.Models;
using Microsoft.Xaml.Behaviors;

namespace Obrabex.ControlLibraries.PreviewPane.Behaviour
{
    /// <summary>
    /// Keeps a ListView's selection and the bound SelectedItems collection in step in both
    /// directions.
    /// </summary>
    public class BindableSelectedItemsBehavior : Behavior<ListView>
    {
        private bool _selectionChangedInProgress;


        /// <summary>
        /// Two-way by default, so list-driven changes reach the source without Mode=TwoWay in the
        /// binding.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register("SelectedItems",
                                                                                                     typeof(IList),
                                                                                                     typeof(BindableSelectedItemsBehavior),
                                                                                                     new FrameworkPropertyMetadata(
                                                                                                                                   null,
                                                                                                                                   FrameworkPropertyMetadataOptions
                                                                                                                                      .BindsTwoWayByDefault,
                                                                                                                                   new
                                                                                                                                      PropertyChangedCallback(PropertyChangedCallback)));

        public IList SelectedItems
        {
            get => (IList)GetValue(SelectedItemsProperty);

            set => SetValue(SelectedItemsProperty, value);
        }

        private static void PropertyChangedCallback(object sender, DependencyPropertyChangedEventArgs e)
        {
            BindableSelectedItemsBehavior behavior = (BindableSelectedItemsBehavior)sender;

            // Set while SelectionChanged writes SelectedItems, so that write does not clear and
            // rebuild the list's selection it was just copied from.
            if (behavior._selectionChangedInProgress)
            {
                return;
            }

            // A value set before the behavior is attached is not pushed to the list; only a later
            // change is.
            if (behavior.AssociatedObject == null)
            {
                return;
            }

            // Only a sequence of FileNodeWithIcon is applied; null or any other type leaves the
            // list's selection unchanged.
            IEnumerable<FileNodeWithIcon> selection = e.NewValue as IEnumerable<FileNodeWithIcon>;

            if (selection != null)
            {
                behavior.AssociatedObject.SelectedItems.Clear();

                // Loops over the new value held locally, so any reassignment of SelectedItems
                // while the list's selection changes does not alter the loop.
                foreach (FileNodeWithIcon file in selection)
                {
                    behavior.AssociatedObject.SelectedItems.Add(file);
                }
            }
        }

        private void AssociatedObject_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            // With no source collection the bound value is left as it is.
            if (AssociatedObject.Items.SourceCollection == null)
            {
                return;
            }

            _selectionChangedInProgress = true;

            // Casting to object[] fixes a bug where the selections would not be reflected in the corresponding view.
            // Conversion to array is also required, which is why it is in the outer Cast and ToArray(),
            // if IList is used it fails when binding
            SelectedItems = AssociatedObject.SelectedItems
                                            .Cast<object>()
                                            .ToArray();

            _selectionChangedInProgress = false;
        }

        /// <summary>
        ///     Called after the behavior is attached to an AssociatedObject.
        /// </summary>
        /// <remarks>
        ///     Override this to hook up functionality to the AssociatedObject.
        /// </remarks>
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.SelectionChanged += AssociatedObject_SelectionChanged;
        }

        /// <summary>
        ///     Called when the behavior is being detached from its AssociatedObject, but before it has actually occurred.
        /// </summary>
        /// <remarks>
        ///     Override this to unhook functionality from the AssociatedObject.
        /// </remarks>
        protected override void OnDetaching()
        {
            base.OnDetaching();

            if (AssociatedObject != null)
            {
                AssociatedObject.SelectionChanged -= AssociatedObject_SelectionChanged;
            }
        }
    }
}

/*
 * Hosts a ComboBox bound to the shared Items collection and keeps the control's SelectedItem in
 * step with it in both directions. A choice made in the combo box is copied to SelectedItem and
 * then announced through a routed event that each subclass registers and builds through
 * CreateChangedArgs. A SelectedItem set from code is pushed into the combo box on Loaded. The
 * three subclasses differ only in item type, event, event args and automation peer, and each
 * exposes Items under its own property name for filling.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Obrabex.ControlLibraries.UserDialogs.AutomationPeers;
using Obrabex.ControlLibraries.UserDialogs.EventArgs;
using Obrabex.ControlLibraries.UserDialogs.Models;

namespace Obrabex.ControlLibraries.UserDialogs.Controls
{
    /// <summary>
    /// A drop-down of items. SelectedItem may be set before its item is added; the list shows it once loaded.
    /// A choice by the user raises the control's changed event.
    /// </summary>
    public abstract class DropDownControl<TItem> : UserControl where TItem : DropDownListItem
    {
        private readonly ComboBox _comboBox;

        protected DropDownControl()
        {
            // Items is an auto-property initializer, which runs before this constructor body, so
            // the combo box binds to the live collection and later additions show up in the list.
            _comboBox = new ComboBox { ItemsSource = Items, DisplayMemberPath = nameof(DropDownListItem.Name) };
            _comboBox.SelectionChanged += (sender, args) =>
            {
                // The reference check stops the Loaded sync below from raising a changed event,
                // because that sync selects the object SelectedItem already holds. A selection
                // cleared to null fails the type test and is ignored, so SelectedItem keeps its
                // last item.
                if (_comboBox.SelectedItem is TItem item && !ReferenceEquals(item, SelectedItem))
                {
                    SelectedItem = item;
                    RaiseEvent(CreateChangedArgs(item));
                }
            };
            // Loaded can fire again when the control re-enters the visual tree, and each time it
            // re-applies SelectedItem to the combo box.
            Loaded += (sender, args) => _comboBox.SelectedItem = SelectedItem;
            Content = _comboBox;
        }

        protected ObservableCollection<TItem> Items { get; } = new ObservableCollection<TItem>();

        public TItem SelectedItem { get; set; }

        protected abstract RoutedEventArgs CreateChangedArgs(TItem item);
    }

    public class ClassificationControl : DropDownControl<ClassificationItem>
    {
        /// <summary>
        /// Bubble routing lets a parent element handle the change without holding a reference to
        /// this control.
        /// </summary>
        public static readonly RoutedEvent ClassificationChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(ClassificationChanged), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ClassificationControl));

        public event RoutedEventHandler ClassificationChanged
        {
            add => AddHandler(ClassificationChangedEvent, value);
            remove => RemoveHandler(ClassificationChangedEvent, value);
        }

        public ObservableCollection<ClassificationItem> ClassificationItems => Items;

        protected override RoutedEventArgs CreateChangedArgs(ClassificationItem item) =>
            new ClassificationEventArgs(ClassificationChangedEvent, this, item);

        protected override AutomationPeer OnCreateAutomationPeer() => new ClassificationAutomationPeer(this);
    }

    public class TagControl : DropDownControl<TagItem>
    {
        public static readonly RoutedEvent TagChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(TagChanged), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TagControl));

        public event RoutedEventHandler TagChanged
        {
            add => AddHandler(TagChangedEvent, value);
            remove => RemoveHandler(TagChangedEvent, value);
        }

        public ObservableCollection<TagItem> TagItems => Items;

        protected override RoutedEventArgs CreateChangedArgs(TagItem item) => new TagEventArgs(TagChangedEvent, this, item);

        protected override AutomationPeer OnCreateAutomationPeer() => new TagAutomationPeer(this);
    }

    public class MechanismControl : DropDownControl<MechanismItem>
    {
        public static readonly RoutedEvent MechanismChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(MechanismChanged), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MechanismControl));

        public event RoutedEventHandler MechanismChanged
        {
            add => AddHandler(MechanismChangedEvent, value);
            remove => RemoveHandler(MechanismChangedEvent, value);
        }

        public ObservableCollection<MechanismItem> MechanismItems => Items;

        protected override RoutedEventArgs CreateChangedArgs(MechanismItem item) =>
            new MechanismEventArgs(MechanismChangedEvent, this, item);

        protected override AutomationPeer OnCreateAutomationPeer() => new MechanismAutomationPeer(this);
    }
}

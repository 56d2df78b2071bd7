/*
 * Shows a list of MatchListItem rows in a templated ListView and sorts it when a column header is
 * clicked. OnApplyTemplate finds the PART_Matches list and hooks each header's Click event.
 * header_Click then sorts the list's default view by the header's Tag. DetermineDirection keeps
 * the last column and direction between clicks, so repeated clicks on one column toggle the order.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Obrabex.ControlLibraries.UserDialogs.Models;

namespace Obrabex.ControlLibraries.UserDialogs.Controls;

public class MatchesControl : BrandedControl
{
    public static readonly DependencyProperty MatchListItemsProperty = DependencyProperty.Register("MatchListItems", typeof(List<MatchListItem>), typeof(MatchesControl), new PropertyMetadata(new List<MatchListItem>()));

    private ListView _matchesPart = null!;
    /// <summary>
    /// Only DetermineDirection reads and writes this field and lastColumnSelection; they keep the
    /// sort state between clicks.
    /// </summary>
    private ListSortDirection lastDirection;

    private string lastColumnSelection = string.Empty;

    static MatchesControl()
    {
        FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(MatchesControl), new FrameworkPropertyMetadata(typeof(MatchesControl)));
    }

    public List<MatchListItem> MatchListItems
    {
        get => (List<MatchListItem>)GetValue(MatchListItemsProperty);
        set => SetValue(MatchListItemsProperty, value);
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        _matchesPart = GetTemplateChild("PART_Matches") as ListView;
        if (_matchesPart != null)
        {
            // The cast requires the template's PART_Matches to use a GridView. Only headers
            // declared as GridViewColumnHeader get the handler, so plain text headers never sort.
            foreach (GridViewColumn column in ((GridView)_matchesPart.View).Columns)
            {
                if (column.Header is GridViewColumnHeader header)
                {
                    header.Click += header_Click;
                }
            }
        }
    }

    private void header_Click(object sender, RoutedEventArgs e)
    {
        if (sender is GridViewColumnHeader column && _matchesPart != null)
        {
            var view = (CollectionView)CollectionViewSource.GetDefaultView(_matchesPart.ItemsSource);
            // Existing sorts are cleared first so the list is ordered by the clicked column alone.
            // The header's Tag must hold the property name to sort by.
            _matchesPart.Items.SortDescriptions.Clear();
            view.SortDescriptions.Add(new SortDescription(column.Tag.ToString(), DetermineDirection(column.Tag.ToString())));
        }
    }

    private ListSortDirection DetermineDirection(string selectedColumn)
    {
        // A different column starts at Ascending. Clicking the same column again flips the stored
        // direction, so three clicks give Ascending, Descending, Ascending.
        if (selectedColumn != lastColumnSelection)
        {
            lastDirection = ListSortDirection.Ascending;
            lastColumnSelection = selectedColumn;
            return ListSortDirection.Ascending;
        }

        if (lastDirection == ListSortDirection.Ascending)
        {
            lastDirection = ListSortDirection.Descending;
            return lastDirection;
        }

        lastDirection = ListSortDirection.Ascending;
        return lastDirection;
    }
}

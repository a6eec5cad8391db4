// Stand-in for Xceed's WPF data grid, which no registry serves here. A plain items control that
// keeps the columns, editors and selection that the recipe editor sets and reads; it does not
// draw columns, cells, groups or a selection of its own.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using Xceed.Wpf.DataGrid.Views;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/datagrid", "Xceed.Wpf.DataGrid")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/datagrid", "Xceed.Wpf.DataGrid.Views")]

namespace Xceed.Wpf.DataGrid
{
    public class DataGridControl : ItemsControl
    {
        public TableflowView View { get; set; }

        public List<Column> Columns { get; } = new List<Column>();

        public Column CurrentColumn { get; set; }

        /// <summary>
        /// Each range holds grid item and column indices; column 0 is the first column.
        /// </summary>
        public List<SelectionCellRange> SelectedCellRanges { get; } = new List<SelectionCellRange>();

        public Dictionary<Type, CellEditor> DefaultCellEditors { get; } = new Dictionary<Type, CellEditor>();

        /// <summary>
        /// Null: this stand-in has no scroll viewer of its own.
        /// </summary>
        public ScrollViewer ScrollViewer { get; set; }

        /// <summary>
        /// Groups are not drawn by this stand-in, so there is nothing to expand or collapse.
        /// </summary>
        public void ExpandGroup(CollectionViewGroup group)
        {
        }

        public void CollapseGroup(CollectionViewGroup group)
        {
        }
    }

    public class Column
    {
        public object Title { get; set; }
        public DataTemplate TitleTemplate { get; set; }
        public string FieldName { get; set; }
        public DataTemplate CellContentTemplate { get; set; }
        public CellEditor CellEditor { get; set; }
        public double Width { get; set; }
        public double MaxWidth { get; set; }
        public bool AllowSort { get; set; }
    }

    public class CellEditor
    {
        public DataTemplate EditTemplate { get; set; }
    }

    public class DataCell : ContentControl
    {
    }

    public struct SelectionRange
    {
        public int StartIndex { get; set; }
        public int EndIndex { get; set; }
    }

    public struct SelectionCellRange
    {
        public SelectionRange ItemRange { get; set; }
        public SelectionRange ColumnRange { get; set; }
    }
}

namespace Xceed.Wpf.DataGrid.Views
{
    public class TableflowView
    {
    }
}

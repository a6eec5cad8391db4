// Stand-in for Xceed's WPF data grid, which no registry serves here. It hands the work on to
// WPF's own DataGrid: the recipe editor's columns, cell templates and cell editor, cell selection
// as index ranges, and catalog groups shown as expanders.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using Xceed.Wpf.DataGrid.Views;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/datagrid", "Xceed.Wpf.DataGrid")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/datagrid", "Xceed.Wpf.DataGrid.Views")]

namespace Xceed.Wpf.DataGrid
{
    public class DataGridControl : System.Windows.Controls.DataGrid
    {
        /// <summary>
        /// Cell selection, no generated or new-item rows, and each group in an open expander
        /// headed by the group's name.
        /// </summary>
        public DataGridControl()
        {
            AutoGenerateColumns = false;
            CanUserAddRows = false;
            CanUserDeleteRows = false;
            SelectionUnit = DataGridSelectionUnit.Cell;
            SelectionMode = DataGridSelectionMode.Extended;

            var expander = new FrameworkElementFactory(typeof(Expander), "Expander");
            expander.SetValue(Expander.IsExpandedProperty, true);
            expander.SetBinding(HeaderedContentControl.HeaderProperty, new Binding("Name"));
            expander.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));
            var containerStyle = new Style(typeof(GroupItem));
            containerStyle.Setters.Add(new Setter(TemplateProperty, new ControlTemplate(typeof(GroupItem)) { VisualTree = expander }));
            GroupStyle.Add(new GroupStyle { ContainerStyle = containerStyle });

            Columns.CollectionChanged += Columns_CollectionChanged;
        }

        public TableflowView View { get; set; }

        /// <summary>
        /// Mirrored into the DataGrid's own columns on every change.
        /// </summary>
        public new ObservableCollection<Column> Columns { get; } = new ObservableCollection<Column>();

        /// <summary>
        /// One range per selected cell: the row's index in Items and the column's DisplayIndex;
        /// column 0 is the first column.
        /// </summary>
        public List<SelectionCellRange> SelectedCellRanges
        {
            get
            {
                return SelectedCells.Select(cell => new SelectionCellRange
                {
                    ItemRange = new SelectionRange { StartIndex = Items.IndexOf(cell.Item), EndIndex = Items.IndexOf(cell.Item) },
                    ColumnRange = new SelectionRange { StartIndex = cell.Column.DisplayIndex, EndIndex = cell.Column.DisplayIndex }
                }).ToList();
            }
        }

        public Dictionary<Type, CellEditor> DefaultCellEditors { get; } = new Dictionary<Type, CellEditor>();

        /// <summary>
        /// The scroll viewer of the DataGrid's template; null until the template is applied.
        /// </summary>
        public ScrollViewer ScrollViewer => GetTemplateChild("DG_ScrollViewer") as ScrollViewer;

        public void ExpandGroup(CollectionViewGroup group)
        {
            SetGroupExpanded(group, true);
        }

        public void CollapseGroup(CollectionViewGroup group)
        {
            SetGroupExpanded(group, false);
        }

        private void SetGroupExpanded(CollectionViewGroup group, bool isExpanded)
        {
            var groupItem = ItemContainerGenerator.ContainerFromItem(group) as GroupItem;
            if (groupItem?.Template?.FindName("Expander", groupItem) is Expander expander)
                expander.IsExpanded = isExpanded;
        }

        private void Columns_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                base.Columns.Insert(e.NewStartingIndex, (Column)e.NewItems[0]);
                return;
            }
            base.Columns.Clear();
            foreach (var column in Columns)
                base.Columns.Add(column);
        }
    }

    /// <summary>
    /// A cell shows the row's FieldName path ("." is the row) as the content of
    /// CellContentTemplate, and while editing of the CellEditor's EditTemplate when there is one.
    /// </summary>
    public class Column : DataGridColumn
    {
        public object Title
        {
            get { return Header; }
            set { Header = value; }
        }

        public DataTemplate TitleTemplate
        {
            get { return HeaderTemplate; }
            set { HeaderTemplate = value; }
        }

        public string FieldName { get; set; }
        public DataTemplate CellContentTemplate { get; set; }
        public CellEditor CellEditor { get; set; }

        /// <summary>
        /// In pixels.
        /// </summary>
        public new double Width
        {
            get { return base.Width.Value; }
            set { base.Width = value; }
        }

        public bool AllowSort
        {
            get { return CanUserSort; }
            set { CanUserSort = value; }
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            return PresentField(CellContentTemplate);
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            return PresentField(CellEditor?.EditTemplate ?? CellContentTemplate);
        }

        private FrameworkElement PresentField(DataTemplate template)
        {
            var presenter = new ContentPresenter { ContentTemplate = template };
            presenter.SetBinding(ContentPresenter.ContentProperty, new Binding(FieldName));
            return presenter;
        }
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

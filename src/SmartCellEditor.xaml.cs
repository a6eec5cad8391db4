/*
 * Reports each editor's load and unload to the grid's view model, passing the cell it edits,
 * through SmartCellEditorLoadedCommand and SmartCellEditorUnloadedCommand.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Xceed.Wpf.DataGrid;

namespace Torrozo.UI.RecipeEditor
{
    public partial class SmartCellEditor : UserControl
    {
        /// <summary>
        /// Found on Loaded from the hosting grid and kept for Unloaded, when the editor has left
        /// the tree.
        /// </summary>
        private RecipeEditorControlViewModel _viewModel;

        private SmartCellData _cellData;

        public SmartCellEditor()
        {
            InitializeComponent();
        }

        private void SmartCellEditor_Loaded(object sender, RoutedEventArgs e)
        {
            DependencyObject parent = this;
            // Walks visual parents to the nearest DataGridControl; if none is found, or its
            // DataContext is another type, no command runs.
            while (parent != null && !(parent is DataGridControl))
                parent = VisualTreeHelper.GetParent(parent);

            _viewModel = (parent as DataGridControl)?.DataContext as RecipeEditorControlViewModel;
            _cellData = DataContext as SmartCellData;
            _viewModel?.SmartCellEditorLoadedCommand.Execute(_cellData);
        }

        private void SmartCellEditor_Unloaded(object sender, RoutedEventArgs e)
        {
            // Runs only if Loaded found a view model; the cell passed is the one captured then.
            _viewModel?.SmartCellEditorUnloadedCommand.Execute(_cellData);
        }
    }
}

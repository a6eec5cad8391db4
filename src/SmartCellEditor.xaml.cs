using System.Windows.Controls;

namespace Torrozo.UI.RecipeEditor
{
    public partial class SmartCellEditor : UserControl
    {
        /// <summary>
        /// Its bindings expect a SmartCellData as DataContext.
        /// </summary>
        public SmartCellEditor()
        {
            InitializeComponent();
        }
    }
}

/*
 * Edits a RecipeHead in a dialog. The controls are filled when the window loads, OK copies their
 * text back into the RecipeHead, and Cancel closes without changes. Typed input in fields using
 * OnPreviewTextInput is limited to digits, dots and minus signs.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Torrozo.UI.RecipeEditor.View
{
    public partial class RecipeInfoEditor : Window
    {
        public RecipeHead RecipeHead { get; set; }

        public RecipeInfoEditor()
        {
            InitializeComponent();

            Loaded += RecipeInfoEditor_Loaded;
        }

        /// <summary>
        /// RecipeHead must be assigned before the window loads, as DataContext is set only here.
        /// </summary>
        private void RecipeInfoEditor_Loaded(object sender, RoutedEventArgs e)
        {
            DataContext = RecipeHead;

            // "Up" selects index 0 and "Down" index 1; any other text, or a null head, leaves
            // nothing selected.
            pumpingPinState.SelectedIndex = (RecipeHead==null) ? -1 : (RecipeHead.PumpingPinState == @"Up" ? 0 : RecipeHead.PumpingPinState == @"Down" ? 1 : -1);
            PinStateAfterVent.SelectedIndex = (RecipeHead==null) ? -1 : (RecipeHead.PinStateAfterVent == @"Up" ? 0 : RecipeHead.PinStateAfterVent == @"Down" ? 1 : -1);
            if (null != RecipeHead)
                pinDownPressure.Text = RecipeHead.PinDownPressure;
        }

        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            if (RecipeHead != null)
            {
                RecipeHead.Description = desc.Text;
                RecipeHead.BasePressure = basePressure.Text;
                RecipeHead.PumpDownLimit = pumpDownLimit.Text;
                // Unchecked and indeterminate both store "false".
                RecipeHead.PurgeActive = purgeActive.IsChecked == true ? "true" : "false";
                RecipeHead.SubstrateTemp = substrateTemp.Text;
                // A pin state left unselected keeps its stored text.
                RecipeHead.PumpingPinState = (pumpingPinState.SelectedItem as ComboBoxItem)?.Content.ToString() ?? RecipeHead.PumpingPinState;
                RecipeHead.PinStateAfterVent = (PinStateAfterVent.SelectedItem as ComboBoxItem)?.Content.ToString() ?? RecipeHead.PinStateAfterVent;
                RecipeHead.PinDownPressure = pinDownPressure.Text;
            }

            Close();
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects a typed composition if any character is not a digit, dot or minus: "-1.5"
            // passes and "1e3" is blocked; the position of each character is not checked.
            e.Handled = !IsTextAllowed(e.Text);
        }

        private static bool IsTextAllowed(string text)
        {

            Regex regex = new Regex("[^0-9.-]+");  //regex that matches disallowed text
            return !regex.IsMatch(text);
        }
    }
}

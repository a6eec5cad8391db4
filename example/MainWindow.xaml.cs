using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Torrozo.UI.RecipeEditor.View;

namespace RecipeEditorExample
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The control binds its view on Loaded, so it is set up here, before that. No user is set,
        /// so saving asks for one.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            recipeEditor.ControlViewModel.RecipeInfoTextVisibility = Visibility.Visible;
            recipeEditor.SetEnableBarcode(true);
            recipeEditor.ControlViewModel.OnSaveRecipeFile += ControlViewModel_OnSaveRecipeFile;
        }

        private void LanguageButton_Click(object sender, RoutedEventArgs e)
        {
            recipeEditor.UpdateCultureResource((string)((Button)sender).Tag);
        }

        /// <summary>
        /// The sender is the recipe XML; it is written to "name.rcp", which Open reads back.
        /// </summary>
        private void ControlViewModel_OnSaveRecipeFile(object sender, EventArgs e)
        {
            var dialog = new RecipeNameInputDlg((string)FindResource("RecipeNameCaption")) { Owner = this };
            if (dialog.ShowDialog() == true)
                File.WriteAllText(dialog.InputText + ".rcp", (string)sender);
        }
    }
}

/*
 * Hosts the recipe editor as a user control. It creates its view model around the Xceed grid and
 * makes that view model the data context once the control has loaded. Public setters forward
 * display masks, barcode use and the current user to the view model. Button handlers open a recipe
 * file or build a new recipe from an XML template beside the executable. It can also swap the
 * application's string dictionaries to switch the interface between English and the default
 * strings.
 */
using Torrozo.UI.RecipeEditor;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using Xceed.Wpf.DataGrid;
using Xceed.Wpf.DataGrid.Views;

namespace Torrozo.UI.RecipeEditor
{
    /// <summary>
    /// RecipeEditorControl.xaml 的交互逻辑
    /// </summary>
    public partial class RecipeEditorControl : UserControl
    {
        public RecipeEditorControl()
        {
            InitializeComponent();
            // The view model gets the grid itself so it can reach the cells. grid1's data context
            // is set only on Loaded, so bindings there stay empty until then.
            ControlViewModel = new RecipeEditorControlViewModel {DataGridControl = dataGrid1};
            Loaded += RecipeEditorView_Loaded;
        }

        public bool IsRecipeModified => ControlViewModel.IsRecipeModified;

	    public RecipeEditorControlViewModel ControlViewModel { get; set; }

        /// <summary>
        /// Both sets are replaced together, and calling with no arguments clears both to null. The
        /// cells are then redrawn to apply the new mask.
        /// </summary>
        public void SetDisplayMask(HashSet<string> maskedTechNames = null, HashSet<string> maskedCatalogNames = null)
        {
            if (ControlViewModel != null)
            {
                ControlViewModel.MaskedTechNames = maskedTechNames;
                ControlViewModel.MaskedCatalogNames = maskedCatalogNames;
                ControlViewModel.RefreshCellsDisplay();
            }
        }

        public void SetEnableBarcode(bool enabled)
        {
            if (ControlViewModel != null)
            {
                ControlViewModel.EnableBarcode(enabled);
            }
        }

        public void SetUser(string user)
        {
            if (ControlViewModel !=null)
            {
                ControlViewModel.SetCurrentUser(user);
            }
        }
		
        private void RecipeEditorView_Loaded(object sender, RoutedEventArgs e)
		{              
			grid1.DataContext = ControlViewModel;
		}
        private void OpenButtonPanelLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The clicked button's Tag carries the file name. Failures, including a Tag that
                // is not a string, are only written to the debug output.
                string filename = (string)((Button)sender).Tag;            
                ControlViewModel.OpenLocalRecipe(filename);//转到ViewModel中处理
            }
            catch (Exception ex)
            {              
                Debug.WriteLine(ex.Message);
            }
        }

        private void NewButtonPanelLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                string recipename = (string)((Button)sender).Tag;
                // Sets newButton's IsOpen to false before the template loads.
                newButton.IsOpen = false;
                XmlDocument doc = new XmlDocument();
                DirectoryInfo info = new FileInfo(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName).Directory;//读取的是Release/Debug下Config路径的文件。
                // The template comes from the Config folder next to the running executable and is
                // named after the Tag; a Tag of "Standard" gives Config\Standard.xml.
                var path = info?.ToString() + @"\Config\" + recipename + ".xml";
                doc.Load(path);
                // Both nodes must exist under the Torrozo root. A missing one makes
                // SelectSingleNode return null, OuterXml throws, and the user sees the error box.
                ControlViewModel.LoadRecipe(doc.SelectSingleNode(@"/Torrozo/TableRecipeFormat").OuterXml,
                doc.SelectSingleNode(@"/Torrozo/TableRecipeData").OuterXml);
            }
            catch (Exception ex)
            {               
                Debug.WriteLine(ex.Message);
                MessageBox.Show(ex.Message, "New recipe failed", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        
        public void UpdateCultureResource(string culture)
        {
            // Only "en", in any case, selects English; any other value, such as "zh-Hans", falls
            // back to Strings.xaml.
            var requestedCulture = string.Equals(culture, "en", StringComparison.InvariantCultureIgnoreCase)
                ? @"Resources/Strings.en-US.xaml"
                : @"Resources/Strings.xaml";
            var dictionaryList = Application.Current.Resources.MergedDictionaries.ToList();
            var requestedCultureDictionary =
                dictionaryList.FirstOrDefault(d => d.Source.OriginalString == requestedCulture);
            // Returns early when the requested dictionary is already merged, so repeated calls
            // with the same language change nothing.
            if (requestedCultureDictionary != null) return;
            var currentDictionary =
                    dictionaryList.FirstOrDefault(d => d.Source.OriginalString == @"Resources/Strings.xaml");
            // Each known string dictionary is removed so only one language remains. List.Remove
            // given a null from FirstOrDefault just returns false, so absent dictionaries are
            // harmless.
            dictionaryList.Remove(currentDictionary);

            currentDictionary = dictionaryList.FirstOrDefault(d => d.Source.OriginalString == @"Resources/Strings.en-US.xaml");
            dictionaryList.Remove(currentDictionary);

            currentDictionary = dictionaryList.FirstOrDefault(d => d.Source.OriginalString == @"Resources/Strings.ja-JP.xaml");
            dictionaryList.Remove(currentDictionary);

            currentDictionary = dictionaryList.FirstOrDefault(d => d.Source.OriginalString == @"Resources/Strings.ko-KR.xaml");
            dictionaryList.Remove(currentDictionary);

            currentDictionary = dictionaryList.FirstOrDefault(d => d.Source.OriginalString == @"Resources/Strings.tr-TR.xaml");
            dictionaryList.Remove(currentDictionary);

            currentDictionary = dictionaryList.FirstOrDefault(d => d.Source.OriginalString == @"Resources/Strings.zh-Hans.xaml");
            dictionaryList.Remove(currentDictionary);
            currentDictionary = dictionaryList.FirstOrDefault(d => d.Source.OriginalString == @"Resources/Strings.zh-Hant.xaml");
            dictionaryList.Remove(currentDictionary);         

            currentDictionary = dictionaryList.FirstOrDefault(d => d.Source.OriginalString == requestedCulture);
            dictionaryList.Remove(currentDictionary);

            // The Source lets the next switch find and remove this dictionary.
            dictionaryList.Add(new ResourceDictionary { Source = new Uri(requestedCulture, UriKind.Relative) });

            // Rebuilding the merged collection in this order puts the language dictionary last,
            // and WPF lets later merged dictionaries win on duplicate keys.
            Application.Current.Resources.MergedDictionaries.Clear();
            foreach (var dict in dictionaryList)
                Application.Current.Resources.MergedDictionaries.Add(dict);
        }

        /// <summary>
        /// Handles the PreviewTextInput event of the TextBox.
        /// </summary>        
        /// <param name="e">The <see cref="System.Windows.Input.TextCompositionEventArgs"/> instance containing the event data.</param>
        private void UIElement_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled to true drops the typed text before the TextBox receives it, so
            // IsTextAllowed is the single gate for characters.
            e.Handled = !IsTextAllowed(e.Text);
        }

        private static bool IsTextAllowed(string text)
        {
            return true;
        }
    }


}

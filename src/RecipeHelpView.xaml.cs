/*
 * Shows one shared help window, built on first use of Instance, with Notes read once from
 * HelpDoc.rtf in the executable's folder; closing hides it so the instance is reused.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.ComponentModel;

namespace Torrozo.UI.RecipeEditor
{
    public partial class RecipeHelpView : Window
    {
        private static readonly Lazy<RecipeHelpView> _instance = new Lazy<RecipeHelpView>(() => new RecipeHelpView(),isThreadSafe: true);

        public static RecipeHelpView Instance => _instance.Value;

        /// <summary>
        /// Cancelling the close keeps the window alive, since a closed WPF window cannot be shown
        /// again.
        /// </summary>
        void Window_Closing(object sender, CancelEventArgs e)
        {
            this.Hide();
            e.Cancel = true;
        }

        private RecipeHelpView()
        {
            InitializeComponent();

            Closing += Window_Closing;
            IsVisibleChanged += RecipeHelpView_IsVisibleChanged;

            // init data
            try
            {
                // If the file is missing or unreadable, Notes stays null and only debug output
                // records it.
                var dir = new FileInfo(Process.GetCurrentProcess().MainModule.FileName).Directory;
                string path = dir?.ToString() + "\\HelpDoc.rtf";
                using (StreamReader sr = new StreamReader(path))
                {
                    Notes = sr.ReadToEnd();
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Notes raises no change event, so clearing and resetting DataContext makes bindings
        /// re-read it.
        /// </summary>
        private void RecipeHelpView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            DataContext = null;
            DataContext = this;
        }

        public string Notes
        {
            set;
            get;
        }
    }
}

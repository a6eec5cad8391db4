using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace Torrozo.UI.RecipeEditor.View
{
    public partial class RecipeNameInputDlg : Window
    {
        public RecipeNameInputDlg(string caption)
        {
            InitializeComponent();

            labelCaption.Text = caption;
            // OK stays disabled until a text change produces a name that passes IsValidFileName.
            buttonOK.IsEnabled = false;
            textBoxInput.Focus();
        }

        public RecipeNameInputDlg(string caption, String title)
        {
            InitializeComponent();

            this.Title = title;
            labelCaption.Text = caption;
            buttonOK.IsEnabled = false;
            textBoxInput.Focus();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog.
            DialogResult = true;
        }

        private void textBoxInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            buttonOK.IsEnabled = IsValidFileName(textBoxInput.Text);
        }

        public string InputText
        {
            get { return textBoxInput.Text; }
            set { textBoxInput.Text = value; }
        }
        
        /// <summary>
        /// Splits on '\' and drops empty parts. Each part must avoid \ / : * ? " &lt; &gt; | and
        /// have no leading or trailing space; inner spaces are allowed. Example: "Run A\Step 1"
        /// passes, "Run A " fails, and so does a name with no parts at all.
        /// </summary>
        private bool IsValidFileName(String strIn)  // 验证文件名
        {
            var separatedFileNames = strIn.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            Regex regex = new Regex("^[^ \\\\/:*?\"<>|]+([ ]+[^ \\\\/:*?\"<>|]+)*$");
            foreach (var file in separatedFileNames)
            {
                if (!regex.IsMatch(file))
                    return false;
            }
            return separatedFileNames.Length > 0;
        }
    }
}

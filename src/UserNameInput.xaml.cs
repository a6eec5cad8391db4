/*
 * Asks for a user name in a small window. The OK button is enabled only while the box holds
 * non-whitespace text. Clicking it stores the untrimmed text and sets the dialog result to true.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Torrozo.UI.RecipeEditor
{
    /// <summary>
    /// UserNameInput.xaml 的交互逻辑
    /// </summary>
    public partial class UserNameInput : Window
    {
        public UserNameInput()
        {
            InitializeComponent();
            textBox1.Focus();
        }

        private void textBox1_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox t = (TextBox)sender;
            button1.IsEnabled = t.Text.TrimStart().TrimEnd().Length > 0;
        }
        public string UserName { get; set; }
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            this.UserName = textBox1.Text;
            DialogResult = true;
            this.Hide();
        }
    }
}

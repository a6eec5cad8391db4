using System;
using System.Windows;
using System.Windows.Controls;

namespace Torrozo.UI.RecipeEditor
{
    /// <summary>
    /// ErrorInformationDetailsView.xaml 的交互逻辑
    /// </summary>
    public partial class ErrorInformationDetailsView : Window
    {
        /// <summary>
        /// The private static lazily created instance.
        /// </summary>
        private static readonly Lazy<ErrorInformationDetailsView> _instance = new Lazy<ErrorInformationDetailsView>(() => new ErrorInformationDetailsView());

        /// <summary>
        /// Gets the only instance of ErrorInformationDetailsView.
        /// </summary>
        public static ErrorInformationDetailsView Instance => _instance.Value;

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorInformationDetailsView"/> class.
        /// </summary>
		private ErrorInformationDetailsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A closed Window cannot be shown again. Cancelling and hiding keeps the single lazy
        /// instance reusable for the whole run.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();
            e.Cancel = true;
        }
    }
}

// Small working replacements for the parts of Xceed's WPF toolkit that the recipe editor uses,
// built on WPF's own controls; the toolkit is served by no registry here.
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// A button that shows its DropDownContent in a popup below it while IsOpen is true. The
    /// content sees the button's DataContext.
    /// </summary>
    public class DropDownButton : Button
    {
        public static readonly DependencyProperty DropDownContentProperty =
            DependencyProperty.Register("DropDownContent", typeof(object), typeof(DropDownButton),
                new PropertyMetadata(null, (d, e) => ((DropDownButton)d)._popupBorder.Child = e.NewValue as UIElement));

        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register("IsOpen", typeof(bool), typeof(DropDownButton));

        /// <summary>
        /// Holds the content as a logical child of the popup, which takes the button's DataContext.
        /// </summary>
        private readonly Border _popupBorder = new Border { Background = SystemColors.WindowBrush, BorderBrush = SystemColors.ActiveBorderBrush, BorderThickness = new Thickness(1) };

        public DropDownButton()
        {
            var popup = new Popup { PlacementTarget = this, StaysOpen = false, Child = _popupBorder };
            popup.SetBinding(Popup.IsOpenProperty, new Binding("IsOpen") { Source = this, Mode = BindingMode.TwoWay });
            popup.SetBinding(DataContextProperty, new Binding("DataContext") { Source = this });
        }

        public object DropDownContent
        {
            get { return GetValue(DropDownContentProperty); }
            set { SetValue(DropDownContentProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        protected override void OnClick()
        {
            base.OnClick();
            IsOpen = !IsOpen;
        }
    }

    /// <summary>
    /// WPF's rich text box with a bindable Text, which the TextFormatter loads into the document.
    /// </summary>
    public class RichTextBox : System.Windows.Controls.RichTextBox
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(RichTextBox),
                new PropertyMetadata(null, (d, e) => ((RichTextBox)d).LoadText()));

        private RtfFormatter _textFormatter;

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public RtfFormatter TextFormatter
        {
            get { return _textFormatter; }
            set
            {
                _textFormatter = value;
                LoadText();
            }
        }

        private void LoadText()
        {
            if (TextFormatter != null)
                TextFormatter.SetText(Document, Text);
        }
    }

    /// <summary>
    /// Loads RTF text into a document; null or empty text leaves it empty.
    /// </summary>
    public class RtfFormatter
    {
        public void SetText(FlowDocument document, string text)
        {
            document.Blocks.Clear();
            if (string.IsNullOrEmpty(text))
                return;
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(text)))
                new TextRange(document.ContentStart, document.ContentEnd).Load(stream, DataFormats.Rtf);
        }
    }
}

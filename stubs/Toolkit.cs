// Small working replacements for the parts of Xceed's WPF toolkit that the recipe editor uses,
// built on WPF's own controls; the toolkit is served by no registry here.
using System;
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

    /// <summary>
    /// WPF's text box with a two-way bindable Value that follows the text. Text that does not
    /// parse leaves Value as it is.
    /// </summary>
    public abstract class ValueTextBox : TextBox
    {
        private readonly DependencyProperty _valueProperty;
        private bool _readingText;

        protected ValueTextBox(DependencyProperty valueProperty)
        {
            _valueProperty = valueProperty;
        }

        protected static DependencyProperty RegisterValue(Type valueType, Type ownerType)
        {
            return DependencyProperty.Register("Value", valueType, ownerType,
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (ValueTextBox)d;
            if (!box._readingText)
                box.Text = box.Format(e.NewValue);
        }

        protected abstract string Format(object value);

        /// <summary>
        /// Returns null when the text does not parse.
        /// </summary>
        protected abstract object Parse(string text);

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            var value = Parse(Text);
            if (value == null)
                return;
            _readingText = true;
            SetCurrentValue(_valueProperty, value);
            _readingText = false;
        }
    }

    public class DecimalUpDown : ValueTextBox
    {
        public static readonly DependencyProperty ValueProperty = RegisterValue(typeof(decimal?), typeof(DecimalUpDown));

        public DecimalUpDown() : base(ValueProperty)
        {
        }

        public decimal? Value
        {
            get { return (decimal?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        protected override string Format(object value)
        {
            return value?.ToString();
        }

        protected override object Parse(string text)
        {
            decimal value;
            return decimal.TryParse(text, out value) ? (object)value : null;
        }
    }

    /// <summary>
    /// Edits the time of day of Value as h:m:s text.
    /// </summary>
    public class TimePicker : ValueTextBox
    {
        public static readonly DependencyProperty ValueProperty = RegisterValue(typeof(DateTime?), typeof(TimePicker));

        public TimePicker() : base(ValueProperty)
        {
        }

        public DateTime? Value
        {
            get { return (DateTime?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        protected override string Format(object value)
        {
            return ((DateTime?)value)?.ToString("HH:mm:ss");
        }

        protected override object Parse(string text)
        {
            DateTime value;
            return DateTime.TryParse(text, out value) ? (object)value : null;
        }
    }
}

/*
 * Supplies the WPF value converters used by the recipe editor's bindings. They turn cell strings
 * into numbers and times and back, and choose which editing control a grid cell shows. They also
 * turn a validation result list into a count, a colour, numbered messages or a tooltip, and
 * summarise a recipe head and a recipe's total step time. Every single-value Convert catches its
 * own exceptions, writes the message to the debug output and returns a neutral default, so a
 * wrongly typed value gives a default instead of an exception. Most ConvertBack methods return
 * null or a fixed value, so those bindings only work one way. The validation converters share one
 * input shape: a list of tuples holding a zero-based line, a zero-based step, a variable name and
 * a reason.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Xceed.Wpf.DataGrid;

namespace Torrozo.UI.RecipeEditor
{
    /// <summary>
    /// Converts a bound string to a decimal for numeric cells, and converts it back to a string.
    /// </summary>
    public class NumConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // A non-string value makes this cast throw and falls to the catch. A null string
                // just fails TryParse below. Both cases give 0.
                var data = (string)value;

                // TryParse here uses the current thread culture, not the culture argument, so
                // decimal separators follow the machine settings; for example "12.5" parses as
                // 12.5 under en-US.
                if (!decimal.TryParse(data, out var num))
                {
                    return 0;
                }
                return num;
            }
            catch (Exception ex)
            {          
                Debug.WriteLine(ex.Message);
            }

            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // A null value throws here, and the catch returns "0" instead.
                return value.ToString();
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }

            return "0";
        }
    }

    /// <summary>
    /// Converts a time-of-day string to a DateTime for the time picker, and converts it back to an
    /// HH:mm:ss string.
    /// </summary>
    public class TimeSpanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var data = (string)value;
                // Unparseable or null input returns DateTime(0), which is midnight on 1 January of
                // year 1.
                if (!DateTime.TryParse(data, out var time))
                {
                    return new DateTime(0);
                }
                // Keeps only the clock part, pins the date to year 1 and drops milliseconds; for
                // example "12:34:56.789" becomes 0001-01-01 12:34:56, the same date as the
                // fallback value.
                time = new DateTime(1,1,1,time.Hour,time.Minute, time.Second);
                return time;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }

            return new DateTime(0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var data = (DateTime)value;
                // Pads each field to two digits, so 9 h 5 min 7 s gives "09:05:07". A null or
                // non-DateTime value fails the unboxing above and yields "00:00:00".
                return $"{data.Hour.ToString("00")}:{data.Minute.ToString("00")}:{data.Second.ToString("00")}";
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }

            return "00:00:00";
        }
    }

    /// <summary>
    /// Decides whether one editing control inside a cell template is shown. The value is a
    /// SmartCellData, and the converter parameter is the name of the control.
    /// </summary>
    internal class VisibilityConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                //将SmartCellData转换为Visibility
                var data = value as SmartCellData;
                if (data == null) return Visibility.Collapsed;
                // A SmartCellData without a RecipeVariableDefine throws here, and the catch
                // collapses the control.
                CellType curCellType = data.RecipeVariableDefine.CellType;
                var masked = data.IsMasked;
                string controlName = parameter as string;
                // At most one named control matches a given cell. A masked cell, or one of type
                // ReadOnly, shows only the TextBlock; otherwise the control paired with the cell
                // type is shown. For example, an unmasked NumInput cell makes "DecimalUpDown"
                // Visible and every other name Collapsed.
                if ((controlName == "ReadonlyComboBox" && curCellType == CellType.ReadOnlySelection && !masked) ||
                    (controlName == "EditableComboBox" && curCellType == CellType.EditableSelection && !masked) ||
                    (controlName == "TextBox" && curCellType == CellType.TextInput && !masked) ||
                    (controlName == "DecimalUpDown" && curCellType == CellType.NumInput && !masked) ||
                    (controlName == "CheckBox" && curCellType == CellType.CheckBox && !masked) ||
                    (controlName == "TextBlock" && (curCellType == CellType.ReadOnly || masked)) ||
                    (controlName == "TimePicker" && curCellType == CellType.TimeInput && !masked))
                return Visibility.Visible;
                else return Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Visibility.Collapsed;
        }
    }
    /// <summary>
    /// 检查值转换为对应的显示内容
    /// 【Recipe配方校验】
    /// </summary>
    internal class ErrContentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // No result list means validation passed. An empty list still reads " 0 Error".
                if (value == null) return " Valid";
                var data = value as List<Tuple<int, int, String, string>>;
                // A value that is not this tuple list makes data null, Count then throws, and the
                // result is " Error".
                return string.Format(" {0} Error",data.Count);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }

            return " Error";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// 检查值转换为对应的显示颜色
    /// 【Recipe配方校验】
    /// </summary>
    internal class ErrColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                //将检查结果转换为Color
                if (value == null) return Brushes.White;
                var data = value as List<Tuple<int, int, String, string>>;
                // Red only when at least one problem is recorded. A null or empty list keeps the
                // background white.
                if (data.Count > 0) return Brushes.Red;
                return Brushes.White;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }

            return Brushes.White;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    ///检查详细信息转换为表格行对应的信息 
    /// </summary>
    public class ErrItemDisplayConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value == null) return "";
                var data = value as List<Tuple<int, int, String, string>>;
                List<string> msg = new List<string>();
                int cnt = 1;
                foreach (var item in data)
                {
                    msg.Add(string.Format("{0}. 第{1}步，第{2}行，变量名：{3}，原因：{4}", cnt++, item.Item2+1, item.Item1+1, item.Item3, item.Item4));
                }
                // Returns a list of strings, one per problem, rather than a single joined string.
                return msg;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value.ToString();
        }
    }

    /// <summary>
    /// 检查详细信息转换为提示信息
    /// </summary>
    internal class ErrTooltipConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Null yields " 0 Error" here, whereas ErrContentConverter reports " Valid" for
                // null.
                if (value == null) return " 0 Error";
                var data = value as List<Tuple<int, int, String, string>>;
                // Builds a header with the count, then one line per problem, using the same
                // one-based step and line numbering as ErrItemDisplayConverter. Two problems give
                // the header line, a blank line, then entries (1) and (2).
                string msg = string.Format("Found {0} erros\r\n", data.Count);
                int cnt = 1;
                foreach (var item in data)
                {
                    msg += string.Format("\r\n({0}). step {1}，Line {2}，{3}，{4}。", cnt++, item.Item2+1, item.Item1+1, item.Item3, item.Item4);
                }
                return msg;
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }

            return " Unknown Error";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    internal class RecipeHeadStringConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value == null) return " （Empty）";
                var data = value as RecipeHead;
                if (data==null) return " （Empty）";
                // The placeholders are out of argument order: {1} is the description, which prints
                // last, after the version, the modifier and the time.
                return string.Format("Recipe Version：{0}\r\n\r\nLast Modified By：{2}\r\nLast Modified Time：{3}\r\nDescription：{1}", 
                data.RecipeVariation,  data.Description,  data.LastModifiedBy,  data.LastRevisionTime);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
            return " （Empty）";
        }


        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Summarises a recipe as its step count and the sum of the durations in its row named Time.
    /// </summary>
    public class RecipeInfoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value == null) return "";
                var data = value as System.Collections.ObjectModel.ObservableCollection<RecipeRow>;
                if (data == null) return "";
                //计算总时间
                int timeIndex = -1;
                // Takes the first row whose TechnicalName is exactly "Time". If no such row
                // exists, timeIndex stays -1, the indexing below throws, and the catch returns an
                // empty string.
                for(int i=0;i<data.Count;i++)
                {
                    if (data[i].TechnicalName=="Time")
                    {
                        timeIndex = i;break;
                    }
                }
                TimeSpan totalTime = new TimeSpan();
                for (int i=0;i<data[timeIndex].RecipeItems.Count;i++)
                {
                    var val = data[timeIndex].RecipeItems[i].Value;
                    // Each value must be h:m:s. RemoveEmptyEntries makes "1::2" split into two
                    // parts, so it is skipped, along with any part that is not an integer. Skipped
                    // items still count as steps.
                    var part = val.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                    if (part.Length==3)
                    {
                        if (int.TryParse(part[0],out int h) &&
                            int.TryParse(part[1],out int m) &&
                            int.TryParse(part[2],out int s))
                        {                         
                            // TimeSpan normalises out-of-range fields, so "0:90:0" adds one and a
                            // half hours.
                            TimeSpan time = new TimeSpan(h,m,s);
                            totalTime += time;
                        }
                    }
                }
                // Hours come from TotalHours, so they can pass 24; minutes and seconds are not
                // padded. "20:00:00" plus "05:30:05" gives 25:30:5 for 2 steps.
                return string.Format("共{0}步，总时间{1}:{2}:{3}", data[timeIndex].RecipeItems.Count, (int)totalTime.TotalHours, totalTime.Minutes, totalTime.Seconds);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }

            return "";
        }


        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
    
    /// <summary>
    /// Turns a selected flag into a border 4 units wide on the left and right. A null or non-bool
    /// value fails the unboxing and falls back to no border.
    /// </summary>
    public class CellBorderConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                bool selected = (bool)value;
                if (selected)
                {
                   return new Thickness(4, 0, 4, 0);
                }
                else 
                {
                   return new Thickness(0, 0, 0, 0);
                }

            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }

            return new Thickness(0, 0, 0, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

    }
    /// <summary>
    /// 根据不同的单元格的状态设置文字颜色
    /// </summary>
    public class CellForeColorConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // values[0] is expected to be the data cell and values[1] the editor view model. A
            // missing or mistyped one, or a cell not bound to a DataRowView, gives black.
            DataCell cell = values[0] as DataCell;
            if (cell == null) return Brushes.Black;

            var vm = values[1] as RecipeEditorControlViewModel;
            if (vm == null) return Brushes.Black;
            
            if (!(cell.DataContext is DataRowView)) return Brushes.Black;
            var row = (cell.DataContext as DataRowView).Row;
            int index = row.Table.Rows.IndexOf(row);//Item行号
            return Brushes.Black;
        }


        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}

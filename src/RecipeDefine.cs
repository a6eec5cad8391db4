/*
 * Holds the data model behind the recipe grid. RecipeVariableDefine describes one variable: its
 * cell type, names, limits and dropdown pairs. SmartCellData holds one cell's raw Value and state,
 * and derives its shown text and tooltip from that define. RecipeRow gathers a row's cells,
 * RecipeHead keeps header fields as text, and RecipePredefine groups numeric limits. Property
 * setters raise no change events, so after changing a cell a caller must call
 * InvokePropertyChanged for the grid to refresh.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media;
using System.Reflection;
using System.Collections.Generic;
using Torrozo.UI.RecipeEditor.Core;
using System.Windows;

namespace Torrozo.UI.RecipeEditor
{
    /// <summary>
    /// 0 is ReadOnly, so a RecipeVariableDefine whose CellType is never set gets ReadOnly.
    /// </summary>
    public enum CellType
    {
        ReadOnly = 0,
        TextInput = 1,
        EditableSelection = 2,
        TimeInput = 3,
        ReadOnlySelection = 4,
        NumInput = 5,
        CheckBox = 6
    }

    public class RecipePredefine
    {
        public double MaxTempRampUpRate { get; set; }
        public double MaxTempRampDownRate { get; set; }
        public double MaxTempDT { get; set; }

        public double MinHeatPurge { get; set; }
        public double MinSpindleSpeed { get; set; }
        public double MinPressureSetpoint { get; set; }

        public double MaxPressRampRate { get; set; }
        public double MaxSpindleRampRate { get; set; }

        public double MaxTempSetpoint { get; set; }

        public double AZoneMaxCurrentSetpoint { get; set; }
        public double BZoneMaxCurrentSetpoint { get; set; }
        public double CZoneMaxCurrentSetpoint { get; set; }
        public double DZoneMaxCurrentSetpoint { get; set; }
    }

    public class RecipeRow
    {
        private ObservableCollection<SmartCellData> _recipeItems = new ObservableCollection<SmartCellData>();

        /// <summary>
        /// Cells are added in argument order; with no arguments the row starts with an empty
        /// collection.
        /// </summary>
        public RecipeRow(params SmartCellData[] vars)
        {
            foreach (var variable in vars)
                _recipeItems.Add(variable);
        }

        public string CatalogName { get; set; }
        public string FriendlyName { get; set; }
        public string TechnicalName { get; set; }
        public ObservableCollection<SmartCellData> RecipeItems
        {
            // Assigning replaces the collection itself, and RecipeRow raises no change event for
            // it.
            set { _recipeItems = value; }
            get { return _recipeItems; }
        }
    }

    /// <summary>
    /// Every field is text; RecipeInfoEditor writes PurgeActive as "true" or "false" and reads the
    /// pin states as "Up" or "Down".
    /// </summary>
    public class RecipeHead
    {
        public string RecipeVariation { get; set; }

        public string CreationTime { get; set; }
        public string LastRevisionTime { get; set; }
        public string CreatedBy { get; set; }
        public string LastModifiedBy { get; set; }

        public string PressureMode { get; set; }
        public string Description { get; set; }

        public string BasePressure { get; set; }
        public string PumpDownLimit { get; set; }
        public string PurgeActive { get; set; }

        public string Barcode { get; set; }
        public string SubstrateTemp { get; set; }

        public string PumpingPinState { get; set; }
        public string PinStateAfterVent { get; set; }
        public string PinDownPressure { get; set; }
    }


    public class RecipeVariableDefine
    {
        //Control Properties
        public CellType CellType { get; set; } // default ReadOnly

        //Descriptive Properties
        public string CatalogName { get; set; }
        public string GroupName { get; set; }
        public string FriendlyName { get; set; }
        public string TechnicalName { get; set; }
        public string DeviceType { get; set; }
        public string Description { get; set; }

        //Constraint Properties
        public double MinValue { get; set; }
        public double MaxValue { get; set; }

        /// <summary>
        /// Item1 is the stored Value and Item2 the text Display shows for it.
        /// </summary>
        public List<Tuple<string, string>> DropdownItemList { get; set; } //dropdown selection list
    }

    public class SmartCellData : INotifyPropertyChanged
    {
        public RecipeVariableDefine RecipeVariableDefine { get; set; }

        public int RowIndex { get; set; }
        public int ColIndex { get; set; }

        public bool IsRunning { get; set; }
        public bool IsHidden { get; set; }
        public bool IsMasked { get; set; }

        public Brush Foreground { get; set; }
        public Brush Background { get; set; }
        public FontWeight FontWeight { get; set; }

        public string Value { get; set; }
        public string ErrInfo { get; set; }
        public object Tag { get; set; }

        public string AdditionalInfo { get; set; }

        /// <summary>
        /// Returns Display, so any string conversion of the cell shows the formatted text rather
        /// than Value.
        /// </summary>
        public override string ToString()
        {
            return Display;
        }

        public string ToolTip
        {
            get
            {
                string tooltip = "n/a";

                // RecipeVariableDefine must be set: unlike Display, this getter has no catch, so a
                // null define throws.
                switch (RecipeVariableDefine.CellType)
                {
                    case CellType.NumInput:
                        // Max uses the same formatting as Display: with a comma group separator,
                        // MaxValue 1234.5 gives "1'234.5".
                        tooltip = $"{RecipeVariableDefine.FriendlyName}\r\n" +
                                  $"Max：{RecipeVariableDefine.MaxValue.ToString("N2").TrimEnd('0').TrimEnd('.').Replace(',', '\'')}\r\n" +
                                  $"Value：{Display}";
                        break;

                    default:
                        // An empty or null Display shows as "Empty".
                        tooltip = $"{RecipeVariableDefine.FriendlyName}\r\n" +
                                  $"Value：{(string.IsNullOrEmpty(Display) ? "Empty" : Display)}";
                        break;
                }

                if (!string.IsNullOrEmpty(AdditionalInfo)) tooltip += "\r\n" + AdditionalInfo;
                if (!string.IsNullOrEmpty(ErrInfo)) tooltip += "\r\n\r\nError：" + ErrInfo;

                return tooltip;
            }
        }

        /// <summary>
        /// Checks run in order: hidden gives an empty string, then masked gives "*", and only then
        /// does the cell type pick a format. Any exception, such as a null define or a Value that
        /// bool.Parse rejects, is written to debug output and the raw Value is returned.
        /// </summary>
        public string Display
        {
            get
            {
                try
                {
                    if (IsHidden) return "";
                    if (IsMasked) return "*";

                    if (RecipeVariableDefine.CellType == CellType.ReadOnlySelection && RecipeVariableDefine.DropdownItemList != null)
                        // for String ReadOnlySelection
                    {
                        // Value is matched against Item1; with no match the code falls through and
                        // the raw Value is shown.
                        Tuple<string, string> item = RecipeVariableDefine.DropdownItemList.Find(o => o.Item1 == Value);
                        if (item != null)
                            return item.Item2;

                    }
                    else if (RecipeVariableDefine.CellType == CellType.CheckBox)
                    {
                        // An int Tag is shown after the mark, e.g. Value "True" with Tag 3 gives
                        // "【√】 3"; bool.Parse accepts True or False in any letter case.
                        if (Tag != null && Tag is int)
                        {
                            if (bool.Parse(Value))
                                return "【√】 " + Tag;
                            return "       " + Tag;
                        }
                        if (bool.Parse(Value))
                            return "【√】";
                        return "      ";
                    }
                    else if (RecipeVariableDefine.CellType == CellType.NumInput)
                    {
                        double d;
                        // A null Value throws here and is caught, returning null. Otherwise "1000"
                        // becomes "1,000.00" under a comma-grouping culture, loses its trailing
                        // zeros and dot, and ends as "1'000"; values round to two decimals.
                        if (double.TryParse(Value.ToString(), out d))
                        {
                            string result = d.ToString("N2");

                            return result.TrimEnd('0').TrimEnd('.').Replace(',', '\'');
                        }
                    }
                }
                catch (Exception e)
                {
                    System.Diagnostics.Debug.WriteLine(e.Message);
                }
                return Value;
            }
        }

        #region INotifyPropertyChanged member
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event once for every public property found by reflection, including Display
        /// and ToolTip, so all bindings on the cell re-read.
        /// </summary>
        public void InvokePropertyChanged()
        {
            if (PropertyChanged == null) return;
            foreach (PropertyInfo propertyInfo in GetType().GetProperties())
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyInfo.Name));
            }
        }

        /// <summary>
        /// Raises the event for the named property only.
        /// </summary>
        public void InvokePropertyChanged(string proName)
        {
            if (PropertyChanged == null) return;

            PropertyChanged(this, new PropertyChangedEventArgs(proName));
        }
        #endregion
    }
}

/*
 * Drives a WPF recipe editor in which each variable of a recipe is a grid row and each process
 * step is a column. LoadRecipe parses a format XML into reading and saving layouts, then builds
 * RecipeRows from the step data of a recipe XML. RefreshDataGrid rebuilds the Xceed grid columns
 * to match. RefreshCellsDisplay re-validates, masks, colours and summarises every cell after each
 * change. Cell edits and context-menu actions save full snapshots of RecipeRows into UndoList and
 * RedoList. GetRecipeContentString turns the grid back into step XML for saving or Excel export.
 * DataGridControl must be assigned before a recipe is loaded, because most members use it
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using Torrozo.Controls.RecipeCompare;
using Torrozo.UI.RecipeEditor.Core;
using Torrozo.UI.RecipeEditor.View;
using ExcelLibrary.SpreadSheet;
using Microsoft.Win32;
using Xceed.Wpf.DataGrid;
using Cell = ExcelLibrary.SpreadSheet.Cell;

namespace Torrozo.UI.RecipeEditor
{
    /// <summary>
    /// Exposes the recipe grid and its commands to the view through INotifyPropertyChanged. Most
    /// auto-properties raise no notification themselves, so the methods call InvokePropertyChanged
    /// by name after changing them.
    /// </summary>
    public class RecipeEditorControlViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// key：父级表格名称   value：字段信息（子级表格名称--变量信息）
        /// </summary>
        private Dictionary<string, Dictionary<string, List<RecipeVariableDefine>>> _recipeReadingFormat;

        /// <summary>
        /// （技术变量名-数据库XML节点层级名称）
        /// </summary>
        private Dictionary<string, List<String>> _recipeSavingFormat;

        /// <summary>
        /// Outer XML of the last format passed to LoadRecipe. Export2Excel parses it again to write
        /// the catalog, group and step label columns. It stays null until a recipe has been loaded,
        /// so an export before that fails inside the export's catch.
        /// </summary>
        private String _currentRecipeFormatContent;

        /// <summary>
        /// Each entry holds a label cut to 50 characters, the full description, the RecipeRows
        /// state from before the action, and an id. Index 0 is the most recent action and the one
        /// an undo without a chosen id reverts.
        /// </summary>
        public List<Tuple<String, string, ObservableCollection<RecipeRow>, Guid>> UndoList { get; set; }

        /// <summary>
        /// Same shape as UndoList. Index 0 is the next action to redo, and Item3 holds the rows
        /// that redoing that entry restores.
        /// </summary>
        public List<Tuple<String, string, ObservableCollection<RecipeRow>, Guid>> RedoList { get; set; }

        /// <summary>
        /// Computed on each read. The code raises its change notification by hand every time either
        /// list is replaced.
        /// </summary>
        public bool IsUndoEnabled { get { return  UndoList != null && UndoList.Count > 0; } }

        public bool IsRedoEnabled { get { return  RedoList != null && RedoList.Count > 0; } }

        /// <summary>
        /// One RecipeRow per format variable, in format order. RecipeItems holds one cell per step,
        /// so RecipeItems[i] is shown in grid column i + 1, because column 0 is the row header.
        /// Undo and redo replace the whole collection.
        /// </summary>
        public ObservableCollection<RecipeRow> RecipeRows { get; set; }

        /// <summary>
        /// Snapshot taken when a cell editor opens. It becomes the undo entry only if the edit
        /// actually changes the value.
        /// </summary>
        private ObservableCollection<RecipeRow> _previousRecipeRows { get; set; }

        /// <summary>
        /// Value of the edited cell when its editor opened. SmartCellEditorUnloaded compares it
        /// with the new value.
        /// </summary>
        private String _valueBeforeEditing { get; set; }

        private SmartCellData _currentEditingCellData { get; set; }


        /// <summary>
        /// Validation results rebuilt by each RefreshCellsDisplay pass as (row index, zero-based
        /// step index, friendly name, message). A step column title turns red when any entry has
        /// that step index.
        /// </summary>
        public List<Tuple<Int32, Int32, String, String>> Errors { get; set; }

        /// <summary>
        /// Built once in the constructor, with one (label, variation name) pair for each XML file
        /// found in the Config folder.
        /// </summary>
        public List<Tuple<String, string>> CreateRecipeList { get; set; }

        /// <summary>
        /// Same variations as CreateRecipeList, with a label for opening a file converted to that
        /// variation. OpenLocalRecipe accepts such a variation name as an override.
        /// </summary>
        public List<Tuple<String, string>> OpenRecipeList { get; set; }

        /// <summary>
        /// The Xceed grid the view passes in. Columns, selection, context menu, resources and
        /// scrolling are all read from or written to it, so it must be set before any command or
        /// load runs.
        /// </summary>
        public DataGridControl DataGridControl { get; set; }

        /// <summary>
        /// 当前正在运行的步序号
        /// </summary>
        public Int32 CurrentRunningStepNo { get; set; }

        /// <summary>
        /// 当前单步的可见性
        /// </summary>
        public Visibility SingleAppElementVisibility { get; set; }

        public Visibility RecipeInfoTextVisibility { get; set; }

        /// <summary>
        /// All command properties are assigned in the constructor. Their CanExecute delegates
        /// return true, so every guard lives inside the handler.
        /// </summary>
        public ICommand ShowDetailedErrInfoCommand { get; set; }

        public ICommand EditRecipeInfoCommand { get; set; }

        public ICommand RightClickCommand { get; set; }

        public ICommand OpenLocalRecipeCommand { get; set; }

        public ICommand ExpandGroupCommand { get; set; }

        public ICommand CollapseGroupCommand { get; set; }

        public ICommand SaveRecipeCommand { get; set; }

        public ICommand RecipeHelpDocCommand { get; set; }

        public ICommand RecipeExport2ExcelCommand { get; set; }

        public ICommand ToggleHideSameCommand { get; set; }

        public ICommand UndoCommand { get; set; }

        public ICommand RedoCommand { get; set; }

        public ICommand SmartCellEditorLoadedCommand { get; set; }

        public ICommand SmartCellEditorUnloadedCommand { get; set; }

        /// <summary>
        /// Replaced with a new instance at every LoadRecipe and filled from the root attributes of
        /// the recipe XML. GetRecipeContentString stamps it and writes it back as root attributes.
        /// </summary>
        public RecipeHead RecipeHead { get; set; }

        /// <summary>
        /// Raised by SaveRecipeFile with the serialized recipe XML string as the sender and null
        /// event args. Persisting the text is left to the subscriber.
        /// </summary>
        public event EventHandler OnSaveRecipeFile;


        /// <summary>
        /// True for the duration of LoadRecipe. The finally block resets it even when the load
        /// throws.
        /// </summary>
        public bool IsBusy { set; get; }

        

        /// <summary>
        /// 是否隐藏相邻的相同内容
        /// </summary>
        public bool IsHideSameContent { get; set; }

        /// <summary>
        /// Summary text set by CalcRecipeTime: the number of steps and the total run time, with
        /// loops expanded.
        /// </summary>
        public string RecipeInfo { get; set; }

        /// <summary>
        /// Technical names whose cells RefreshCellsDisplay always masks. This outranks the
        /// condition-based masking, and null means no names.
        /// </summary>
        public HashSet<String> MaskedTechNames { get; set; }

        /// <summary>
        /// Catalog names whose cells are masked, checked after MaskedTechNames. Null means no
        /// catalogs.
        /// </summary>
        public HashSet<String> MaskedCatalogNames { get; set; }

        /// <summary>
        /// Raised after a local file loads, with a Tuple of the variation name and the file path as
        /// the sender.
        /// </summary>
        public event EventHandler OnLocalRecipeOpened;

        /// <summary>
        /// Raised at the end of a successful LoadRecipe, with the recipeContent string exactly as
        /// passed in as the sender.
        /// </summary>
        public event EventHandler OnLoadRecipeContent;


        /// <summary>
        /// 工艺程序是否已经被修改？
        /// </summary>
        public bool IsRecipeModified { get; set; }

        /// <summary>
        /// RecipeVersion attribute of the last loaded format. When a load brings a different value,
        /// the column copy buffer is cleared.
        /// </summary>
        private String _currentRecipeVariationName = String.Empty;

        /// <summary>
        /// Column copy buffer. The key is the 1-based step number of a copied column, and the value
        /// holds one cell per row in RecipeRows order. Copy and cut fill it, and paste inserts its
        /// columns in the dictionary's enumeration order. Paste uses row positions, which is why a
        /// change of variation clears it.
        /// </summary>
        private Dictionary<int, List<SmartCellData>> _copiedColumnDatas = new Dictionary<int, List<SmartCellData>>();

        /// <summary>
        /// 当前登录用户名
        /// </summary>
        public String UserName { get; set; }

        /// <summary>
        /// 预定义的工艺程序常量
        /// </summary>
        private Dictionary<string, String> _preDefinedRecipeVars { get; set; }

        /// <summary>
        /// 预定义的校验规则
        /// </summary>
        private List<Tuple<string, string, string>> _validationRules { get; set; }


        /// <summary>
        /// 校验用的虚拟变量
        /// </summary>
        private List<string> _checkVariables { get; set; }

        /// <summary>
        /// key:变量名称   value：Recipe工艺程序变量的行索引
        /// </summary>
        private Dictionary<string, int> RowVarNameDic { get; set; }



        /// <summary>
        /// Set through EnableBarcode, which also raises the notification for IsBarcodeVisibility.
        /// </summary>
        public bool IsBarcodeEnabled { get; set; }

        public Visibility IsBarcodeVisibility
        {
            // Hidden rather than Collapsed, so the barcode element keeps its layout space when
            // disabled.
            get{ return IsBarcodeEnabled ? Visibility.Visible : Visibility.Hidden; }
        }

        /// <summary>
        /// Builds the variation lists from disk and wires every command. No recipe is loaded here,
        /// and RecipeRows stays null until LoadRecipe runs.
        /// </summary>
        public RecipeEditorControlViewModel()
        {
            UndoList =new List<Tuple<string, string, ObservableCollection<RecipeRow>, Guid>>();
            RedoList =new List<Tuple<string, string, ObservableCollection<RecipeRow>, Guid>>();

            CreateRecipeList = new List<Tuple<string, string>>();
            OpenRecipeList = new List<Tuple<string, string>>();
            // Scans the Config folder next to the running executable. Each .xml file name without
            // its extension becomes one create entry and one open-as entry.
            var definedRecipeVariations = GetDefinedRecipeVariations();
            foreach (var variation in definedRecipeVariations)
            {
                CreateRecipeList.Add(new Tuple<string, string>("配置：" + variation, variation));
                OpenRecipeList.Add(new Tuple<string, string>("转换为配置：" + variation, variation));
            }


            // Both elements start collapsed and are not changed again by the members shown here.
            RecipeInfoTextVisibility = Visibility.Collapsed;
            SingleAppElementVisibility = Visibility.Collapsed;
            RightClickCommand = new DelegatedCommand((o) => true, (o) => RightClickAction());
            ExpandGroupCommand = new DelegatedCommand((o) => true, (o) => ExpandGroups());
            CollapseGroupCommand = new DelegatedCommand((o) => true, (o) => CollapseGroups());
            SaveRecipeCommand = new DelegatedCommand((o) => true, (o) => SaveRecipeFile());
            OpenLocalRecipeCommand = new DelegatedCommand((o) => true, (o) => OpenLocalRecipe());
            ShowDetailedErrInfoCommand = new DelegatedCommand((o) => true, (o) => ShowDetailedErrInformation());
            EditRecipeInfoCommand = new DelegatedCommand((o) => true, (o) => EditRecipeInformation());
            RecipeHelpDocCommand = new DelegatedCommand((o) => true, (o) => ShowHelpDocView());
            RecipeExport2ExcelCommand = new DelegatedCommand((o) => true, (o) => Export2Excel());
            ToggleHideSameCommand = new DelegatedCommand((o) => true, (o) => ToggleHideSameContent());
            UndoCommand = new DelegatedCommand((o) =>true, (o) => UndoOperation(o));
            RedoCommand = new DelegatedCommand((o) => true, (o) => RedoOperation(o));
            SmartCellEditorLoadedCommand = new DelegatedCommand((o) => true, (o) => SmartCellEditorLoaded(o));
            SmartCellEditorUnloadedCommand = new DelegatedCommand((o) => true, (o) => SmartCellEditorUnloaded(o));
        }

        /// <summary>
        /// Runs when a cell editor appears. It records the cell and its value, and snapshots the
        /// whole grid so SmartCellEditorUnloaded can push an undo entry. A parameter that is not a
        /// SmartCellData leaves the field null, so the matching unload only refreshes the display.
        /// </summary>
        private void SmartCellEditorLoaded(object obj)
        {
            _currentEditingCellData = obj as SmartCellData;
            if (_currentEditingCellData == null) return;

            _valueBeforeEditing = _currentEditingCellData.Value;
            // The snapshot is taken on every editor load, even when the edit later changes
            // nothing. In that case it is simply not pushed to the undo list.
            _previousRecipeRows = CloneRecipeRowData(RecipeRows);
        }

        /// <summary>
        /// Builds new RecipeRow and SmartCellData objects with the same display and value
        /// properties. It backs every undo and redo snapshot, so later edits to the live cells do
        /// not alter history. RowIndex, ColIndex and Tag are not set here; RefreshCellsDisplay
        /// recomputes them on the next pass.
        /// </summary>
        private ObservableCollection<RecipeRow> CloneRecipeRowData(ObservableCollection<RecipeRow> oldData)
        {
            ObservableCollection<RecipeRow> result=new ObservableCollection<RecipeRow>();
            foreach (RecipeRow row in oldData)
            {
                // RecipeItems is created explicitly so cells can be appended below in their
                // original step order.
                RecipeRow tmpRow=new RecipeRow()
                {
                    CatalogName = row.CatalogName,
                    FriendlyName = row.FriendlyName,
                    TechnicalName = row.TechnicalName,
                    RecipeItems =new ObservableCollection<SmartCellData>()
                };
                result.Add(tmpRow);

                foreach (SmartCellData cell in row.RecipeItems)
                {
                    SmartCellData tmpCell=new SmartCellData()
                    {
                        Background = cell.Background,
                        ErrInfo = cell.ErrInfo,
                        FontWeight = cell.FontWeight,
                        Foreground = cell.Foreground,
                        IsHidden = cell.IsHidden,
                        IsMasked = cell.IsMasked,
                        IsRunning = cell.IsRunning,
                        RecipeVariableDefine = cell.RecipeVariableDefine,
                        Value = cell.Value
                    };
                    tmpRow.RecipeItems.Add(tmpCell);
                }
            }

            return result;
        }

        /// <summary>
        /// Commits a finished cell edit when the value differs from the one captured at load. It
        /// marks the recipe modified, spreads the new value over the current selection, and records
        /// the pre-edit snapshot as one undo step. The label uses ColIndex + 1 as the step number
        /// together with the variable's catalog and friendly name.
        /// </summary>
        private void SmartCellEditorUnloaded(object obj)
        {
            if (_currentEditingCellData!=null&&_currentEditingCellData.Value != _valueBeforeEditing)
            {
                IsRecipeModified = true;
                // The returned count includes the edited cell itself when it lies inside the
                // selection. A count below 2 therefore means only that cell changed, and the label
                // names a single cell. Otherwise the label adds the number of cells written.
                int cnt=OverrideSelectedCellsData();
                if (cnt<2)
                    AddUndoHistory(String.Format("第{0}步（{1}）", _currentEditingCellData.ColIndex + 1, _currentEditingCellData.RecipeVariableDefine.CatalogName+_currentEditingCellData.RecipeVariableDefine.FriendlyName), _previousRecipeRows);
                else
                    AddUndoHistory(String.Format("第{0}步（{1}）等{2}个单元格数据", _currentEditingCellData.ColIndex + 1, _currentEditingCellData.RecipeVariableDefine.CatalogName + _currentEditingCellData.RecipeVariableDefine.FriendlyName,cnt), _previousRecipeRows);
            }
            // Runs even when nothing changed, and does not scroll to the running step.
            RefreshCellsDisplay(false);
        }

        /// <summary>
        /// Pushes a snapshot onto the front of UndoList and empties RedoList, because a new action
        /// starts a new branch of history. The short label keeps the first 50 characters and adds
        /// "..."; a 60-character description becomes 53 characters. A null snapshot is only written
        /// to debug output.
        /// </summary>
        private void AddUndoHistory(String description, ObservableCollection<RecipeRow> recipeRows)
        {
            Debug.WriteLine(description);

            if (recipeRows == null) return;
            string shortDescription = "";
            if (description.Length > 50)
            {
                shortDescription = description.Substring(0, 50);
                shortDescription += "...";
            }else
            {
                shortDescription = description;
            }
            UndoList.Insert(0,new Tuple<string, string, ObservableCollection<RecipeRow>, Guid>(shortDescription, description, recipeRows, Guid.NewGuid()));
            // ToList gives a new list object, so the PropertyChanged raised below hands the
            // binding a different list instance.
            UndoList = UndoList.ToList();

            RedoList = new List<Tuple<string, string, ObservableCollection<RecipeRow>, Guid>>();

            InvokePropertyChanged("UndoList");
            InvokePropertyChanged("RedoList");
            InvokePropertyChanged("IsUndoEnabled");
            InvokePropertyChanged("IsRedoEnabled");
        }

        /// <summary>
        /// 恢复操作
        /// </summary>
        private void RedoOperation(object obj)
        {
            try
            {
                if (RedoList == null || RedoList.Count == 0) return;
                Guid redoId=Guid.Empty;
                if (obj == null)
                    redoId = RedoList[0].Item4 ;
                else
                {
                    // A parameter that is not a Guid makes this cast throw. The catch below turns
                    // that into a warning box.
                    redoId = (Guid) obj;
                }

                int redoIndex = RedoList.FindIndex(o => o.Item4 == redoId);
                // An id that is not in the list does nothing.
                if (redoIndex < 0) return;

                // UndoList is reversed so the entries appended below land at its end, then
                // reversed back so the last one appended ends up at index 0. Each redone entry
                // needs, as its undo snapshot, the state that existed before it. For entry 0 that
                // is a clone of the current rows; for entry i it is RedoList[i-1].Item3. Example:
                // RedoList [R0,R1,R2] redone to R1 gives UndoList [R1', R0', ...], rows set to
                // R1.Item3, and RedoList [R2].
                UndoList.Reverse();

                for (int i = 0; i <= redoIndex; i++)
                {
                    if (i == 0)
                        UndoList.Add(new Tuple<string, string, ObservableCollection<RecipeRow>, Guid>(RedoList[i].Item1, RedoList[i].Item2, CloneRecipeRowData(RecipeRows), RedoList[i].Item4));
                    else
                    {
                        UndoList.Add(new Tuple<string, string, ObservableCollection<RecipeRow>, Guid>(RedoList[i].Item1, RedoList[i].Item2, RedoList[i-1].Item3, RedoList[i].Item4));
                    }
                }
                UndoList.Reverse();
                UndoList = UndoList.ToList();

                // The snapshot collection itself becomes the live rows rather than a clone. Its
                // redo entry is removed on the next line, so no history entry still points to it.
                RecipeRows = RedoList[redoIndex].Item3;
                RedoList.RemoveRange(0,redoIndex+1);
                RedoList = RedoList.ToList();

                // Columns are rebuilt because a snapshot may have a different number of steps
                // after a cut, delete or insert.
                RefreshDataGrid();
                RefreshCellsDisplay(false);

                InvokePropertyChanged("UndoList");
                InvokePropertyChanged("RedoList");
                InvokePropertyChanged("IsUndoEnabled");
                InvokePropertyChanged("IsRedoEnabled");
            }
            catch (Exception cc)
            {
                Debug.WriteLine(cc.Message);
                MessageBox.Show(String.Format("恢复动作失败！\r\n\r\n{0}", cc.Message), "警告", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// 撤销操作
        /// </summary>
        private void UndoOperation(object obj)
        {
            try
            {
                if (UndoList == null || UndoList.Count == 0) return;
                Guid undoId = Guid.Empty;
                if (obj == null)
                    undoId = UndoList[0].Item4;
                else
                {
                    undoId = (Guid)obj;
                }
                int undoIndex=UndoList.FindIndex(o => o.Item4 == undoId);
                if (undoIndex < 0) return;

                // Each undone entry moves to RedoList with the state that existed after it. For
                // entry 0 that is a clone of the current rows; for entry i it is
                // UndoList[i-1].Item3. Example: UndoList [U0,U1,U2] undone to U1 leaves RedoList
                // [U1', U0', ...], rows set to U1.Item3, and UndoList [U2].
                RedoList.Reverse();
                for (int i = 0; i <= undoIndex; i++)
                {
                    if (i == 0)
                        RedoList.Add(new Tuple<string, string, ObservableCollection<RecipeRow>, Guid>(UndoList[i].Item1, UndoList[i].Item2, CloneRecipeRowData(RecipeRows), UndoList[i].Item4));
                    else
                    {
                        RedoList.Add(new Tuple<string, string, ObservableCollection<RecipeRow>, Guid>(UndoList[i].Item1, UndoList[i].Item2, UndoList[i - 1].Item3, UndoList[i].Item4));
                    }
                }
                
                RedoList.Reverse();
                RedoList = RedoList.ToList();

                // As in redo, the stored snapshot becomes the live collection. Its undo entry is
                // removed next, so no history entry still points to it.
                RecipeRows = UndoList[undoIndex].Item3;
                UndoList.RemoveRange(0, undoIndex + 1);
                UndoList = UndoList.ToList();
                
                RefreshDataGrid();
                RefreshCellsDisplay(false);

                InvokePropertyChanged("UndoList");
                InvokePropertyChanged("RedoList");
                InvokePropertyChanged("IsUndoEnabled");
                InvokePropertyChanged("IsRedoEnabled");
            }
            catch (Exception cc)
            {
                Debug.WriteLine(cc.Message);
                MessageBox.Show(String.Format("撤销动作失败！\r\n\r\n{0}", cc.Message), "警告", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Flips the flag that RefreshCellsDisplay reads when it sets IsHidden on cells equal to
        /// the previous step.
        /// </summary>
        private void ToggleHideSameContent()
        {
            IsHideSameContent = !IsHideSameContent;
            RefreshCellsDisplay(false);
        }

        /// <summary>
        /// Returns the base names of all *.xml files in the Config folder beside the executable;
        /// "A.xml" becomes "A". The list is empty when the folder does not exist.
        /// </summary>
        public List<String> GetDefinedRecipeVariations()
        {
            List<String> result=new List<string>();
            var associateDir = new FileInfo(Process.GetCurrentProcess().MainModule.FileName).Directory;
            var searchPath = associateDir + "\\" + "Config" + "\\";
            var searchDir = new DirectoryInfo(searchPath);
            if (searchDir.Exists)
            {
                foreach (var fileInfo in searchDir.GetFiles("*.xml"))
                {
                    result.Add(fileInfo.Name.Substring(0, fileInfo.Name.Length - fileInfo.Extension.Length));
                }
            }

            return result;
        }

        /// <summary>
        /// 导出到Excel
        /// </summary>
        private void Export2Excel()
        {
            try
            {
                if (RecipeRows==null)
                    return;

                var sfd = new SaveFileDialog { DefaultExt = ".xls", Filter = "Excel文件 (.xls)|*.xls|所有文件 (*.*)|*.*" };
                if (sfd.ShowDialog() == true)
                {
                    // An existing file at the chosen path is deleted before the new workbook is
                    // saved.
                    if (File.Exists(sfd.FileName))
                        File.Delete(sfd.FileName);

                    Workbook workbook = new Workbook();
                    Worksheet worksheet = new Worksheet("First Sheet");

                    #region 生成明细表头

                    XmlDocument xdoc = new XmlDocument();
                    xdoc.LoadXml(_currentRecipeFormatContent);
                    var catalogNodes = xdoc.SelectNodes("TableRecipeFormat/Catalog");
                    // Row cursors for the three label columns. k3 advances by a catalog's total
                    // number of Step nodes, k1 by a group's Step count, and k2 by one per Step.
                    // Example: a catalog with groups of 2 and 3 steps writes the catalog at row 0,
                    // the groups at rows 0 and 2, and the steps at rows 0 to 4; the next catalog
                    // starts at row 5.
                    int k1 = 0, k2 = 0, k3 = 0;
                    foreach (XmlElement catalogNode in catalogNodes)
                    {
                        var groupNodes = catalogNode.SelectNodes("Group/Step");
                        var catalogName = catalogNode.Attributes["DisplayName"].Value;
                        worksheet.Cells[k3, 0] = new Cell(catalogName);
                        k3 += groupNodes.Count;

                        var tierNodes = catalogNode.SelectNodes("Group");
                        foreach (XmlElement tierNode in tierNodes)
                        {
                            var finalNodes = tierNode.SelectNodes("Step");
                            var groupName = tierNode.Attributes["DisplayName"].Value;
                            worksheet.Cells[k1, 1] = new Cell(groupName);
                            k1 += finalNodes.Count;
                            foreach (XmlElement finalNode in finalNodes)
                            {
                                var stepName = finalNode.Attributes["DisplayName"].Value;
                                worksheet.Cells[k2, 2] = new Cell(stepName);
                                k2++;
                            }
                        }
                    }

                    #endregion

                    #region 生成数据

                    // Serializing may open the user-name dialog and stamps the header revision
                    // fields, just as saving does. An empty grid yields an empty string, and
                    // LoadXml then throws into the catch below.
                    String recipeContent = GetRecipeContentString();

                    var xdoc1 = new XmlDocument();
                    xdoc1.LoadXml(recipeContent);
                    var stepNodes = xdoc1.SelectNodes("/TableRecipeData/Step");
                    for (int i = 0; i < stepNodes.Count; i++)
                    {
                        // Flattens the attributes of the step element, its children and its
                        // grandchildren into one dictionary. An attribute name repeated within one
                        // step makes Add throw and ends the export.
                        Dictionary<String, String> dic = new Dictionary<string, string>();
                        foreach (XmlAttribute attribute in stepNodes[i].Attributes)
                        {
                            dic.Add(attribute.Name, attribute.Value);
                        }

                        foreach (XmlElement groupElement in stepNodes[i].ChildNodes)
                        {
                            foreach (XmlAttribute attribute in groupElement.Attributes)
                            {
                                dic.Add(attribute.Name, attribute.Value);
                            }

                            foreach (XmlElement stepElement in groupElement.ChildNodes)
                            {
                                foreach (XmlAttribute attribute in stepElement.Attributes)
                                {
                                    dic.Add(attribute.Name, attribute.Value);
                                }
                            }
                        }


                        // j counts rows down the sheet in the dictionary's key order. Step i goes
                        // to sheet column i + 3, after the three label columns.
                        int j = 0;
                        foreach (var key in dic.Keys)
                        {
                            worksheet.Cells.ColumnWidth[(ushort) j] = 4000;

                            var value = dic[key];
                            double val = 0;
                            // Text that parses as a double under the current culture is stored as
                            // a numeric cell; anything else is stored as text.
                            if (Double.TryParse(value, out val))
                            {
                                worksheet.Cells[j, i + 3] = new Cell(val);
                            }
                            else
                            {
                                worksheet.Cells[j, i + 3] = new Cell(value);
                            }
                            j++;
                        }
                    }

                    #endregion

                    workbook.Worksheets.Add(worksheet);
                    workbook.Save(sfd.FileName);

                    MessageBox.Show(String.Format("成功导出到Excel文件！\r\n\r\n{0}", sfd.FileName), "导出", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception cc)
            {
                Debug.WriteLine(cc.Message);
                MessageBox.Show(String.Format("导出Excel文件发生异常！\r\n\r\n{0}", cc.Message), "导出", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Toggles the single help window: it is hidden if visible and shown otherwise. This view
        /// model becomes its DataContext each time.
        /// </summary>
        private void ShowHelpDocView()
        {
            var docView = RecipeHelpView.Instance;
            docView.Owner = Application.Current.MainWindow;
            docView.DataContext = this;
            if (docView.Visibility == Visibility.Visible)
                docView.Hide();
            else
                docView.Show();
        }

        /// <summary>
        /// Opens the header editor modally on the current RecipeHead. After it closes, RecipeHead
        /// notification is raised so bindings read the header again.
        /// </summary>
        private void EditRecipeInformation()
        {
            var editor=new RecipeInfoEditor()
            {
                RecipeHead = this.RecipeHead,
                Owner = Application.Current.MainWindow
            };
            editor.ShowDialog();
            InvokePropertyChanged("RecipeHead");
        }

        /// <summary>
        /// Sets the flag and notifies IsBarcodeVisibility, the property the view binds to.
        /// </summary>
        public void EnableBarcode(bool enable)
        {
            IsBarcodeEnabled = enable;
            InvokePropertyChanged("IsBarcodeVisibility");
        }

        /// <summary>
        /// Stores the user name that GetRecipeContentString writes as LastModifiedBy. With a name
        /// set there, no prompt appears.
        /// </summary>
        public void SetCurrentUser(string user)
        {
            UserName = user;
            InvokePropertyChanged("UserName");
        }


        /// <summary>
        /// Toggles the single error-details window in the same way as the help window, with this
        /// view model as its data source.
        /// </summary>
        private void ShowDetailedErrInformation()
        {
            var moreInfoWindow = ErrorInformationDetailsView.Instance;
            moreInfoWindow.Owner = Application.Current.MainWindow;
            moreInfoWindow.DataContext = this;
            if (moreInfoWindow.Visibility == Visibility.Visible)
                moreInfoWindow.Hide();
            else
                moreInfoWindow.Show();
        }

        /// <summary>
        /// Copies the edited cell's value into every selected cell of the same CellType and returns
        /// how many cells were written. Grid column 0 is the row header, so grid column c maps to
        /// RecipeItems[c - 1]. A range touching column 0 or falling outside the grid is ignored
        /// whole. If the edited cell is not inside any valid range, nothing is copied and 0 is
        /// returned.
        /// </summary>
        int OverrideSelectedCellsData()
        {
            int result = 0;
            if (_currentEditingCellData == null)
                return result;

                var templateCell = _currentEditingCellData;
                bool isCopyFromSelectedRange = false;
                foreach (SelectionCellRange range in DataGridControl.SelectedCellRanges)
                {
                    var startCol = Math.Min(range.ColumnRange.StartIndex, range.ColumnRange.EndIndex);
                    var endCol = Math.Max(range.ColumnRange.StartIndex, range.ColumnRange.EndIndex);

                    var startRow = Math.Min(range.ItemRange.StartIndex, range.ItemRange.EndIndex);
                    var endRow = Math.Max(range.ItemRange.StartIndex, range.ItemRange.EndIndex);

                    // Bounds are checked against the first row's item count, which assumes every
                    // row has as many steps as row 0.
                    if ((startCol > 0 && startCol <= RecipeRows[0].RecipeItems.Count)
                        && endCol > 0 && endCol <= RecipeRows[0].RecipeItems.Count
                        && startRow >= 0 && startRow < RecipeRows.Count
                        && endRow >= 0 && endRow < RecipeRows.Count)
                    {
                        for (int i = startRow; i <= endRow; i++)
                        {
                            for (int j = startCol; j <= endCol; j++)
                            {
                                int row = i;
                                int col = j - 1;
                                // Reference comparison finds the exact cell object being edited,
                                // not just a cell with an equal value.
                                if (RecipeRows[row].RecipeItems[col] == _currentEditingCellData)
                                {
                                    isCopyFromSelectedRange = true;
                                    // The break leaves only the column loop. The flag is already
                                    // set, so the rest of the scan changes nothing.
                                    break;
                                }
                            }
                        }
                    }
                }

                if (isCopyFromSelectedRange)
                {
                    foreach (SelectionCellRange range in DataGridControl.SelectedCellRanges)
                    {
                        var startCol = Math.Min(range.ColumnRange.StartIndex, range.ColumnRange.EndIndex);
                        var endCol = Math.Max(range.ColumnRange.StartIndex, range.ColumnRange.EndIndex);

                        var startRow = Math.Min(range.ItemRange.StartIndex, range.ItemRange.EndIndex);
                        var endRow = Math.Max(range.ItemRange.StartIndex, range.ItemRange.EndIndex);

                        if ((startCol > 0 && startCol <= RecipeRows[0].RecipeItems.Count)
                            && endCol > 0 && endCol <= RecipeRows[0].RecipeItems.Count
                            && startRow >= 0 && startRow < RecipeRows.Count
                            && endRow >= 0 && endRow < RecipeRows.Count)
                        {
                            for (int i = startRow; i <= endRow; i++)
                            {
                                for (int j = startCol; j <= endCol; j++)
                                {
                                    int row = i;
                                    int col = j - 1;
                                    // The CellType filter keeps one type's value out of another,
                                    // so a number typed in a numeric cell is not written into
                                    // checkbox cells in the same selection. Example: columns 2 to
                                    // 4 of one row selected while editing grid column 3 writes
                                    // RecipeItems[1..3] of that row where types match, and returns
                                    // 3.
                                    if (RecipeRows[row].RecipeItems[col].RecipeVariableDefine.CellType ==
                                        templateCell.RecipeVariableDefine.CellType)
                                    {
                                    result++;

                                        RecipeRows[row].RecipeItems[col].Value = templateCell.Value;
                                        RecipeRows[row].RecipeItems[col].InvokePropertyChanged();
                                    }
                                }
                            }
                        }
                    }
                }
            
                return result;
            }

        /// <summary>
        /// Lets the user pick an .rcp file, resolves its format file, and loads both into the grid.
        /// The format comes from config\&lt;name&gt;.xml beside the executable. The name is the
        /// mapped No from map.xml when an item's Name equals the variation, and the variation
        /// itself otherwise. Any failure, such as a missing map.xml or RecipeVersion attribute,
        /// ends in an error box.
        /// </summary>
        public void OpenLocalRecipe(String recipeVariationName="")
        {
            var ofd = new OpenFileDialog { DefaultExt = ".rcp", Filter = "Recipe File (.rcp)|*.rcp|All (*.*)|*.*" };
            if (ofd.ShowDialog() == true)
            {
                try
                {
                    var fileContent = new XmlDocument();
                    fileContent.Load(ofd.FileName);

                    //以指定的配置為準， 如果沒有指定就去查找工控機文件頭中的指定配置
                    var recipeVariation = recipeVariationName;
                    // A variation passed by the caller takes precedence over the file's own
                    // RecipeVersion. LoadRecipe later rewrites RecipeVersion with the format's
                    // value.
                    if (String.IsNullOrEmpty(recipeVariation))
                    {
                        var head = fileContent.SelectSingleNode("/TableRecipeData") as XmlElement;
                        recipeVariation = head.Attributes["RecipeVersion"].Value;
                    }

                    var location = Process.GetCurrentProcess().MainModule.FileName;
                    var applicationDir = System.IO.Path.GetDirectoryName(location);
                    var mapfile = new FileInfo(System.IO.Path.Combine(applicationDir, "map.xml"));
                    var list = CustomXmlSerializer.Deserialize<List<Item>>(mapfile);
                    // Single throws when map.xml holds two items with the same Name, and that is
                    // caught below. Example: an item with Name "X" and No "7" makes variation "X"
                    // load config\7.xml.
                    var tmpFileInfo = new FileInfo(String.Format("{0}\\config\\{1}.xml", applicationDir, list.Any(item => item.Name.Equals(recipeVariation)) ? list.Single(item => item.Name.Equals(recipeVariation)).No : recipeVariation));
                    if (tmpFileInfo.Exists)
                    {
                        var frmt = new XmlDocument();
                        frmt.Load(tmpFileInfo.FullName);
                        // The format file must have TableRecipeFormat under a Torrozo root.
                        var formatContent = frmt.SelectSingleNode("/Torrozo/TableRecipeFormat").OuterXml;
                        // Only the TableRecipeData element of the file is passed on to LoadRecipe.
                        var recipeContent = fileContent.SelectSingleNode("/TableRecipeData").OuterXml;
                        LoadRecipe(formatContent, recipeContent);

                        if (OnLocalRecipeOpened != null)
                            OnLocalRecipeOpened(new Tuple<string, string>(recipeVariation, ofd.FileName), null);
                    }
                    else
                    {
                        MessageBox.Show(String.Format("工艺程序版本{0}的描述文件不存在，无法正确识别该版本的工艺程序文件。", recipeVariation), "工艺程序打开失败", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                catch (Exception cc)
                {
                    Debug.WriteLine(cc.Message);
                    MessageBox.Show(String.Format("open recipe {0} failed，please confirm the recipe file is exist and valid。\r\n{1}", ofd.FileName, cc.Message), "Open recipe failed", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// 保存工艺程序文件
        /// </summary>
        private void SaveRecipeFile()
        {
            try
            {
                if (this.Errors != null && this.Errors.Count > 0)
                {
                    var result = MessageBox.Show(String.Format("Recipe have {0} error，continue save？", this.Errors.Count), "Save", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);
                    if (result != MessageBoxResult.Yes)
                        return;
                }

                if (OnSaveRecipeFile != null)
                {
                    IsRecipeModified = false;
                    // Building the argument may open the user-name dialog and updates the header's
                    // revision fields.
                    OnSaveRecipeFile(GetRecipeContentString(), null);
                }
            }
            catch (Exception cc)
            {
                Debug.WriteLine(cc.Message);
                MessageBox.Show("save recipe failed！\r\n\r\n" + cc.Message, "Save", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Serializes the grid as a TableRecipeData element with header attributes and one Step
        /// element per column. If no user name is set, it first asks for one; cancelling leaves the
        /// name unset, and that value is written as LastModifiedBy. The header is stamped with the
        /// current local time before the empty-grid check, so even an empty result changes
        /// RecipeHead.
        /// </summary>
        public string GetRecipeContentString()
        {

            if (String.IsNullOrEmpty(this.UserName))
            {
                var dialog = new UserNameInput(){Owner = Application.Current.MainWindow};
                var dr = dialog.ShowDialog();
                if (dr != null && dr == true)
                {
                    this.UserName = dialog.UserName;
                }
            }

            this.RecipeHead.LastRevisionTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            this.RecipeHead.LastModifiedBy = this.UserName;
            InvokePropertyChanged("RecipeHead");

            if (RecipeRows == null || RecipeRows.Count == 0 || RecipeRows[0].RecipeItems == null ||
                RecipeRows[0].RecipeItems.Count == 0)
                return string.Empty;

            XmlDocument recipeDoc = new XmlDocument();
            var root = recipeDoc.CreateElement("TableRecipeData");
            // These five attributes plus Barcode and Description are written every time. The
            // optional header fields below are written only when non-empty, so clearing one in the
            // header editor drops it from the output.
            root.SetAttribute("RecipeVersion", this.RecipeHead.RecipeVariation);
            root.SetAttribute("CreatedBy", this.RecipeHead.CreatedBy);
            root.SetAttribute("CreationTime", this.RecipeHead.CreationTime);
            root.SetAttribute("LastRevisedBy", this.RecipeHead.LastModifiedBy);
            root.SetAttribute("LastRevisionTime", this.RecipeHead.LastRevisionTime);
            
            if(!String.IsNullOrEmpty(this.RecipeHead.PressureMode))
            {
                root.SetAttribute("PressureMode", this.RecipeHead.PressureMode);
            }
            if (!String.IsNullOrEmpty(this.RecipeHead.BasePressure))
            {
                root.SetAttribute("BasePressure", this.RecipeHead.BasePressure);
            }


            if (!String.IsNullOrEmpty(this.RecipeHead.SubstrateTemp))
            {
                root.SetAttribute("SubstrateTemp", this.RecipeHead.SubstrateTemp);
            }
            if (!String.IsNullOrEmpty(this.RecipeHead.PinStateAfterVent))
            {
                root.SetAttribute("PinStateAfterVent", this.RecipeHead.PinStateAfterVent);
            }
            if (!String.IsNullOrEmpty(this.RecipeHead.PumpingPinState))
            {
                root.SetAttribute("PumpingPinState", this.RecipeHead.PumpingPinState);
            }
            if (!String.IsNullOrEmpty(this.RecipeHead.PumpDownLimit))
            {
                root.SetAttribute("PumpDownLimit", this.RecipeHead.PumpDownLimit);
            }
            if (!String.IsNullOrEmpty(this.RecipeHead.PinDownPressure))
            {
                root.SetAttribute("PinDownPressure", this.RecipeHead.PinDownPressure);
            }
            if (!String.IsNullOrEmpty(this.RecipeHead.PurgeActive))
            {
                root.SetAttribute("PurgeActive", this.RecipeHead.PurgeActive);
            }



            root.SetAttribute("Barcode", this.RecipeHead.Barcode);
            root.SetAttribute("Description", this.RecipeHead.Description);
            recipeDoc.AppendChild(root);

            // i is the zero-based step index. _recipeSavingFormat maps a module path to the
            // control names stored under it. Each path is split on '/' into nested elements under
            // Step, and each control becomes an attribute of the innermost element. An empty path
            // puts the attributes on Step itself. Example: module "A/B" with controls X and Y
            // gives <Step><A><B X=".." Y=".."/></A></Step>.
            for (int i = 0; i < RecipeRows[0].RecipeItems.Count; i++)
            {
                var stepRoot = recipeDoc.CreateElement("Step");
                root.AppendChild(stepRoot);

                //所有变量保存的节点路径
                foreach (var keyValuePair in _recipeSavingFormat)
                {
                    #region 获取创建节点层级路径

                    string relativePath = keyValuePair.Key;
                    var parentNode = stepRoot;
                    if (!string.IsNullOrEmpty(relativePath))
                    {
                        var paths = relativePath.Split(new char[] {'/'}, StringSplitOptions.RemoveEmptyEntries);
                        for (int j = 0; j < paths.Length; j++)
                        {
                            // An existing child with the same name is reused, so two modules
                            // sharing a leading path segment share that element.
                            var tmpNode = parentNode.SelectSingleNode(paths[j]) as XmlElement;
                            if (tmpNode == null)
                            {
                                var nodeN = recipeDoc.CreateElement(paths[j]);
                                parentNode.AppendChild(nodeN);
                                parentNode = nodeN;
                            }
                            else
                            {
                                parentNode = tmpNode;
                            }
                        }
                    }

                    #endregion

                    //该节点下挂载的所有变量
                    foreach (var controlName in keyValuePair.Value)
                    {
                        // StepNo has no grid row, because LoadRecipe skips it. Its value is built
                        // from the 1-based position instead, so step index 2 is written as step 3.
                        if (controlName == "StepNo")
                        {
                            parentNode.SetAttribute(controlName, String.Format("第{0}步", (i + 1)));
                            continue;
                        }

                        // First throws when no row has this technical name, and that ends
                        // serialization with an exception for the caller to handle.
                        var row = RecipeRows.First(o => o.TechnicalName == controlName);
                        if (row == null)
                        {
                            continue;
                        }

                        // An empty Loop cell is written as a single space. The loop check treats
                        // whitespace as empty, so it reads back as a step with no loop marker.
                        if (controlName == "Loop" && String.IsNullOrEmpty(row.RecipeItems[i].Value))
                            parentNode.SetAttribute(controlName, " ");
                        else
                        {
                            parentNode.SetAttribute(controlName, row.RecipeItems[i].Value);
                        }
                    }
                }
            }


            return recipeDoc.OuterXml;
        }

        /// <summary>
        /// Expands every group of the grid's collection view. Failures, such as a grid with no
        /// grouping, are only logged.
        /// </summary>
        private void ExpandGroups()
        {
            try
            {
                foreach (System.Windows.Data.CollectionViewGroup groupItem in DataGridControl.Items.Groups)
                {
                    DataGridControl.ExpandGroup(groupItem);
                }
            }
            catch (Exception cc)
            {
                Debug.WriteLine(cc.Message);
            }
        }

        /// <summary>
        /// Collapses every group. Failures are only logged, as in ExpandGroups.
        /// </summary>
        private void CollapseGroups()
        {
            try
            {
                foreach (System.Windows.Data.CollectionViewGroup groupItem in DataGridControl.Items.Groups)
                {
                    DataGridControl.CollapseGroup(groupItem);
                }
            }
            catch (Exception cc)
            {
                Debug.WriteLine(cc.Message);
            }
        }

        /// <summary>
        /// Builds the right-click menu from the selected step columns. Copy is always offered. Cut
        /// and delete appear only when at least one step would remain. Paste-after appears only for
        /// a single selected column with a non-empty copy buffer. Each item's Tag holds its own
        /// copy of the column list, so the click acts on the selection from when the menu was
        /// built.
        /// </summary>
        private void RightClickAction()
        {
            // The old menu is removed first. If building throws, the grid is left without a menu
            // rather than with a stale one.
            DataGridControl.ContextMenu = null;
            var selectedColumnIndexs = new List<Int32>();
            foreach (SelectionCellRange range in DataGridControl.SelectedCellRanges)
            {
                // A range dragged right to left has StartIndex greater than EndIndex, so it is
                // walked downward. Both directions skip column 0, the row header, and ignore
                // duplicates.
                var ascending = range.ColumnRange.StartIndex <= range.ColumnRange.EndIndex;
                if (ascending)
                {
                    for (var i = range.ColumnRange.StartIndex; i <= range.ColumnRange.EndIndex; i++)
                    {
                        if (i > 0)
                            if (!selectedColumnIndexs.Contains(i))
                                selectedColumnIndexs.Add(i);
                    }
                }
                else
                {
                    for (var i = range.ColumnRange.StartIndex; i >= range.ColumnRange.EndIndex; i--)
                    {
                        if (i > 0)
                            if (!selectedColumnIndexs.Contains(i))
                                selectedColumnIndexs.Add(i);
                    }
                }
            }

            // Sorted so the header lists step numbers in ascending order, for example "2,3,5".
            selectedColumnIndexs.Sort();

            //add right click menu items
            var cm = new ContextMenu();

            if (selectedColumnIndexs.Count > 0)
            {
                String colNumberString = "";
                foreach (int index in selectedColumnIndexs)
                {
                    if (String.IsNullOrEmpty(colNumberString))
                        colNumberString = index.ToString();
                    else
                        colNumberString = colNumberString + "," + index.ToString();
                }

                cm.Items.Add(new MenuItem
                {
                    Header = String.Format("    当前选中第{0}步", colNumberString),
                    FontFamily = new FontFamily("Arial,SimSun"),
                    IsEnabled = false,
                    Background = Brushes.Gray,
                    Foreground = Brushes.White
                });
                MenuItem miCopy = new MenuItem
                {
                    Header = "    复制",
                    FontFamily = new FontFamily("Arial,SimSun"),
                    Tag = selectedColumnIndexs.ToList()
                };
                // Copy stores a value and RecipeVariableDefine for every row of each selected
                // column, keyed by step number. It reads RecipeItems[colIndex - 1] to skip the
                // header column. The live cells are not changed.
                miCopy.Click +=
                    (s, e) =>
                    {
                        try
                        {
                            List<Int32> tmpColIndexs = (s as MenuItem).Tag as List<Int32>;
                            _copiedColumnDatas.Clear();
                            foreach (int colIndex in tmpColIndexs)
                            {
                                _copiedColumnDatas.Add(colIndex, new List<SmartCellData>());
                                for (int i = 0; i < RecipeRows.Count; i++)
                                {
                                    var copycell = RecipeRows[i].RecipeItems[colIndex - 1];
                                    SmartCellData tmpCell = new SmartCellData()
                                    {
                                        Value = copycell.Value,
                                        RecipeVariableDefine = copycell.RecipeVariableDefine
                                    };
                                    _copiedColumnDatas[colIndex].Add(tmpCell);
                                }
                            }
                        }
                        catch (Exception cc)
                        {
                            Debug.WriteLine(cc.Message);
                        }
                    };
                cm.Items.Add(miCopy);

                // Offered only while fewer steps are selected than exist, so a cut or delete can
                // never leave a recipe with no steps.
                if (selectedColumnIndexs.Count < RecipeRows[0].RecipeItems.Count)
                {
                    miCopy = new MenuItem
                    {
                        Header = "    剪切",
                        FontFamily = new FontFamily("Arial,SimSun"),
                        Tag = selectedColumnIndexs.ToList()
                    };
                    miCopy.Click +=
                        (s, e) =>
                        {
                            try
                            {
                                // The snapshot is taken before any change, so undoing restores the
                                // removed columns.
                                AddUndoHistory("剪切",CloneRecipeRowData(RecipeRows));

                                List<Int32> tmpColIndexs = (s as MenuItem).Tag as List<Int32>;
                                _copiedColumnDatas.Clear();
                                foreach (int colIndex in tmpColIndexs)
                                {
                                    _copiedColumnDatas.Add(colIndex, new List<SmartCellData>());
                                    for (int i = 0; i < RecipeRows.Count; i++)
                                    {
                                        var copycell = RecipeRows[i].RecipeItems[colIndex - 1];
                                        SmartCellData tmpCell = new SmartCellData()
                                        {
                                            Value = copycell.Value,
                                            RecipeVariableDefine = copycell.RecipeVariableDefine
                                        };
                                        _copiedColumnDatas[colIndex].Add(tmpCell);
                                    }
                                }

                                // Rebuilds each row's RecipeItems without the selected positions;
                                // the 1-based step numbers are matched against i + 1. Example:
                                // cutting step 2 of 4 keeps items 0, 2 and 3.
                                foreach (RecipeRow row in RecipeRows)
                                {
                                    ObservableCollection<SmartCellData> cells = new ObservableCollection<SmartCellData>();
                                    for (int i = 0; i < row.RecipeItems.Count; i++)
                                    {
                                        if (tmpColIndexs.Contains(i + 1))
                                        {
                                        }
                                        else
                                            cells.Add(row.RecipeItems[i]);

                                    }
                                    row.RecipeItems = cells;
                                }

                            // Columns are rebuilt because the step count changed, then validation
                            // runs again over the new layout.
                            RefreshDataGrid();
                            RefreshCellsDisplay(false);
                        }
                            catch (Exception cc)
                            {
                                Debug.WriteLine(cc.Message);
                            }
                        };
                    cm.Items.Add(miCopy);

                    miCopy = new MenuItem
                    {
                        Header = "    删除",
                        FontFamily = new FontFamily("Arial,SimSun"),
                        Tag = selectedColumnIndexs.ToList()
                    };
                    miCopy.Click +=
                        (s, e) =>
                        {
                            try
                            {
                                // Delete removes the same columns as cut, but leaves the copy
                                // buffer untouched.
                                AddUndoHistory("删除",CloneRecipeRowData(RecipeRows));

                                List<Int32> tmpColIndexs = (s as MenuItem).Tag as List<Int32>;
                                foreach (RecipeRow row in RecipeRows)
                                {
                                    ObservableCollection<SmartCellData> cells = new ObservableCollection<SmartCellData>();
                                    for (int i = 0; i < row.RecipeItems.Count; i++)
                                    {
                                        if (tmpColIndexs.Contains(i + 1))
                                        {
                                        }
                                        else
                                            cells.Add(row.RecipeItems[i]);

                                    }
                                    row.RecipeItems = cells;
                                }

                                RefreshDataGrid();
                                RefreshCellsDisplay(false);
                            }
                            catch (Exception cc)
                            {
                                Debug.WriteLine(cc.Message);
                            }
                        };
                    cm.Items.Add(miCopy);
                }

                // Paste inserts every buffered column after the selected step, as new cell
                // objects, so pasting twice never shares cells. Example: a buffer from steps 2 and
                // 3 pasted after step 5 keeps items 0 to 4, adds the copies as steps 6 and 7, and
                // shifts the old step 6 onward to step 8.
                if (selectedColumnIndexs.Count == 1 && _copiedColumnDatas.Count > 0)
                {
                    miCopy = new MenuItem
                    {
                        Header = "    插入第" + selectedColumnIndexs[0] + "步后",
                        FontFamily = new FontFamily("Arial,SimSun"),
                        Tag = selectedColumnIndexs[0]
                    };
                    miCopy.Click +=
                        (s, e) =>
                        {
                            try
                            {
                                AddUndoHistory("插入", CloneRecipeRowData(RecipeRows));

                                // The Tag holds a single step number here, not a list, and is
                                // unboxed back to an int.
                                Int32 tmpColIndex = (Int32)(s as MenuItem).Tag;
                                for (int i = 0; i < RecipeRows.Count; i++)
                                {
                                    ObservableCollection<SmartCellData> cells = new ObservableCollection<SmartCellData>();
                                    for (int j = 0; j < tmpColIndex; j++)
                                    {
                                        cells.Add(RecipeRows[i].RecipeItems[j]);
                                    }

                                    foreach (var pair in _copiedColumnDatas)
                                    {
                                        // pair.Value[i] assumes row i is the same variable as at
                                        // copy time. The buffer is cleared whenever a different
                                        // variation loads, which keeps row order consistent.
                                        cells.Add(
                                            new SmartCellData()
                                            {
                                                Value = pair.Value[i].Value,
                                                RecipeVariableDefine = pair.Value[i].RecipeVariableDefine
                                            });
                                    }


                                    for (int j = tmpColIndex; j < RecipeRows[i].RecipeItems.Count; j++)
                                    {
                                        cells.Add(RecipeRows[i].RecipeItems[j]);
                                    }

                                    RecipeRows[i].RecipeItems = cells;
                                }

                                RefreshDataGrid();
                                RefreshCellsDisplay(false);
                            }
                            catch (Exception cc)
                            {
                                Debug.WriteLine(cc.Message);
                            }
                        };
                    cm.Items.Add(miCopy);
                }
            }

            // The menu is attached only after all items are built, and is then shown.
            DataGridControl.ContextMenu = cm;
            cm.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Replaces the whole editor state with a new format and recipe. The format is parsed into
        /// reading and saving layouts and validation data, the header is read, and one row per
        /// format variable is built with one cell per Step element. selectedStepNo becomes the
        /// 1-based running step, and -1 marks none. Exceptions are logged and rethrown to the
        /// caller, and IsBusy is cleared in finally.
        /// </summary>
        public void LoadRecipe(String recipeFormat, String recipeContent, int selectedStepNo=-1)
        {
            CurrentRunningStepNo = selectedStepNo;

            IsHideSameContent = false;
            IsRecipeModified = false;
            this.RecipeHead = new RecipeHead();
            DataGridControl.ContextMenu = null;
            RecipeInfo = "";

            IsBusy = true;
            InvokePropertyChanged("IsBusy");

            // History is cleared because snapshots from another recipe would not match the new
            // rows.
            UndoList.Clear();
            RedoList.Clear();
            InvokePropertyChanged("UndoList");
            InvokePropertyChanged("RedoList");
            InvokePropertyChanged("IsUndoEnabled");
            InvokePropertyChanged("IsRedoEnabled");

            try
            {
                // The collections are reset before parsing starts, so a load that fails partway
                // leaves RecipeRows holding only the rows built before the failure.
                RecipeRows = new ObservableCollection<RecipeRow>();
                _recipeReadingFormat = new Dictionary<string, Dictionary<string, List<RecipeVariableDefine>>>();
                _recipeSavingFormat = new Dictionary<string, List<string>>();

                #region 读取Recipe文件格式以及创建表格

                XmlDocument recipeFormatDoc = new XmlDocument();
                recipeFormatDoc.LoadXml(recipeFormat);
                // Kept for Export2Excel, which reads the label columns from this text.
                _currentRecipeFormatContent = recipeFormatDoc.OuterXml;

                //加载Recipe格式定义，格式文件中的可用性验证已经执行过了
                String newRecipeVariationName =
                    recipeFormatDoc.SelectSingleNode("TableRecipeFormat").Attributes["RecipeVersion"].Value;
                // Case-sensitive comparison. Any change of variation clears the copy buffer,
                // because pasted columns are matched to rows by position.
                if (String.Compare(newRecipeVariationName, _currentRecipeVariationName) != 0)
                {
                    _copiedColumnDatas.Clear();
                }
                _currentRecipeVariationName = newRecipeVariationName;


                _preDefinedRecipeVars = new Dictionary<string, string>();
                foreach (XmlElement item in
                    recipeFormatDoc.SelectNodes("/TableRecipeFormat/Validation/Predefine/Item"))
                {
                    // VarName maps to Value. A repeated VarName makes Add throw and ends the load.
                    _preDefinedRecipeVars.Add(item.Attributes["VarName"].Value, item.Attributes["Value"].Value);
                }

                _checkVariables = new List<string>();
                foreach (XmlElement xmlVar in recipeFormatDoc.SelectNodes("/TableRecipeFormat/Validation/CheckVariable/Var"))
                {
                    var varName = xmlVar.Attributes["Name"].Value;
                    _checkVariables.Add(varName);
                }

                _validationRules = new List<Tuple<String, string, String>>();
                foreach (XmlElement item in
                    recipeFormatDoc.SelectNodes("/TableRecipeFormat/Validation/Restriction/Rule"))
                {
                    var varName = item.Attributes["VarName"].Value;
                    // Entity text in CheckCondition becomes literal < and >, and single quotes in
                    // Message become double quotes.
                    var checkCondition = item.Attributes["CheckCondition"].Value.Replace("&lt;", "<").Replace("&gt;", ">");
                    var message = item.Attributes["Message"].Value.Replace("'", "\"");
                    _validationRules.Add(new Tuple<string, string, string>(varName, checkCondition, message));
                }


                foreach (XmlElement catalog in recipeFormatDoc.SelectNodes("/TableRecipeFormat/Catalog"))
                {
                    String parentRowName = catalog.Attributes["DisplayName"].Value;
                    // Catalog and group DisplayNames are dictionary keys. A duplicate name makes
                    // Add throw, and the load stops and throws on to the caller.
                    _recipeReadingFormat.Add(parentRowName, new Dictionary<string, List<RecipeVariableDefine>>());
                    foreach (XmlElement paragraph in catalog.SelectNodes("Group"))
                    {
                        String childRowName = paragraph.Attributes["DisplayName"].Value;
                        _recipeReadingFormat[parentRowName].Add(childRowName, new List<RecipeVariableDefine>());
                        foreach (XmlElement parameter in paragraph.SelectNodes("Step"))
                        {
                            #region 解析预定义属性

                            // ModuleName, DeviceType, DisplayName, ControlName and InputType are
                            // required, and a missing one throws here. Desc defaults to empty, and
                            // Min and Max default to 0 and are parsed with the current culture.
                            string module = parameter.Attributes["ModuleName"].Value;
                            string deviceType = parameter.Attributes["DeviceType"].Value;
                            string friendlyName = parameter.Attributes["DisplayName"].Value;
                            string controlName = parameter.Attributes["ControlName"].Value;
                            string inputType = parameter.Attributes["InputType"].Value;
                            string description = parameter.HasAttribute("Desc") ? parameter.Attributes["Desc"].Value : "";
                            double min = double.Parse(parameter.HasAttribute("Min") ? parameter.Attributes["Min"].Value : "0");
                            double max = double.Parse(parameter.HasAttribute("Max") ? parameter.Attributes["Max"].Value : "0");

                            List<Tuple<string, string>> dropdown = new List<Tuple<string, string>>();
                            foreach (XmlElement childItem in parameter.SelectNodes("Item"))
                            {
                                // Each Item child supplies a stored value and display text for
                                // dropdown cells. Validation accepts a ReadOnlySelection value
                                // only if it equals one of these stored values.
                                dropdown.Add(new Tuple<string, string>(childItem.Attributes["ControlName"].Value,
                                    childItem.Attributes["DisplayName"].Value));
                            }

                            #endregion

                            // Every control, StepNo included, is listed under its module in
                            // document order. This is the only map GetRecipeContentString uses to
                            // place attributes.
                            if (!_recipeSavingFormat.ContainsKey(module))
                                _recipeSavingFormat.Add(module, new List<String>());
                            _recipeSavingFormat[module].Add(controlName); //根据Module获取该Module下包含的参数以及定义

                            //准备好创建表格元素
                            if (controlName == "StepNo")
                                continue;

                            var recipeVars = _recipeReadingFormat[parentRowName][childRowName];
                            RecipeVariableDefine reading = new RecipeVariableDefine();

                            // InputType must exactly match a CellType member name, because
                            // Enum.Parse is case-sensitive here. Any other text throws.
                            reading.CellType = (CellType)Enum.Parse(typeof(CellType), inputType);
                            reading.Description = description;
                            reading.DeviceType = deviceType;
                            reading.DropdownItemList = dropdown;
                            reading.MaxValue = max;
                            reading.MinValue = min;
                            reading.GroupName = childRowName;
                            reading.CatalogName = parentRowName;
                            reading.TechnicalName = controlName;
                            reading.FriendlyName = friendlyName;

                            recipeVars.Add(reading);
                        }
                    }
                }


                #endregion

                //指定的配置为准， 如果没有指定就去查找工控机文件头中的指定配置
                var recipeDocContent = new XmlDocument();
                recipeDocContent.LoadXml(recipeContent);
                // Forces the header version to the format actually used, for example when a file
                // is opened as another variation.
                recipeDocContent.DocumentElement.SetAttribute("RecipeVersion", _currentRecipeVariationName);

                //读取文件头
                this.RecipeHead.CreatedBy = recipeDocContent.DocumentElement.HasAttribute("CreatedBy") ? recipeDocContent.DocumentElement.Attributes["CreatedBy"].Value : "(无)";
                this.RecipeHead.CreationTime = recipeDocContent.DocumentElement.HasAttribute("CreationTime") ? recipeDocContent.DocumentElement.Attributes["CreationTime"].Value : "(无)";
                this.RecipeHead.LastModifiedBy = recipeDocContent.DocumentElement.HasAttribute("LastRevisedBy") ? recipeDocContent.DocumentElement.Attributes["LastRevisedBy"].Value : "(无)";
                this.RecipeHead.LastRevisionTime = recipeDocContent.DocumentElement.HasAttribute("LastRevisionTime") ? recipeDocContent.DocumentElement.Attributes["LastRevisionTime"].Value : "(无)";

                if (recipeDocContent.DocumentElement.HasAttribute("PressureMode"))
                {
                    this.RecipeHead.PressureMode = recipeDocContent.DocumentElement.Attributes["PressureMode"].Value;
                }

                if (recipeDocContent.DocumentElement.HasAttribute("BasePressure"))
                {
                    this.RecipeHead.BasePressure = recipeDocContent.DocumentElement.Attributes["BasePressure"].Value;
                }

                if (recipeDocContent.DocumentElement.HasAttribute("PumpDownLimit"))
                {
                    this.RecipeHead.PumpDownLimit = recipeDocContent.DocumentElement.Attributes["PumpDownLimit"].Value;
                }

                if (recipeDocContent.DocumentElement.HasAttribute("SubstrateTemp"))
                {
                    this.RecipeHead.SubstrateTemp = recipeDocContent.DocumentElement.Attributes["SubstrateTemp"].Value;
                }

                if (recipeDocContent.DocumentElement.HasAttribute("PinStateAfterVent"))
                {
                    this.RecipeHead.PinStateAfterVent = recipeDocContent.DocumentElement.Attributes["PinStateAfterVent"].Value;
                }

                if (recipeDocContent.DocumentElement.HasAttribute("PumpingPinState"))
                {
                    this.RecipeHead.PumpingPinState = recipeDocContent.DocumentElement.Attributes["PumpingPinState"].Value;
                }

                if (recipeDocContent.DocumentElement.HasAttribute("PinDownPressure"))
                {
                    this.RecipeHead.PinDownPressure = recipeDocContent.DocumentElement.Attributes["PinDownPressure"].Value;
                }

                if (recipeDocContent.DocumentElement.HasAttribute("PurgeActive"))
                {
                    this.RecipeHead.PurgeActive = recipeDocContent.DocumentElement.Attributes["PurgeActive"].Value;
                }

                if (recipeDocContent.DocumentElement.HasAttribute("Barcode"))
                {
                    this.RecipeHead.Barcode = recipeDocContent.DocumentElement.Attributes["Barcode"].Value;
                }




                this.RecipeHead.RecipeVariation = recipeDocContent.DocumentElement.HasAttribute("RecipeVersion") ? recipeDocContent.DocumentElement.Attributes["RecipeVersion"].Value : "(NULL)";
                this.RecipeHead.Description = recipeDocContent.DocumentElement.HasAttribute("Description") ? recipeDocContent.DocumentElement.Attributes["Description"].Value : "(NULL)";

                //从工控機數據文件讀取數據
                var rowDic = new List<Dictionary<string, string>>();
                // Builds one dictionary per Step element by flattening attributes from the step,
                // its children and its grandchildren. Deeper elements are not read, and a name
                // repeated within one step makes Add throw.
                var stepNodes = recipeDocContent.SelectNodes("/TableRecipeData/Step");
                foreach (XmlElement stepNode in stepNodes)
                {                    
                    var currentRowDic = new Dictionary<String, String>();
                    rowDic.Add(currentRowDic);
                    foreach (XmlAttribute attribute in stepNode.Attributes)
                    {
                        currentRowDic.Add(attribute.Name, attribute.Value);
                    }
                    foreach (XmlElement groupNode in stepNode.ChildNodes)
                    {
                        foreach (XmlAttribute attribute in groupNode.Attributes)
                        {
                            currentRowDic.Add(attribute.Name, attribute.Value);
                        }
                        foreach (XmlElement paramNode in groupNode.ChildNodes)
                        {
                            foreach (XmlAttribute attribute in paramNode.Attributes)
                            {
                                currentRowDic.Add(attribute.Name, attribute.Value);
                            }                            
                        }
                    }
                }
                // Maps each technical name to its row index for CheckRampRate. A technical name
                // repeated anywhere in the format makes Add throw.
                RowVarNameDic = new Dictionary<string, int>();
                int rowIndex = 0;

                //patch recipe data according to recipe format definition
                foreach (var categoryGroupName in _recipeReadingFormat.Keys)
                {
                    foreach (var groupName in _recipeReadingFormat[categoryGroupName].Keys)
                    {
                        foreach (var variableDefine in _recipeReadingFormat[categoryGroupName][groupName])
                        {
                            var recipeRowData = new RecipeRow() //绑定视图的数据
                            {
                                CatalogName = categoryGroupName,
                                FriendlyName = variableDefine.FriendlyName,
                                TechnicalName = variableDefine.TechnicalName
                            };

                            // Creates one cell per Step element. A variable missing from a step
                            // gets "n/a", which then fails validation for checkbox, numeric,
                            // dropdown and time cells.
                            for (var i = 0; i < rowDic.Count; i++)
                            {
                                var cell = new SmartCellData();
                                cell.RecipeVariableDefine = variableDefine; //本身的定义信息
                                if (rowDic[i].ContainsKey(variableDefine.TechnicalName))
                                {
                                    cell.Value = rowDic[i][variableDefine.TechnicalName];
                                }
                                else
                                    cell.Value = "n/a"; //表格中没有这个变量
                                recipeRowData.RecipeItems.Add(cell);
                            }
                            RecipeRows.Add(recipeRowData);

                            RowVarNameDic.Add(variableDefine.TechnicalName, rowIndex);
                            rowIndex++;
                        }
                    }
                }

                // Columns must exist before validation runs, because the title block only runs
                // when the column count matches the step count. This first pass uses the default
                // and scrolls to the running step.
                RefreshDataGrid();
                RefreshCellsDisplay();

                if (OnLoadRecipeContent != null)
                    OnLoadRecipeContent(recipeContent, null);
            }
            catch (Exception cc)
            {
                Debug.WriteLine(cc.Message);
                throw;
            }
            finally
            {
                IsBusy = false;
                InvokePropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// Checks the change of varName between zero-based step stepNo - 1 and stepNo, and returns
        /// true when the ramp limit is broken. Step 0 has no previous step and returns false. Any
        /// exception returns true, such as an unknown name, a non-numeric value, bad rampEnable
        /// text, or RowVarNameDic still unset before the first load.
        /// </summary>
        public bool CheckRampRate(Int32 stepNo, String rampEnable, String varName, String rampTime, Double maxRampUpRate, Double maxRampDownRate)
        {
            try
            {
                if (stepNo <= 0)
                {
                    return false;
                }

                var rowIndex = RowVarNameDic[varName];
                double currentValue = double.Parse(RecipeRows[rowIndex].RecipeItems[stepNo].Value);
                double prevValue = double.Parse(RecipeRows[rowIndex].RecipeItems[stepNo - 1].Value);

                return CheckRampRate(rampEnable, rampTime, maxRampUpRate, maxRampDownRate, prevValue, currentValue);
            }
            catch (Exception cc)
            {
                Debug.WriteLine(cc.Message);
                return true;
            }
        }

        /// <summary>
        /// Returns true when the change breaks the ramp limits. With ramping off, or a ramp time of
        /// zero or less, any change at all counts as a violation. Example: 100 to 400 over
        /// "00:01:00" is 5 per second, which fails a maxRampUpRate of 5 and passes 10. The drop 400
        /// to 100 is -5 per second, which fails a maxRampDownRate of 5.
        /// </summary>
        private bool CheckRampRate(String rampEnable, String rampTime, Double maxRampUpRate, Double maxRampDownRate, Double prevValue, Double currentValue)
        {
           
            bool rampEnableSetting = Boolean.Parse(rampEnable);

            TimeSpan rampTimeSpan;
            // Time text that cannot be parsed leaves a zero TimeSpan, so it is treated like an
            // instant change. Boolean.Parse above accepts only "true" or "false", ignoring case,
            // and throws on other text.
            TimeSpan.TryParse(rampTime, out rampTimeSpan);
            double instantTime = rampTimeSpan.TotalSeconds;

            var settingValueDelta = currentValue - prevValue;
            if (!rampEnableSetting || instantTime <= 0)
            {
                if (settingValueDelta != 0)
                    return true;

                return false;
            }

            var calculatedRampRate = settingValueDelta / instantTime;
            if ((calculatedRampRate > 0 && calculatedRampRate >= maxRampUpRate) ||
                (calculatedRampRate < 0 && calculatedRampRate <= -maxRampDownRate))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 校驗並刷新單元格Display
        /// </summary>
        public void RefreshCellsDisplay(bool moving2RunningStepPosition=true)
        {
            try
            {
                if (RecipeRows == null || RecipeRows.Count < 2)
                    return;



                // Errors is rebuilt from scratch, so every cell's error state comes only from this
                // pass.
                Errors=new List<Tuple<int, int, string, string>>();

                #region 检查RecipeVariableDefine Masked状态


                // Per-step lookups keyed by zero-based step index. They hold the values of
                // controlling rows such as EndBy and the valve, RF and match modes. Rows are
                // scanned top to bottom with every step done per row, so a controlling row must
                // come above the rows it governs. Otherwise its value is missing and the dependent
                // cell counts as not needed.
                Dictionary<int, string> endByTechNameDic = new Dictionary<int, string>();
                Dictionary<int, string> tvTechNameDic = new Dictionary<int, string>();
                Dictionary<int, string> rftechNameDic = new Dictionary<int, string>();
                Dictionary<int, string> rfMatchMode = new Dictionary<int, string>();
                Dictionary<int, string> rfMatchRange1 = new Dictionary<int, string>();
                Dictionary<int, string> rfMatchRange2 = new Dictionary<int, string>();
                for (int j = 0; j < RecipeRows.Count; j++) //行
                {
                    for (int i = 0; i < RecipeRows[j].RecipeItems.Count; i++) //列
                    {
                        SmartCellData cell = RecipeRows[j].RecipeItems[i];
                        cell.RowIndex = j;
                        cell.ColIndex = i;
                        cell.ErrInfo = string.Empty; //清空错误信息

                        #region 特殊处理，避免时间变量

                        bool isVariableNeeded = true; //该变量是否需要？
                        if (cell.RecipeVariableDefine.TechnicalName == "EndBy")
                            endByTechNameDic[i] = cell.Value;
                        if (cell.RecipeVariableDefine.TechnicalName == "ThrottleValve.SetMode")
                        {
                            // Both valve mode rows write to the same lookup, so when both exist
                            // the lower row's value wins for each step.
                            tvTechNameDic[i] = cell.Value;
                        }
                        if (cell.RecipeVariableDefine.TechnicalName == "PressureControl.SetTVMode")
                        {
                            tvTechNameDic[i] = cell.Value;
                        }
                        if (cell.RecipeVariableDefine.TechnicalName == "Rf.SetMode")
                            rftechNameDic[i] = cell.Value;

                        if (cell.RecipeVariableDefine.TechnicalName == "Match.SetMatchProcessMode")
                            rfMatchMode[i] = cell.Value;

                        if (cell.RecipeVariableDefine.TechnicalName == "Match.SetMatchPositionC1")
                            rfMatchRange1[i] = cell.Value;

                        if (cell.RecipeVariableDefine.TechnicalName == "Match.SetMatchPositionC2")
                            rfMatchRange2[i] = cell.Value;


                        // Time is needed only when that step's EndBy value is EndByStepTime or
                        // EndByHeatUp. Other end conditions mask it.
                        if (cell.RecipeVariableDefine.TechnicalName == "Time")
                        {
                            //不是这种EndBy的类型的 Step 不可设置时间，自动恢复为0
                            isVariableNeeded = endByTechNameDic.ContainsKey(i) &&
                                                (endByTechNameDic[i] == "EndByStepTime" || endByTechNameDic[i] == "EndByHeatUp");
                        }

                        if (cell.RecipeVariableDefine.TechnicalName == "ThrottleValve.SetPosition")
                        {
                            isVariableNeeded = tvTechNameDic.ContainsKey(i) &&
                                               tvTechNameDic[i] == "TVPositionCtrl";
                        }
                        if (cell.RecipeVariableDefine.TechnicalName == "ThrottleValve.SetPressure")
                        {
                            isVariableNeeded = tvTechNameDic.ContainsKey(i) &&
                                                tvTechNameDic[i] == "TVPressureCtrl";
                        }
                        if (cell.RecipeVariableDefine.TechnicalName == "PressureControl.SetTVPosition")
                        {
                            isVariableNeeded = tvTechNameDic.ContainsKey(i) &&
                                               tvTechNameDic[i] == "TVPositionCtrl";
                        }
                        if (cell.RecipeVariableDefine.TechnicalName == "PressureControl.SetTVPressure")
                        {
                            isVariableNeeded = tvTechNameDic.ContainsKey(i) &&
                                                tvTechNameDic[i] == "TVPressureCtrl";
                        }
                        if (cell.RecipeVariableDefine.TechnicalName == "Rf.SetPulsingFrequency")
                        {
                            isVariableNeeded = rftechNameDic.ContainsKey(i) &&
                                               rftechNameDic[i] == "PulsingMode";
                        }
                        if (cell.RecipeVariableDefine.TechnicalName == "Rf.SetPulsingDuty")
                        {
                            isVariableNeeded = rftechNameDic.ContainsKey(i) &&
                                                rftechNameDic[i] == "PulsingMode";
                        }
                        if (cell.RecipeVariableDefine.TechnicalName == "Rf.SetPowerOnTime")
                        {
                            isVariableNeeded = endByTechNameDic.ContainsKey(i) &&
                                               endByTechNameDic[i] == "EndByRfTime";
                        }

                        if (cell.RecipeVariableDefine.TechnicalName == "Match.SetMatchProcessMode")
                        {
                            isVariableNeeded = rfMatchMode.ContainsKey(i);
                        }

                        if (cell.RecipeVariableDefine.TechnicalName == "Match.SetMatchPositionC1")
                        {
                            isVariableNeeded = rfMatchRange1.ContainsKey(i);
                        }

                        if (cell.RecipeVariableDefine.TechnicalName == "Match.SetMatchPositionC2")
                        {
                            isVariableNeeded = rfMatchRange2.ContainsKey(i);
                        }


                        // Provisional value. The chain further down sets the final IsMasked for
                        // every cell.
                        cell.IsMasked = !isVariableNeeded;

                        // The Ramp cell's Tag counts how many rows outside StepInfo differ from
                        // the previous step. The first step is 0. Numeric rows compare parsed
                        // numbers, so "1.0" and "1" are equal and an unparsable pair does not
                        // count; other rows compare text case-sensitively. Example: one flow going
                        // 10 to 20 with all else equal gives Tag 1.
                        if (cell.RecipeVariableDefine.TechnicalName == "Ramp")
                        {
                            //第一步不做比较
                            if (i == 0)
                            {
                                cell.Tag = 0;
                            }
                            else
                            {
                                int diffCnt = 0;
                                for (int rowIndex = 0; rowIndex < RecipeRows.Count; rowIndex++)
                                {
                                    if (RecipeRows[rowIndex].CatalogName == "StepInfo")
                                        continue;

                                    var prevCellValue = RecipeRows[rowIndex].RecipeItems[i - 1].Value;
                                    var cellValue = RecipeRows[rowIndex].RecipeItems[i].Value;

                                    if (RecipeRows[rowIndex].RecipeItems[i].RecipeVariableDefine.CellType == CellType.NumInput)
                                    {
                                        double val1 = 0, val2 = 0;
                                        if (double.TryParse(prevCellValue, out val1) &&
                                            double.TryParse(cellValue, out val2))
                                            if (val1 != val2)
                                                diffCnt++;

                                        continue;
                                    }

                                    if (String.Compare(prevCellValue, cellValue, false) != 0)
                                    {
                                        diffCnt++;
                                    }
                                }

                                cell.Tag = diffCnt;
                            }

                            cell.InvokePropertyChanged();
                        }


                        // Masking priority: a listed technical name first, then a listed catalog,
                        // then the condition found above. Only if none apply is the cell left
                        // unmasked.
                        if (MaskedTechNames != null && MaskedTechNames.Contains(cell.RecipeVariableDefine.TechnicalName))
                        {
                            cell.IsMasked = true;
                        }
                        else if (MaskedCatalogNames != null && MaskedCatalogNames.Contains(cell.RecipeVariableDefine.CatalogName))
                        {
                            cell.IsMasked = true;
                        }
                        else if (!isVariableNeeded)
                        {
                            cell.IsMasked = true;
                        }
                        else
                        {
                            cell.IsMasked = false;
                        }
                        #endregion

                        //确保值的類型正確
                        switch (cell.RecipeVariableDefine.CellType)
                        {
                            case CellType.CheckBox:
                                if (String.Compare(cell.Value, "true", true) == 0 ||
                                    String.Compare(cell.Value, "false", true) == 0)
                                {
                                    cell.ErrInfo = "";
                                    cell.Background = Brushes.Transparent;
                                }
                                else
                                {
                                    string tmpErrInfo = string.Format("Value '{0}' not valid", cell.Value);
                                    Errors.Add(new Tuple<Int32, Int32, String, string>(j, i, cell.RecipeVariableDefine.FriendlyName,
                                        tmpErrInfo));
                                    cell.ErrInfo = tmpErrInfo;
                                    cell.Background = Brushes.Pink;
                                }
                                break;
                            case CellType.EditableSelection:
                                cell.ErrInfo = "";
                                cell.Background = Brushes.Transparent;
                                break;
                            case CellType.NumInput:
                                double min = cell.RecipeVariableDefine.MinValue;
                                double max = cell.RecipeVariableDefine.MaxValue;
                                double val;
                                if (!double.TryParse(cell.Value, out val))
                                {
                                    string tmpErrInfo = string.Format("Value '{0}' not valid", cell.Value);
                                    Errors.Add(new Tuple<Int32, Int32, String, string>(j, i, cell.RecipeVariableDefine.FriendlyName,
                                        tmpErrInfo));
                                    cell.ErrInfo = tmpErrInfo;
                                    cell.Background = Brushes.Pink;
                                }
                                else if ((val > max || val < 0) || (val < min && val > (max * 0.1 / 100)))
                                {
                                    //0 和 RangeMax *0.1%
                                    string tmpErrInfo = string.Format("Value'{0}'，Out of Range {1}~{2}", cell.Value, min,
                                        max);
                                    Errors.Add(new Tuple<Int32, Int32, String, string>(j, i, cell.RecipeVariableDefine.FriendlyName,
                                        tmpErrInfo));
                                    cell.ErrInfo = tmpErrInfo;
                                    cell.Background = Brushes.Pink;
                                }
                                else
                                {
                                    cell.ErrInfo = "";
                                    cell.Background = Brushes.Transparent;
                                }
                                break;
                            case CellType.ReadOnlySelection:
                                if (cell.RecipeVariableDefine.DropdownItemList == null ||
                                    cell.RecipeVariableDefine.DropdownItemList.Find(o => o.Item1 == cell.Value) == null)
                                {
                                    string tmpErrInfo = string.Format("Value'{0}' is not valid", cell.Value);
                                    Errors.Add(new Tuple<Int32, Int32, String, string>(j, i, cell.RecipeVariableDefine.FriendlyName,
                                        tmpErrInfo));
                                    cell.ErrInfo = tmpErrInfo;
                                    cell.Background = Brushes.Pink;
                                }
                                else
                                {
                                    cell.ErrInfo = "";
                                    cell.Background = Brushes.Transparent;
                                }
                                break;
                            case CellType.ReadOnly:
                            case CellType.TextInput:
                                cell.ErrInfo = "";
                                cell.Background = Brushes.Transparent;
                                break;
                            case CellType.TimeInput:
                                // Needs exactly three integer parts separated by colons. Hours may
                                // be any non-negative number, and minutes and seconds must be 0 to
                                // 59. "1:30:00" passes; "00:60:00" and "90" fail. Empty parts are
                                // dropped, so "1::2:3" also passes.
                                string[] timeVals = cell.Value.Split(new[] {':'}, StringSplitOptions.RemoveEmptyEntries);
                                int hour, minute, second;
                                if (timeVals.Length != 3 || !int.TryParse(timeVals[0], out hour) ||
                                    !int.TryParse(timeVals[1], out minute) ||
                                    !int.TryParse(timeVals[2], out second) ||
                                    (hour < 0 || minute < 0 || minute > 59 || second < 0 || second > 59))
                                {
                                    string tmpErrInfo = string.Format("value'{0}' is not valid", cell.Value);
                                    Errors.Add(new Tuple<Int32, Int32, String, string>(j, i, cell.RecipeVariableDefine.FriendlyName,
                                        tmpErrInfo));
                                    cell.ErrInfo = tmpErrInfo;
                                    cell.Background = Brushes.Pink;
                                }
                                else
                                {
                                    cell.ErrInfo = "";
                                    cell.Background = Brushes.Transparent;
                                }
                                break;
                        }

                        //確保產品序數、工況正確,递增！
                        if (i == 0)
                        {
                            cell.Foreground = Brushes.Black;
                            cell.FontWeight = FontWeights.Normal;
                            cell.IsHidden = false;
                            cell.InvokePropertyChanged();
                        }
                        else
                        {
                            var prevCell = RecipeRows[j].RecipeItems[i - 1];

                            //第二步以后，还要看数值增减关系
                            if (cell.RecipeVariableDefine.CellType == CellType.NumInput)
                            {
                                double prevVal = 0;
                                double.TryParse(prevCell.Value.ToString(), out prevVal);
                                double currentVal = 0;
                                double.TryParse(cell.Value.ToString(), out currentVal);
                                if (currentVal > prevVal)
                                {
                                    //红色
                                    cell.Foreground = Brushes.Red;
                                    cell.FontWeight = FontWeights.Bold;
                                }
                                else if (currentVal < prevVal)
                                {
                                    //篮色
                                    cell.Foreground = Brushes.Blue;
                                    cell.FontWeight = FontWeights.Bold;
                                }
                                else
                                {
                                    cell.Foreground = Brushes.Black;
                                    cell.FontWeight = FontWeights.Normal;
                                }
                            }
                            else
                            {
                                cell.Foreground = Brushes.Black;
                                cell.FontWeight = FontWeights.Normal;
                            }

                            if (IsHideSameContent && cell.Value == prevCell.Value)
                                cell.IsHidden = true;
                            else
                                cell.IsHidden = false;

                            cell.InvokePropertyChanged();
                        }
                    }
                }

                #endregion

                #region 六循环嵌套检查
                //六次循环嵌套结构检查

                //1.查找循环变量行索引
                int loopRowIndex = -1;
                // The loop check below indexes this row directly, so it relies on the format
                // defining a Loop variable.
                for (int j = 0; j < RecipeRows.Count; j++)
                {
                    if (RecipeRows[j].TechnicalName == "Loop")
                    {
                        loopRowIndex = j;
                        break;
                    }
                }

                //查找有没有缺失Loop Start的步骤
                for (int j = 0; j < RecipeRows[loopRowIndex].RecipeItems.Count; j++)
                {
                    SmartCellData cell = RecipeRows[loopRowIndex].RecipeItems[j];

                    bool isStart = Regex.IsMatch(cell.Value, @"^Loop\x20\d+$");
                    bool isEnd = Regex.IsMatch(cell.Value, @"^Loop End$");
                    bool isEmpty = String.IsNullOrWhiteSpace(cell.Value);

                    if (!isEnd && !isStart && !isEmpty)
                    {
                        string tmpErrInfo = string.Format("Value '{0}' not valid", cell.Value);
                        cell.ErrInfo = tmpErrInfo;
                        cell.Background = Brushes.Pink;
                        Errors.Add(new Tuple<Int32, Int32, String, string>(loopRowIndex, j, cell.RecipeVariableDefine.FriendlyName, tmpErrInfo));

                    }

                    if (isEnd)
                    {
                        string tmpErrInfo = "Loop Start 缺失";
                        cell.ErrInfo = tmpErrInfo;
                        cell.Background = Brushes.Pink;
                        Errors.Add(new Tuple<Int32, Int32, String, string>(loopRowIndex, j, cell.RecipeVariableDefine.FriendlyName, tmpErrInfo));
                        continue;
                    }

                    if (isStart)
                    {
                        for (int k = j + 1; k < RecipeRows[loopRowIndex].RecipeItems.Count; k++)
                        {
                            cell = RecipeRows[loopRowIndex].RecipeItems[k];
                            isStart = Regex.IsMatch(cell.Value, @"^Loop\x20\d+$");
                            isEnd = Regex.IsMatch(cell.Value, @"^Loop End$");
                            isEmpty = String.IsNullOrWhiteSpace(cell.Value);
                            if (!isEnd && !isStart && !isEmpty)
                            {
                                string tmpErrInfo = string.Format("Value '{0}' not valid", cell.Value);
                                cell.ErrInfo = tmpErrInfo;
                                cell.Background = Brushes.Pink;
                                Errors.Add(new Tuple<Int32, Int32, String, string>(loopRowIndex, k, cell.RecipeVariableDefine.FriendlyName, tmpErrInfo));

                            }

                            if (isStart)
                            {
                                string tmpErrInfo = "前面循环没有结束，不能设置新的Loop Start标志";
                                cell.ErrInfo = tmpErrInfo;
                                cell.Background = Brushes.Pink;
                                Errors.Add(new Tuple<Int32, Int32, String, string>(loopRowIndex, k, cell.RecipeVariableDefine.FriendlyName, tmpErrInfo));
                            }

                            if (isEnd)
                            {
                                //合成一个组
                                for (int n = j; n <= k; n++)
                                {
                                    var cellN = RecipeRows[loopRowIndex].RecipeItems[n];
                                    // Only cells still transparent, meaning no earlier error, turn
                                    // green. Flagged cells keep their pink background.
                                    if (cellN.Background == Brushes.Transparent)
                                        cellN.Background = Brushes.LightGreen;
                                    cellN.InvokePropertyChanged();
                                }

                                // Scanning resumes after the matching End, since the outer loop's
                                // j++ moves past it.
                                j = k;

                                break;
                            }

                            if (k == RecipeRows[loopRowIndex].RecipeItems.Count - 1)
                            {
                                j = k;

                                string tmpErrInfo = "Loop End 缺失";
                                cell.ErrInfo = tmpErrInfo;
                                cell.Background = Brushes.Pink;
                                Errors.Add(new Tuple<Int32, Int32, String, string>(loopRowIndex, k, cell.RecipeVariableDefine.FriendlyName, tmpErrInfo));
                            }
                        }

                        continue;
                    }
                }
                #endregion

                #region 气体来源
                // For every step, collects a label for each dropdown cell set to "flow", in any
                // case. The labels are joined with "|" in row order and written into the first row
                // whose technical name is Material, overwriting that cell. The label comes from
                // the first dot-separated part of the technical name or friendly name. Numbered
                // variants are tested before the bare name, because the bare name is a substring
                // of them. Example: "TMGa_1.X" and "NH3Source.Y" both on flow give "TMG1|NH3".
                int rowIndexOfMaterialGasSourceInGroupHeater = -1;
                for (int stepIndex = 0; stepIndex < RecipeRows[0].RecipeItems.Count; stepIndex++) //列
                {
                    string text = "";
                    for (int rowIndex = 0; rowIndex < RecipeRows.Count; rowIndex++) //行
                    {
                        string text1 = "";
                        if (rowIndexOfMaterialGasSourceInGroupHeater == -1 && RecipeRows[rowIndex].RecipeItems[stepIndex].RecipeVariableDefine.TechnicalName == "Material")
                        {
                            rowIndexOfMaterialGasSourceInGroupHeater = rowIndex;
                        }
                        var cell = RecipeRows[rowIndex].RecipeItems[stepIndex];
                        if (cell.RecipeVariableDefine.CellType == CellType.ReadOnlySelection 
                            && String.Compare(cell.Value, "flow", true) == 0)
                        {
                            String name1 = cell.RecipeVariableDefine.TechnicalName.Split('.')[0].ToLower();
                            // Underscores in the friendly name become dots before the split, so
                            // name2 never contains an underscore. Only name1 can produce the
                            // numbered labels, and "si" is tested only against name1.
                            String name2 = cell.RecipeVariableDefine.FriendlyName.Replace("_", ".").Split('.')[0].ToLower();

                            if (name1.Contains("cp2mg_1") || name2.Contains("cp2mg_1"))
                                text1 = "Mg1";
                            else if (name1.Contains("cp2mg_2") || name2.Contains("cp2mg_2"))
                                text1 = "Mg2";
                            else if (name1.Contains("cp2mg_3") || name2.Contains("cp2mg_3"))
                                text1 = "Mg3";
                            else if (name1.Contains("cp2mg_4") || name2.Contains("cp2mg_4"))
                                text1 = "Mg4";
                            else if (name1.Contains("cp2mg") || name2.Contains("cp2mg"))
                                text1 = "Mg";

                            else if (name1.Contains("tmin_1") || name2.Contains("tmin_1"))
                                text1 = "In1";
                            else if (name1.Contains("tmin_2") || name2.Contains("tmin_2"))
                                text1 = "In2";
                            else if (name1.Contains("tmin_3") || name2.Contains("tmin_3"))
                                text1 = "In3";
                            else if (name1.Contains("tmin_4") || name2.Contains("tmin_4"))
                                text1 = "In4";
                            else if (name1.Contains("tmin") || name2.Contains("tmin"))
                                text1 = "In";
                            
                            else if (name1.Contains("tmga_1") || name2.Contains("tmga_1"))
                                text1 = "TMG1";
                            else if (name1.Contains("tmga_2") || name2.Contains("tmga_2"))
                                text1 = "TMG2";
                            else if (name1.Contains("tmga_3") || name2.Contains("tmga_3"))
                                text1 = "TMG3";
                            else if (name1.Contains("tmga_4") || name2.Contains("tmga_4"))
                                text1 = "TMG4";
                            else if (name1.Contains("tmga") || name2.Contains("tmga"))
                                text1 = "TMG";

                            else if (name1.Contains("tega_1") || name2.Contains("tega_1"))
                                text1 = "TEG1";
                            else if (name1.Contains("tega_2") || name2.Contains("tega_2"))
                                text1 = "TEG2";
                            else if (name1.Contains("tega_3") || name2.Contains("tega_3"))
                                text1 = "TEG3";
                            else if (name1.Contains("tega_4") || name2.Contains("tega_4"))
                                text1 = "TEG4";
                            else if (name1.Contains("tega") || name2.Contains("tega"))
                                text1 = "TEG";
                            
                            else if (name1.Contains("tmal_1") || name2.Contains("tmal_1"))
                                text1 = "TAl1";
                            else if (name1.Contains("tmal_2") || name2.Contains("tmal_2"))
                                text1 = "TAl2";
                            else if (name1.Contains("tmal_3") || name2.Contains("tmal_3"))
                                text1 = "TAl3";
                            else if (name1.Contains("tmal_4") || name2.Contains("tmal_4"))
                                text1 = "TAl4";
                            else if (name1.Contains("tmal") || name2.Contains("tmal"))
                                text1 = "TAl";
                            else if (name1.Contains("nh3source") || name2.Contains("nh3source"))
                                text1 = "NH3";
                            else if (name1.Contains("si"))
                                text1 = "Si";
                            

                            if (!String.IsNullOrEmpty(text1))
                            {
                                if (String.IsNullOrEmpty(text))
                                    text = text1;
                                else
                                    text = text + "|" + text1;
                            }
                        }
                    }

                    if (rowIndexOfMaterialGasSourceInGroupHeater >= 0)
                    {
                        RecipeRows[rowIndexOfMaterialGasSourceInGroupHeater].RecipeItems[stepIndex].Value = text;
                        RecipeRows[rowIndexOfMaterialGasSourceInGroupHeater].RecipeItems[stepIndex].InvokePropertyChanged();
                    }
                }

                #endregion

                #region 设置标题行

                // Titles are set only when the grid has one header column plus one column per
                // step. Format arguments: {0} is the step number, {2} the value in row 2, and {1}
                // the value in row 0. Example: step 3 with row 0 "A" and row 2 "B" gives "3|B"
                // over "A".
                if (DataGridControl.Columns.Count - 1 == RecipeRows[0].RecipeItems.Count)
                {
                    var dtErr = (DataTemplate) DataGridControl.FindResource("columnRedTitleTemplate");
                    var dtNorm = (DataTemplate) DataGridControl.FindResource("columnBlackTitleTemplate");


                    for (int i = 0; i < RecipeRows[0].RecipeItems.Count; i++)
                    {
                        DataGridControl.Columns[i + 1].Title = string.Format("{0}|{2}\r\n{1}", i + 1,
                            RecipeRows[0].RecipeItems[i].Value, RecipeRows[2].RecipeItems[i].Value);

                        if (Errors.Find(o=>o.Item2==i)!=null)
                            DataGridControl.Columns[i + 1].TitleTemplate = dtErr;
                        else
                            DataGridControl.Columns[i + 1].TitleTemplate = dtNorm;
                    }
                }
                #endregion

                #region 运行中标记
                // CurrentRunningStepNo is 1-based, so cell i is marked when i + 1 equals it.
                // Values of 0 or less mark nothing, and the existing IsRunning flags are left as
                // they are.
                if (CurrentRunningStepNo > 0 && DataGridControl.Columns.Count > 2)
                {
                    for (int j = 0; j < RecipeRows.Count; j++) //行
                    {
                        for (int i = 0; i < RecipeRows[0].RecipeItems.Count; i++) //列
                        {                            
                            SmartCellData cell = RecipeRows[j].RecipeItems[i];

                            if (i + 1 == CurrentRunningStepNo) //当前行
                            {
                                cell.IsRunning = true;
                            }
                            else
                            {
                                cell.IsRunning = false;
                            }
                            cell.InvokePropertyChanged("IsRunning");
                        }
                    }

                    if (moving2RunningStepPosition)
                    {
                        // Scrolls 200 ms later on the grid's dispatcher, to an offset of (running
                        // step − 2) × the width of grid column 1, clamped between 0 and
                        // ScrollableWidth. Example: step 5 with 120-wide columns scrolls to 360.
                        Task.Factory.StartNew(() =>
                        {
                            Thread.Sleep(200);
                            DataGridControl.Dispatcher.Invoke(new Action(() =>
                                                                         {
                                                                             double width = (double)DataGridControl.Columns[1].Width;
                                                                             double scrollPosition = (CurrentRunningStepNo - 2) * width;
                                                                             if (DataGridControl.ScrollViewer != null)
                                                                             {
                                                                                 if (scrollPosition >
                                                                                     DataGridControl.ScrollViewer.
                                                                                         ScrollableWidth)
                                                                                     scrollPosition =
                                                                                         DataGridControl.ScrollViewer.
                                                                                             ScrollableWidth;
                                                                                 if (scrollPosition < 0)
                                                                                     scrollPosition = 0;
                                                                                 DataGridControl.ScrollViewer
                                                                                     .ScrollToHorizontalOffset(scrollPosition);
                                                                             }
                                                                         }));
                        });
                    }
                }
                #endregion

                // Runs after validation, so RecipeInfo reflects the current Time and Loop values,
                // masked cells included.
                CalcRecipeTime();
                InvokePropertyChanged("Errors");
            }
            catch(Exception cc)
            {
                MessageBox.Show("工艺程序校验出错！\r\n\r\n"+cc.Message,"出错",MessageBoxButton.OK,MessageBoxImage.Error);
                Debug.WriteLine(cc.Message);
            }
        }

        /// <summary>
        /// Clears and rebuilds the grid columns: a 140-wide header column bound to the whole row,
        /// then one 120-wide column bound to RecipeItems[i] for each step. The grid must provide
        /// the CustomTemplate and RowHeadTemplate resources and a default editor for SmartCellData.
        /// Failures are only logged.
        /// </summary>
        private void RefreshDataGrid()
        {
            try
            {
                // The current column is cleared before the columns are removed, so the grid is not
                // left pointing at a removed column.
                DataGridControl.CurrentColumn = null;
                if (DataGridControl.Columns.Count > 0)
                    DataGridControl.Columns.Clear();

                var dt = (DataTemplate) DataGridControl.FindResource("CustomTemplate");
                var dtRowHead = (DataTemplate)DataGridControl.FindResource("RowHeadTemplate");

                var columns = DataGridControl.Columns;
                Column column = new Column();
                column.Width = 140;
                column.Title = " ";
                column.FieldName = ".";
                column.CellContentTemplate = dtRowHead;
                columns.Add(column);

                // One editor instance is shared by all step columns. Its load and unload events
                // reach SmartCellEditorLoadedCommand and SmartCellEditorUnloadedCommand.
                CellEditor cellEditor = DataGridControl.DefaultCellEditors[typeof (SmartCellData)];

                for (int i = 0; i < RecipeRows[0].RecipeItems.Count; i++)
                {
                    Column columnN = new Column();
                    // Provisional title from row 0. RefreshCellsDisplay later replaces it with the
                    // step number, the row 2 value and the row 0 value, plus the error template.
                    columnN.Title = string.Format("【{0}】\r\n{1}", i + 1, RecipeRows[0].RecipeItems[i].Value);
                    columnN.FieldName = string.Format("RecipeItems[{0}]", i);
                    columnN.CellContentTemplate = dt;
                    columnN.AllowSort = false;
                    columnN.Width = 120;
                    columnN.MaxWidth = 120;
                    columnN.CellEditor = cellEditor;
                    columns.Add(columnN);
                }

                InvokePropertyChanged("RecipeRows");
                InvokePropertyChanged("RecipeHead");
            }
            catch (Exception cc)
            {
                Debug.WriteLine(cc.Message);
            }
        }

        /// <summary>
        /// Sums the Time row over all steps, expanding loops. A block from "Loop N" through "Loop
        /// End" counts N times. Only Time values with three integer parts are added. Example: step
        /// 1 at 0:01:00 and a "Loop 3" block of 0:00:10 and 0:00:20 gives 60 + 3 × 30 = 150 s,
        /// shown as 3 steps with total 0:02:30.
        /// </summary>
        private void CalcRecipeTime()
        {
            var timeRowIndex = -1;
            var loopRowIndex = -1;

            // The scan stops once both rows are found. The lookups below index these rows
            // directly, so both must exist.
            for (int i = 0; i < RecipeRows.Count; i++)
            {
                if (RecipeRows[i].TechnicalName == "Time")
                    timeRowIndex = i;

                if (RecipeRows[i].TechnicalName == "Loop")
                    loopRowIndex = i;

                if (loopRowIndex != -1 && timeRowIndex != -1)
                    break;
            }

            TimeSpan ts = new TimeSpan();
            
            for (int i = 0; i < RecipeRows[timeRowIndex].RecipeItems.Count; i++)
            {
                var loopCellValue = RecipeRows[loopRowIndex].RecipeItems[i].Value;
                var isLoopStart = Regex.IsMatch(loopCellValue, @"^Loop\x20\d+$");
                if (isLoopStart)
                {
                    // The repeat count is the text with "loop" and spaces removed after
                    // lowercasing, so "Loop 3" gives 3.
                    var loops = Int32.Parse(loopCellValue.ToLower().Replace("loop", "").Replace(" ", ""));
                    var tmpTS = new TimeSpan();

                    for (var j = i; j < RecipeRows[timeRowIndex].RecipeItems.Count; j++)
                    {
                        loopCellValue = RecipeRows[loopRowIndex].RecipeItems[j].Value;
                        // Moving i to j makes the outer loop resume after the block. A block with
                        // no "Loop End" is read to the last step, but its time is never added to
                        // the total.
                        i = j;

                        var cellValue1 = RecipeRows[timeRowIndex].RecipeItems[j].Value;
                        string[] timeVals = cellValue1.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                        if (timeVals.Length == 3 )
                        {
                            int hour, minute, second;
                            if (int.TryParse(timeVals[0], out hour) &&
                                int.TryParse(timeVals[1], out minute) &&
                                int.TryParse(timeVals[2], out second))
                            {
                                TimeSpan single = new TimeSpan(hour, minute, second);
                                tmpTS += single;
                            }
                        }

                        var isLoopEnd = Regex.IsMatch(loopCellValue, @"^Loop End$");
                        if (isLoopEnd)
                        {
                            ts += new TimeSpan(tmpTS.Ticks*loops);
                            break;
                        }
                    }
                }
                else
                {
                    var cellValue = RecipeRows[timeRowIndex].RecipeItems[i].Value;
                    string[] timeVals = cellValue.Split(new[] {':'}, StringSplitOptions.RemoveEmptyEntries);
                    if (timeVals.Length == 3)
                    {
                        int hour, minute, second;
                        if (int.TryParse(timeVals[0], out hour) &&
                            int.TryParse(timeVals[1], out minute) &&
                            int.TryParse(timeVals[2], out second))
                        {
                            TimeSpan single = new TimeSpan(hour, minute, second);
                            ts += single;
                        }
                    }
                }
            }

            // Hours are printed as a whole number of TotalHours, so 25 hours shows as "25";
            // minutes and seconds use two digits.
            RecipeInfo = String.Format("共{0}步，总时间{1}:{2}:{3}", RecipeRows[0].RecipeItems.Count, (Int32)ts.TotalHours, ts.Minutes.ToString("00"), ts.Seconds.ToString("00"));
            InvokePropertyChanged("RecipeInfo");
        }

        #region Implementation of INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name when any handler is attached. Auto-properties
        /// here do not notify on their own, so every change that bindings must see passes through
        /// this method.
        /// </summary>
        public void InvokePropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}

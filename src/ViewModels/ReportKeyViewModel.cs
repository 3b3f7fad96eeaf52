/*
 * Loads user-key report entries for the current property from the server and shows them through a
 * filtered, sorted collection view, which can also be exported to an Excel workbook. Refresh
 * fetches the list and passes it to CreateCVS, which builds CV on the UI dispatcher and installs
 * Filter. Filter combines a date window picked by FilterType with a text match on SearchText.
 * Search changes re-run the view and then UpdateSerchResult sets the result text, count and two
 * visibility flags. The export reads whatever CV currently shows, asks for a path and writes the
 * rows through Excel interop on a background task while IsBusy is set.
 */
using GalaSoft.MvvmLight.Command;
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.Properties;
using SydeLix.MultiFamily.Service;
using Microsoft.Office.Interop.Excel;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using Application = Microsoft.Office.Interop.Excel.Application;

namespace SydeLix.MultiFamily.ViewModels
{
    public class ReportKeyViewModel : BaseViewModel
    {
        #region Log
        /// <summary>
        /// View over the latest report list with Filter attached; null before the first successful
        /// load and while Refresh is fetching.
        /// </summary>
        private ICollectionView _cv;
        public ICollectionView CV
        {
            get => _cv;
            set => Set(ref _cv, value);
        }
        #endregion

        #region View Logic
        /// <summary>
        /// 검색 조건
        /// </summary>
        private string _searchText;
        public string SearchText
        {
            get => _searchText;
            set
            {
                if (_searchText != value)
                {
                    Set(ref _searchText, value);
                    if (CV != null)
                    {
                        CV.Refresh();
                        UpdateSerchResult();
                    }
                }
            }
        }

        /// <summary>
        /// 필터 타입
        /// 0 : 오늘 1: 일주일 2:30일
        /// </summary>
        private int _filterType = 2;
        /// <summary>
        /// Defaults to 2, the 30-day window. The setter only re-filters the view; it does not
        /// recompute the search count or visibilities.
        /// </summary>
        public int FilterType
        {
            get => _filterType;
            set
            {
                if (_filterType != value)
                {
                    Set(ref _filterType, value);
                    if (CV != null)
                        CV.Refresh();
                }
            }
        }

        /// <summary>
        /// Holds the text of the last non-blank search, kept for display next to the count.
        /// </summary>
        private string _SearchResult;
        public string SearchResult
        {
            get => _SearchResult;
            set
            {
                Set(ref _SearchResult, value);
            }
        }
        private int _SearchResultCount;
        public int SearchResultCount
        {
            get => _SearchResultCount;
            set
            {
                Set(ref _SearchResultCount, value);
            }
        }

        /// <summary>
        /// Shown when a non-blank search matched at least one row.
        /// </summary>
        private System.Windows.Visibility _SearchVisibility = System.Windows.Visibility.Collapsed;
        public System.Windows.Visibility SearchVisibility
        {
            get => _SearchVisibility;
            set
            {
                Set(ref _SearchVisibility, value);
            }
        }

        /// <summary>
        /// Shown when a non-blank search matched nothing; at most one of the two search
        /// visibilities is Visible at a time.
        /// </summary>
        private System.Windows.Visibility _SearchEmptyVisibility = System.Windows.Visibility.Collapsed;
        public System.Windows.Visibility SearchEmptyVisibility
        {
            get => _SearchEmptyVisibility;
            set
            {
                Set(ref _SearchEmptyVisibility, value);
            }
        }

        #region Methods
        /// <summary>
        /// Clears the search state and hides both search result indicators. FilterType and CV are
        /// left as they are.
        /// </summary>
        public override void InitData()
        {
            base.InitData();

            // This setter calls CV.Refresh() whenever the value changes, but only once CV has
            // been set.
            SearchText = null;
            SearchEmptyVisibility = System.Windows.Visibility.Collapsed;
            SearchVisibility = System.Windows.Visibility.Collapsed;
        }

        public async void Refresh()
        {
            try
            {
                // Clearing CV first lets the screen drop the old list while the request runs.
                // Until CreateCVS runs, CV is null, and the SearchText setter and search command
                // skip the refresh.
                CV = null;
                IsBusy = true;
                // The literal "userkey" is passed with the hotel id of BindingSvc.CurrentProperty.
                // A result with result false shows the error popup and leaves CV null.
                var reportResult = await ServerManager.GetInstance().RequestReport(BindingSvc.CurrentProperty.HotelId,"userkey");
                if(reportResult.result)
                {
                    // Newest CreateTime first, although CreateCVS sorts again by Created, and that
                    // later order is the one the view shows.
                    var reportList = reportResult.reportList.OrderByDescending(o => o.CreateTime).ToList().ToObservableCollection();
                    // CreateCVS is async void, so Refresh continues without waiting for CV to be
                    // assigned on the dispatcher.
                    CreateCVS(reportList);
                    SearchEmptyVisibility = Visibility.Collapsed;
                    SearchVisibility = Visibility.Collapsed;
                }
                else
                {
                    PopupManagerInstance.ShowError();
                }
            }
            catch (Exception ex)
            {
                L.Error(L.T.APP, ex.ToString());
                PopupManagerInstance.ShowError();
            }
            finally
            {
                IsBusy = false;
            }
        }
        #endregion

        #region Command                
        private RelayCommand<object> _SearchKeyDownCommand;
        public RelayCommand<object> SearchKeyDownCommand
        {
            get
            {
                // Built on first access and cached. The false argument is MvvmLight's
                // keepTargetAlive flag, so the command holds this view model only weakly.
                return _SearchKeyDownCommand ?? (_SearchKeyDownCommand = new RelayCommand<object>(
                    (param) => OnExcute_SearchKeyDownCommand(param), false));
            }
        }

        /// <summary>
        /// The command parameter is ignored; the search uses the current SearchText and does
        /// nothing before a list has loaded.
        /// </summary>
        private void OnExcute_SearchKeyDownCommand(object param)
        {
            if (CV == null)
                return;
            CV.Refresh();
            UpdateSerchResult();
        }
        
        private RelayCommand<object> _ExportExcelCommand;
        public RelayCommand<object> ExportExcelCommand
        {
            get
            {
                return _ExportExcelCommand ?? (_ExportExcelCommand = new RelayCommand<object>(
                    (param) => OnExcute_ExportExcelCommand(param), false));
            }
        }


        private async void OnExcute_ExportExcelCommand(object param)
        {
            try
            {
                // Takes the rows currently passing Filter, in view order, so the file matches the
                // screen. With no rows, nothing is exported and no message appears.
                var filteredItems = CV.Cast<ReportModel>().ToList();
                if (filteredItems.Count <= 0)
                {
                    return;
                }
                string path = string.Empty;

                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = "Execl files|*.xls;*.xlsx;*.xlsm";
                saveFileDialog.FileName = $"report_{DateTime.Today:yyyy_MM_dd}.xlsx";
                // ShowDialog returns a nullable bool; anything other than true, such as a cancel,
                // ends the export before IsBusy is set.
                if (saveFileDialog.ShowDialog().Value == true)
                {
                    path = saveFileDialog.FileName;
                }
                else
                {
                    return;
                }
                IsBusy = true;
                // Excel automation runs off the UI thread. Exceptions thrown inside surface at
                // this await and reach the catch below.
                await Task.Factory.StartNew(() =>
                {
                    var excelApp = new Application();
                    if (excelApp == null)
                    {
                        PopupManagerInstance.ShowMessage(Resources.FailExcel, null, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE, null);
                        return;
                    }
                    try
                    {
                        var workBooks = excelApp.Workbooks.Add(XlWBATemplate.xlWBATWorksheet);
                        Worksheet workSheet = (Worksheet)workBooks.Worksheets[1];
                        #region Excel의 design setting
                        // Uses the sheet name produced from the property name, or keeps Excel's
                        // default name when that helper returns null.
                        workSheet.Name = Commons.Util.ToSheetName(BindingSvc.CurrentProperty.Name) ?? workSheet.Name;
                        // Ten column widths, one for each header written on row 2, in the same
                        // order.
                        workSheet.Columns[1].ColumnWidth = 20;
                        workSheet.Columns[2].ColumnWidth = 20;
                        workSheet.Columns[3].ColumnWidth = 20;
                        workSheet.Columns[4].ColumnWidth = 20;
                        workSheet.Columns[5].ColumnWidth = 10;
                        workSheet.Columns[6].ColumnWidth = 15;
                        workSheet.Columns[7].ColumnWidth = 40;
                        workSheet.Columns[8].ColumnWidth = 5;
                        workSheet.Columns[9].ColumnWidth = 10;
                        workSheet.Columns[10].ColumnWidth = 20;
                        #endregion

                        int rowCnt = 1;
                        int colCnt = 0;
                        workSheet.Cells[rowCnt, ++colCnt] = workSheet.Name;
                        // rowCnt++ is evaluated after the title cell is read, so the merged title
                        // spans A1:J1 and rowCnt is 2 for the header row.
                        dynamic range = workSheet.Range[workSheet.Cells[rowCnt, colCnt], workSheet.Cells[rowCnt++, 10]];
                        range.Cells.HorizontalAlignment = XlHAlign.xlHAlignLeft;
                        range.Merge();

                        colCnt = 0;
                        workSheet.Cells[rowCnt, ++colCnt] = Resources.KeytypeHeader;
                        workSheet.Cells[rowCnt, ++colCnt] = Resources.UserKeyOperationHeader;
                        workSheet.Cells[rowCnt, ++colCnt] = Resources.FacilityHeader;
                        workSheet.Cells[rowCnt, ++colCnt] = Resources.BuildingHeader;
                        workSheet.Cells[rowCnt, ++colCnt] = Resources.UserNameHeader;
                        workSheet.Cells[rowCnt, ++colCnt] = Resources.PhonenumberHeader;
                        workSheet.Cells[rowCnt, ++colCnt] = Resources.PeriodHeader;
                        workSheet.Cells[rowCnt, ++colCnt] = Resources.Sequence;
                        workSheet.Cells[rowCnt, ++colCnt] = Resources.IssuebyHeader;
                        workSheet.Cells[rowCnt, ++colCnt] = Resources.IssueDate;

                        // Data starts on row 3. For example, five items fill rows 3 to 7, leaving
                        // rowCnt at 7 and colCnt at 10.
                        foreach (var reportModel in filteredItems)
                        {
                            colCnt = 0;
                            ++rowCnt;
                            workSheet.Cells[rowCnt, ++colCnt] = reportModel.UserKeyType;
                            workSheet.Cells[rowCnt, ++colCnt] = reportModel.UserKeyOperation;
                            workSheet.Cells[rowCnt, ++colCnt] = reportModel.RoomNames;
                            workSheet.Cells[rowCnt, ++colCnt] = reportModel.BuildingName;
                            workSheet.Cells[rowCnt, ++colCnt] = reportModel.GranteeName;
                            workSheet.Cells[rowCnt, ++colCnt] = reportModel.GranteePhoneNumber;
                            workSheet.Cells[rowCnt, ++colCnt] = reportModel.UserKeyPeriod;
                            workSheet.Cells[rowCnt, ++colCnt] = reportModel.UserKeySeq;
                            workSheet.Cells[rowCnt, ++colCnt] = reportModel.ActorName;
                            // The date and time parts use invariant formatting; a missing
                            // CreateTime gives an empty cell.
                            workSheet.Cells[rowCnt, ++colCnt] = reportModel.CreateTime.HasValue ? reportModel.CreateTime.Value.ToShortDateStringInvariant() + " " + reportModel.CreateTime.Value.ToShortTimeStringInvariant() : "";

                            dynamic tmpR = workSheet.Range[workSheet.Cells[rowCnt, 1], workSheet.Cells[rowCnt, 10]];
                            tmpR.Cells.HorizontalAlignment = XlHAlign.xlHAlignLeft;
                        }

                        // Column 6 holds phone numbers. The "0" format from the title row to the
                        // last data row shows numeric values as plain integers and not in
                        // scientific notation.
                        var allRange = workSheet.Range[workSheet.Cells[1, 6], workSheet.Cells[rowCnt, 6]];
                        allRange.NumberFormat = "0";

                        // Borders the whole table, from A1 to column colCnt (10 after the loop) on
                        // the last written row.
                        var tableAllRange = workSheet.Range[workSheet.Cells[1, 1], workSheet.Cells[rowCnt, colCnt]];
                        tableAllRange.Borders.LineStyle = XlLineStyle.xlContinuous;

                        excelApp.Visible = false;
                        // SaveCopyAs writes the chosen path. Setting Saved marks the workbook
                        // clean so Quit does not prompt about it.
                        excelApp.ActiveWorkbook.SaveCopyAs(path);
                        excelApp.ActiveWorkbook.Saved = true;
                    }
                    finally
                    {
                        // Excel quits on a failed export too, without a save prompt, so no hidden
                        // Excel is left running.
                        excelApp.DisplayAlerts = false;
                        excelApp.Quit();
                    }
                });
            }
            catch (Exception ex)
            {
                // Any failure, including dialog or interop errors, is logged and reported with the
                // same FailExcel message. IsBusy is then reset in finally.
                L.Error(L.T.APP, ex.ToString());
                PopupManagerInstance.ShowMessage(Resources.FailExcel, null, Enums.PopupType.INFO, Enums.PopupBoxButton.CLOSE, null);
            }
            finally
            {
                IsBusy = false;
            }
        }        
        
        /// <summary>
        /// The view is created on the UI thread through the dispatcher, since CV is bound to the
        /// screen. It wraps the Created-descending sequence, and Filter is set right after.
        /// </summary>
        private async void CreateCVS(System.Collections.ObjectModel.ObservableCollection<ReportModel> reportList)
        {
            await System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.CV = CollectionViewSource.GetDefaultView(reportList.OrderByDescending(o => o.Created));
                this.CV.Filter = Filter;
            }), System.Array.Empty<object>());
        }        

        /// <summary>
        /// An item is kept only when it is inside the date window and, if a search is active,
        /// matches the text. b2 starts false, so a FilterType other than 0, 1 or 2 hides every row.
        /// </summary>
        private bool Filter(object item)
        {
            bool b1 = true;
            bool b2 = false;
            var reportModel = (ReportModel)item;
            DateTime now = DateTime.Now;
            switch (FilterType)
            {
                // 0 : 오늘
                case 0:
                    // A null CreateTime compares unequal to today, so undated rows never pass this
                    // case. The lifted comparisons in cases 1 and 2 are also false for null.
                    b2 = reportModel.CreateTime?.Date == now.Date;
                    break;
                // 1 : 일주일
                case 1:
                    // The window runs from exactly six days before the current time up to now. For
                    // example, at 15:00 on day 10 it starts at 15:00 on day 4, and rows dated
                    // after now are excluded.
                    b2 = reportModel.CreateTime >= now.AddDays(-6) && reportModel.CreateTime <= now;
                    break;
                //2 : 1개월
                case 2:
                    b2 = reportModel.CreateTime >= now.AddDays(-30) && reportModel.CreateTime <= now;
                    break;
            }
            // 검색
            if (!String.IsNullOrWhiteSpace(SearchText))
            {
                // Case-insensitive substring match on trimmed text across building, grantee name,
                // grantee phone and room names only. Key type, operation and actor are not
                // searched, and null fields never match.
                b1 = (reportModel.BuildingName != null && reportModel.BuildingName.ToLower().Trim().Contains(SearchText.ToLower().Trim()))
                     || (reportModel.GranteeName != null && reportModel.GranteeName.ToLower().Trim().Contains(SearchText.ToLower().Trim()))
                     || (reportModel.GranteePhoneNumber != null && reportModel.GranteePhoneNumber.ToLower().Trim().Contains(SearchText.ToLower().Trim()))
                     || (reportModel.RoomNames != null && reportModel.RoomNames.ToLower().Trim().Contains(SearchText.ToLower().Trim()));
            }

            return b1 & b2;
        }

        /// <summary>
        /// 검색
        /// </summary>
        private void UpdateSerchResult()
        {
            // A blank search hides both indicators and does not change SearchResult or
            // SearchResultCount.
            if (string.IsNullOrWhiteSpace(SearchText))
            {
                SearchVisibility = Visibility.Collapsed;
                SearchEmptyVisibility = Visibility.Collapsed;
                CV.Refresh();
            }
            else
            {
                SearchResult = SearchText;
                CV.Refresh();
                // Counts the rows left after the date window and the text search, so the count
                // depends on FilterType as well.
                SearchResultCount = CV.Cast<ReportModel>().Count();
                if (SearchResultCount > 0)
                {
                    SearchVisibility = Visibility.Visible;
                    SearchEmptyVisibility = Visibility.Collapsed;
                }
                else
                {
                    SearchVisibility = Visibility.Collapsed;
                    SearchEmptyVisibility = Visibility.Visible;
                }
            }
        }
        #endregion
        #endregion
    }
}

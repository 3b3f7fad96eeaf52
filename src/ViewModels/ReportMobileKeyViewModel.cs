/*
 * Loads the mobile-key usage report for the current property and shows it as a filtered,
 * newest-first WPF collection view. It can also export the visible rows to an Excel workbook.
 * Refresh requests the report from the server and passes the list to CreateCVS, which builds CV on
 * the application dispatcher and attaches Filter. Filter combines a date window chosen by
 * FilterType with a text match on SearchText, and both setters re-run it through CV.Refresh. The
 * search setter and the key-down command also recompute the result count and the two visibility
 * flags in UpdateSerchResult, and the export reads CV, so it takes only the rows that passed
 * Filter, in view order.
 */
using GalaSoft.MvvmLight.Command;
using static Enums;
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.Properties;
using SydeLix.MultiFamily.Service;
using Microsoft.Office.Interop.Excel;
using Microsoft.Win32;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;

namespace SydeLix.MultiFamily.ViewModels
{
    public class ReportMobileKeyViewModel : BaseViewModel
    {
        /// <summary>
        /// Selects the date window used by Filter: 0 is today's calendar date, 1 is the last six
        /// days up to now, and 2 is the last 30 days. Any other value lets no row through, and it
        /// starts at 2.
        /// </summary>
        private int _filterType = 2;

        /// <summary>
        /// Null until CreateCVS has run on the dispatcher, and set back to null each time Refresh
        /// starts loading.
        /// </summary>
        private ICollectionView _cv = default;
        public ICollectionView CV
        {
            get => _cv;
            set
            {
                Set(ref _cv, value);
            }
        }

        private string _searchText = default;
        public string SearchText
        {
            get => _searchText;
            set
            {
                if (_searchText != value)
                {
                    Set(ref _searchText, value);
                    // Refreshes before the count so SearchResultCount reflects the new text; before
                    // any load CV is null and only the value is stored.
                    if (CV != null)
                    {
                        CV.Refresh();

                        UpdateSerchResult();
                    }
                }
            }
        }

        public int FilterType
        {
            get => _filterType;
            set
            {
                if (_filterType != value)
                {
                    // Only the view is refreshed here; SearchResultCount and the two visibility
                    // flags keep their earlier values.
                    Set(ref _filterType, value);

                    if (CV != null)
                        CV.Refresh();
                }
            }
        }

        private string _SearchResult = default;
        public string SearchResult
        {
            get => _SearchResult;
            set => Set(ref _SearchResult, value);
        }

        private int _SearchResultCount = default;
        public int SearchResultCount
        {
            get => _SearchResultCount;
            set => Set(ref _SearchResultCount, value);
        }

        private Visibility _SearchVisibility = Visibility.Collapsed;
        public Visibility SearchVisibility
        {
            get => _SearchVisibility;
            set => Set(ref _SearchVisibility, value);
        }

        private Visibility _SearchEmptyVisibility = Visibility.Collapsed;
        public Visibility SearchEmptyVisibility
        {
            get => _SearchEmptyVisibility;
            set => Set(ref _SearchEmptyVisibility, value);
        }

        public override void InitData()
        {
            base.InitData();

            // Goes through the setter, so when a view exists it refreshes and collapses the search
            // banners; the two assignments below cover the case where CV is still null.
            SearchText = default;
            SearchEmptyVisibility = Visibility.Collapsed;
            SearchVisibility = Visibility.Collapsed;
        }

        public async void Refresh()
        {
            try
            {
                // Clearing the view first drops the old rows while loading. CV is null until the
                // dispatcher work in CreateCVS runs, so an export in that gap would throw.
                CV = default;
                IsBusy = true;

                // Asks for the "user_mobilekey" report for the current property's HotelId; a false
                // result shows the generic error popup and leaves CV null.
                var reportResponse = await ServerManager.GetInstance().RequestReport(BindingSvc.CurrentProperty.HotelId, "user_mobilekey");
                if (reportResponse.result)
                {
                    var reportList = reportResponse.reportList.ToObservableCollection();
                    // CreateCVS is async void and is not awaited, so the lines after it and the
                    // finally block run before CV is assigned on the dispatcher.
                    CreateCVS(reportList);

                    SearchEmptyVisibility = Visibility.Collapsed;
                    SearchVisibility = Visibility.Collapsed;
                }
                else
                {
                    PopupManagerInstance.ShowError();
                }
            }
            catch (Exception e)
            {
                L.Error(L.T.APP, e.ToString());
                PopupManagerInstance.ShowError();
            }
            finally
            {
                IsBusy = false;
            }
        }

        #region SearchKeyDown
        private RelayCommand<object> _SearchKeyDownCommand = default;
        public RelayCommand<object> SearchKeyDownCommand
        {
            // Created on first access and returned as the same instance afterwards.
            get { return _SearchKeyDownCommand ?? (_SearchKeyDownCommand = new RelayCommand<object>(OnExcute_SearchKeyDownCommand)); }
        }

        /// <summary>
        /// The parameter is ignored. The command re-runs the filter with the current SearchText and
        /// updates the count and banners, and it does nothing before the first load.
        /// </summary>
        private void OnExcute_SearchKeyDownCommand(object param)
        {
            if (CV == null)
                return;

            CV.Refresh();

            UpdateSerchResult();
        }
        #endregion SearchKeyDown

        #region ExportExcel
        private RelayCommand<object> _ExportExcelCommand = default;
        public RelayCommand<object> ExportExcelCommand
        {
            get { return _ExportExcelCommand ?? (_ExportExcelCommand = new RelayCommand<object>(OnExcute_ExportExcelCommand)); }
        }

        private async void OnExcute_ExportExcelCommand(object param)
        {
            try
            {
                // Enumerating CV yields only rows that passed Filter, in the view's newest-first
                // order; with none, the export ends silently before any dialog opens.
                var filteredItems = CV.Cast<ReportModel>().ToList();
                if (filteredItems.Count <= 0)
                    return;

                var path = string.Empty;
                var saveTarget = new SaveFileDialog();
                {
                    saveTarget.Filter = "Execl files|*.xls;*.xlsx;*.xlsm";
                    // The suggested name is "report_" followed by today's date as year_month_day
                    // and ".xlsx"; cancelling the dialog returns before IsBusy is set.
                    saveTarget.FileName = string.Format("report_{0:yyyy_MM_dd}.xlsx", DateTime.Today);
                    if (saveTarget.ShowDialog() == true)
                        path = saveTarget.FileName;
                    else
                        return;
                }

                IsBusy = true;
                // The Excel automation runs on a worker task, and any exception inside it surfaces
                // at the await, where the outer catch logs it and shows FailExcel.
                await Task.Factory.StartNew(() =>
                {
                    var oExcel = new Microsoft.Office.Interop.Excel.Application();
                    if (oExcel == null)
                    {
                        PopupManagerInstance.ShowMessage(Resources.FailExcel, null, PopupType.INFO, PopupBoxButton.CLOSE);
                        return;
                    }

                    try
                    {
                        var oBook = oExcel.Workbooks.Add(XlWBATemplate.xlWBATWorksheet);
                        var oSheetFirst = (Worksheet)oBook.Worksheets[1];
                        // Keeps Excel's default sheet name when ToSheetName returns null.
                        oSheetFirst.Name = Commons.Util.ToSheetName(BindingSvc.CurrentProperty.Name) ?? oSheetFirst.Name;
                        oSheetFirst.Columns[1].ColumnWidth = 20;
                        oSheetFirst.Columns[2].ColumnWidth = 20;
                        oSheetFirst.Columns[3].ColumnWidth = 20;
                        oSheetFirst.Columns[4].ColumnWidth = 20;
                        oSheetFirst.Columns[5].ColumnWidth = 15;
                        int Row = 1;
                        int Col = 1;
                        oSheetFirst.Cells[Row, Col] = oSheetFirst.Name;
                        // Row++ is read before it increments, so the title range is row 1, columns
                        // 1 to 5, and Row is 2 for the header line.
                        var titleRange = oSheetFirst.Range[oSheetFirst.Cells[Row, Col], oSheetFirst.Cells[Row++, 5]];
                        titleRange.Cells.HorizontalAlignment = XlHAlign.xlHAlignLeft;

                        titleRange.Merge();

                        // Headers go in row 2; after the five writes Col is 6.
                        oSheetFirst.Cells[Row, Col++] = Resources.UserNameHeader;
                        oSheetFirst.Cells[Row, Col++] = Resources.PhonenumberHeader;
                        oSheetFirst.Cells[Row, Col++] = Resources.FacilityHeader;
                        oSheetFirst.Cells[Row, Col++] = Resources.BuildingHeader;
                        oSheetFirst.Cells[Row, Col++] = Resources.UsedateHeader;

                        foreach (var item in filteredItems)
                        {
                            Col = 1;
                            // The first item lands in row 3, so with n items the last data row is
                            // n + 2.
                            Row++;
                            oSheetFirst.Cells[Row, Col++] = item.ActorName;
                            oSheetFirst.Cells[Row, Col++] = item.ActorPhoneNumber;
                            oSheetFirst.Cells[Row, Col++] = item.RoomNames;
                            oSheetFirst.Cells[Row, Col++] = item.BuildingName;
                            // A missing CreateTime leaves the cell empty; otherwise date and time
                            // are written as one text value using the invariant short formats.
                            oSheetFirst.Cells[Row, Col++] = item.CreateTime.HasValue ? item.CreateTime.Value.ToShortDateStringInvariant() + " " + item.CreateTime.Value.ToShortTimeStringInvariant() : string.Empty;

                            oSheetFirst.Range[oSheetFirst.Cells[Row,1],oSheetFirst.Cells[Row,5]].Cells.HorizontalAlignment = XlHAlign.xlHAlignLeft;
                        }

                        // Applies the Excel number format "0" to columns 2 and 3 (phone and
                        // facility) from row 1 down to the last data row, so numeric-looking
                        // values display as plain integers.
                        oSheetFirst.Range[oSheetFirst.Cells[1, 2], oSheetFirst.Cells[Row, 3]].NumberFormat = "0";
                        // Col still holds 6 from the last data row, so Col - 1 puts borders on
                        // columns 1 to 5 over the title, the header and every data row; with 4
                        // items that is A1 to E6.
                        oSheetFirst.Range[oSheetFirst.Cells[1, 1], oSheetFirst.Cells[Row, Col - 1]].Borders.LineStyle = XlLineStyle.xlContinuous;

                        oExcel.Visible = false;
                        // SaveCopyAs writes the workbook to the chosen path, and Saved = true then
                        // marks the open workbook as saved.
                        oExcel.ActiveWorkbook.SaveCopyAs(path);
                        oExcel.ActiveWorkbook.Saved = true;
                    }
                    finally
                    {
                        // Excel quits on a failed export too, without a save prompt, so no hidden
                        // Excel is left running.
                        oExcel.DisplayAlerts = false;
                        oExcel.Quit();
                    }
                });
            }
            catch (Exception e)
            {
                L.Error(L.T.APP, e.ToString());
                PopupManagerInstance.ShowMessage(Resources.FailExcel, null, PopupType.INFO, PopupBoxButton.CLOSE);
            }
            finally
            {
                IsBusy = false;
            }
        }
        #endregion ExportExcel

        private async void CreateCVS(ObservableCollection<ReportModel> reportList)
        {
            await System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
             {
                 // Runs on the application dispatcher. The sort by Created descending is applied
                 // once, when the view is made, and setting Filter right after re-evaluates every
                 // row against it.
                 CV = CollectionViewSource.GetDefaultView(reportList.OrderByDescending(o => o.Created));
                 CV.Filter = Filter;
             }));
        }

        private bool Filter(object item)
        {
            // An empty or whitespace search passes every row, while the date test starts false, so
            // an unknown FilterType hides every row.
            bool passedSearchCriteria = true;
            bool passedFilterTypeCriteria = false;

            var report = (ReportModel)item;
            var now = DateTime.Now;

            if (FilterType == 0)
            {
                // Compares calendar dates only; a null CreateTime gives null, which is not equal
                // to today's date, so the row fails.
                passedFilterTypeCriteria = (report.CreateTime?.Date == now.Date);
            }
            else if (FilterType == 1)
            {
                // Lifted comparisons on a null CreateTime are false, and rows stamped after now
                // fail the upper bound. At 15:00, mode 1 keeps rows from 15:00 six days earlier up
                // to the current moment.
                passedFilterTypeCriteria = report.CreateTime >= now.AddDays(-6) && report.CreateTime <= now;
            }
            else if (FilterType == 2)
            {
                passedFilterTypeCriteria = report.CreateTime >= now.AddDays(-30) && report.CreateTime <= now;
            }

            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                // A case-insensitive substring test on trimmed values against name, phone number
                // or room names. A null field counts as no match, and BuildingName is not
                // searched.
                passedSearchCriteria = (report.ActorName?.ToLower().Trim().Contains(SearchText.ToLower().Trim()) ?? false) ||
                                       (report.ActorPhoneNumber?.ToLower().Trim().Contains(SearchText.ToLower().Trim()) ?? false) ||
                                       (report.RoomNames?.ToLower().Trim().Contains(SearchText.ToLower().Trim()) ?? false);
            }

            return passedSearchCriteria && passedFilterTypeCriteria;
        }

        private void UpdateSerchResult()
        {
            // With no search text both banners collapse and no count is computed.
            if (string.IsNullOrWhiteSpace(SearchText))
            {
                SearchVisibility = Visibility.Collapsed;
                SearchEmptyVisibility = Visibility.Collapsed;

                CV.Refresh();
                return;
            }

            SearchResult = SearchText;
            CV.Refresh();

            // Counts by enumerating the filtered view: three matching rows give 3 and show the
            // result banner, while zero shows the empty banner instead.
            SearchResultCount = CV.Cast<ReportModel>().Count();

            if (SearchResultCount > 0)
            {
                SearchVisibility = Visibility.Visible;
                SearchEmptyVisibility = Visibility.Collapsed;
                return;
            }

            SearchVisibility = Visibility.Collapsed;
            SearchEmptyVisibility = Visibility.Visible;
        }
    }
}

/*
 * Loads staff-related report entries for the current property, shows them through a filtered and
 * sorted WPF collection view, and exports the visible rows to an Excel workbook. Refresh requests
 * the report from the server, narrows it by the user's authority and passes the list to CreateCVS,
 * which builds CV on the UI dispatcher and attaches Filter. Filter combines a date window chosen
 * by FilterType with a name or phone search on SearchText, and changing either property refreshes
 * CV. UpdateSerchResult counts the visible rows to drive the search banners, and the export
 * command writes the rows CV passes at that moment.
 */
using GalaSoft.MvvmLight.Command;
using static Enums;
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.Properties;
using SydeLix.MultiFamily.Service;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using Application = System.Windows.Application;

namespace SydeLix.MultiFamily.ViewModels
{
    public class ReportStaffViewModel : BaseViewModel
    {
        ICollectionView _cv;
        /// <summary>
        /// Refresh sets this to null and CreateCVS replaces it once data arrives, so code that
        /// reads it between those points must test for null.
        /// </summary>
        public ICollectionView CV
        {
            get
            {
                return _cv;
            }

            set
            {
                Set(ref _cv, value);
            }
        }

        string _searchText;
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                if (_searchText != value)
                {
                    Set(ref _searchText, value);

                    // Search text can change before a view exists, when CV is still null; the
                    // filter picks up the text once the view is created.
                    if (CV != null)
                    {
                        CV.Refresh();

                        UpdateSerchResult();
                    }
                }
            }
        }

        /// <summary>
        /// The view starts on the 30-day window, and any value other than 0, 1 or 2 makes Filter
        /// reject every row.
        /// </summary>
        int _filterType = 2; //FILTER_MONTH


        public int FilterType
        {
            get { return _filterType; }
            set
            {
                if (_filterType != value)
                {
                    Set(ref _filterType, value);

                    if(CV != null)
                        CV.Refresh();
                }
            }
        }

        /// <summary>
        /// Holds the search text as of the last UpdateSerchResult call, for display next to
        /// SearchResultCount.
        /// </summary>
        string _SearchResult = null;
        public string SearchResult
        {
            get
            {
                return _SearchResult;
            }
            set
            {
                Set(ref _SearchResult, value);
            }
        }

        int _SearchResultCount = 0;
        public int SearchResultCount
        {
            get
            {
                return _SearchResultCount;
            }
            set
            {
                Set(ref _SearchResultCount, value);
            }
        }

        /// <summary>
        /// Shown only when a non-blank search finds at least one row, while SearchEmptyVisibility
        /// is its counterpart for zero rows.
        /// </summary>
        System.Windows.Visibility _SearchVisibility = System.Windows.Visibility.Collapsed;

        public System.Windows.Visibility SearchVisibility
        {
            get { return _SearchVisibility; }
            set { Set(ref _SearchVisibility, value); }
        }

        System.Windows.Visibility _SearchEmptyVisibility = System.Windows.Visibility.Collapsed;
        public System.Windows.Visibility SearchEmptyVisibility
        {
            get { return _SearchEmptyVisibility; }
            set { Set(ref _SearchEmptyVisibility, value); }
        }

        /// <summary>
        /// Clears the search, and the SearchText setter refreshes CV only when a view exists and
        /// the text actually changes.
        /// </summary>
        public override void InitData()
        {
            base.InitData();

            SearchText = null;

            SearchEmptyVisibility = System.Windows.Visibility.Collapsed;
            SearchVisibility = System.Windows.Visibility.Collapsed;
        }

        public async void Refresh()
        {
            try
            {
                // Dropping the view first keeps search and filter changes from refreshing old data
                // while the request runs, and the view stays null if the request fails.
                CV = null;

                IsBusy = true;

                var newValue = await Service.ServerManager.GetInstance().RequestReport(BindingSvc.CurrentProperty.HotelId, "staff");
                // Item1 reports success and Item2 carries the entries; on failure the method
                // returns with CV still null, and the finally block still clears IsBusy.
                if (newValue.Item1 == false)
                {
                    PopupManagerInstance.ShowError();
                    return;
                }

                List<ReportModel>? roomList = null;
                // Without master authority only four kinds of entries pass: cleaning entries by
                // subtype or operation, permission grants to housekeeping, and staff keys or staff
                // mobile key openings whose actor is a manager.
                if (BindingSvc.CurrentProperty.IsMasterAuth == false)
                {
                    //2021-03-02 매니져는 미화인력 관련된것과 본인이 생성한 멀티키 리스트만 확인 가능합니다.
                    roomList = (from o in newValue.Item2
                                where (o.ReportSubType == "cleanning" || o.Operation == "cleanning")
                                || (o.ReportSubType == "permission" && o.GranteeRole == "housekeeping")
                                || (o.ReportSubType == "staffkey" && o.ActorRole == "manager")
                                 || (o.ReportSubType == "staff_mobilekey_open" && o.ActorRole == "manager")
                                select o).ToList();
                }
                else
                {
                    // Master users get every entry; this ascending CreateTime order is replaced,
                    // because CreateCVS sorts by Created descending.
                    roomList = (from o in newValue.Item2 orderby o.CreateTime select o).ToList();
                }

                if (roomList == null)
                {
                    roomList = new List<ReportModel>();
                }

                CreateCVS(roomList.ToObservableCollection());

                // A fresh load hides both search banners, even when SearchText still holds text
                // that Filter applies to the new view.
                SearchEmptyVisibility = System.Windows.Visibility.Collapsed;
                SearchVisibility = System.Windows.Visibility.Collapsed;
            }
            catch (Exception exc)
            {
                L.Error(L.T.APP, exc.ToString());
                PopupManagerInstance.ShowError();
            }
            finally
            {
                IsBusy = false;
            }
        }

        RelayCommand<object>? _SearchKeyDownCommand = null;
        public RelayCommand<object> SearchKeyDownCommand
        {
            get
            {
                return _SearchKeyDownCommand
                    ?? (_SearchKeyDownCommand = new RelayCommand<object>(OnExcute_SearchKeyDownCommand, false));
            }
        }
        /// <summary>
        /// Runs on a search key press and re-applies Filter and the result count without waiting
        /// for a SearchText change.
        /// </summary>
        void OnExcute_SearchKeyDownCommand(object param)
        {
            if (CV == null)
                return;

            CV.Refresh();
            UpdateSerchResult();
        }

        RelayCommand<object>? _ExportExcelCommand = null;
        public RelayCommand<object> ExportExcelCommand
        {
            get
            {
                return _ExportExcelCommand
                    ?? (_ExportExcelCommand = new RelayCommand<object>(OnExcute_ExportExcelCommand, false));
            }
        }

        async void OnExcute_ExportExcelCommand(object param)
        {
            try
            {
                // Reads the view before the background task starts, so the export holds the rows
                // the user sees at that moment, in view order.
                var filteredItems = CV.Cast<ReportModel>().ToList();

                if (filteredItems.Count <= 0)
                    return;

                var path = string.Empty;

                var dlg = new Microsoft.Win32.SaveFileDialog
                {
                    // Set filter for file extension and default file extension
                    Filter = "Execl files|*.xls;*.xlsx;*.xlsm"
                };

                dlg.FileName = $"report_{DateTime.Today:yyyy_MM_dd}.xlsx";

                // ShowDialog returns a nullable bool; a cancel returns before IsBusy is set, so no
                // Excel instance is started.
                var result = dlg.ShowDialog();
                if (result.Value)
                {
                    path = dlg.FileName;
                }
                else
                {
                    return;
                }

                IsBusy = true;

                // The Excel automation runs on a pool thread while the awaiting method leaves the
                // UI free, and an exception inside surfaces through the await into the catch
                // below.
                await Task.Factory.StartNew(() =>
                {
                    var app = new Microsoft.Office.Interop.Excel.Application();

                    if (app == null)
                    {
                        PopupManagerInstance.ShowMessage(Resources.FailExcel, null, PopupType.INFO, PopupBoxButton.CLOSE);
                        return;
                    }

                    try
                    {
                        var workbook = app.Workbooks.Add(XlWBATemplate.xlWBATWorksheet);
                        var worksheet = (Worksheet)workbook.Worksheets[1];

                        // Uses the property name as the sheet name, as far as Excel accepts it, and
                        // keeps the default name when nothing is left.
                        worksheet.Name = Commons.Util.ToSheetName(BindingSvc.CurrentProperty.Name) ?? worksheet.Name;

                        worksheet.Columns[1, Type.Missing].ColumnWidth = 20;
                        worksheet.Columns[2, Type.Missing].ColumnWidth = 20;
                        worksheet.Columns[3, Type.Missing].ColumnWidth = 20;
                        worksheet.Columns[4, Type.Missing].ColumnWidth = 10;
                        worksheet.Columns[5, Type.Missing].ColumnWidth = 50;
                        worksheet.Columns[6, Type.Missing].ColumnWidth = 15;

                        // Row 1 holds the merged title, row 2 the headers, and data begins at row
                        // 3, six columns wide.
                        int rowIndex = 1;
                        int colIndex = 1;
                        worksheet.Cells[rowIndex, colIndex] = worksheet.Name;

                        // The postfix rowIndex++ uses 1 for this cell and leaves rowIndex at 2, so
                        // the headers below go to row 2.
                        var titleRange = worksheet.Range[worksheet.Cells[rowIndex, colIndex], worksheet.Cells[rowIndex++, 6]];
                        titleRange.Cells.HorizontalAlignment = XlHAlign.xlHAlignLeft;
                        titleRange.Merge();

                        worksheet.Cells[rowIndex, colIndex++] = Properties.Resources.StaffNameHeader;
                        worksheet.Cells[rowIndex, colIndex++] = Properties.Resources.StaffTypeHeader;
                        worksheet.Cells[rowIndex, colIndex++] = Properties.Resources.PhonenumberHeader;
                        worksheet.Cells[rowIndex, colIndex++] = Properties.Resources.ConsumerTypeHeader;
                        worksheet.Cells[rowIndex, colIndex++] = Properties.Resources.IssuedetailHeader;
                        worksheet.Cells[rowIndex, colIndex++] = Properties.Resources.IssuedateHeader;

                        // Each item advances rowIndex first, so three items fill rows 3, 4 and 5
                        // and rowIndex ends at 5.
                        foreach (var m in filteredItems)
                        {
                            colIndex = 1;
                            rowIndex++;

                            worksheet.Cells[rowIndex, colIndex++] = m.ActorName;
                            worksheet.Cells[rowIndex, colIndex++] = m.StaffRole;
                            worksheet.Cells[rowIndex, colIndex++] = m.ActorPhoneNumber;
                            worksheet.Cells[rowIndex, colIndex++] = m.Application;
                            worksheet.Cells[rowIndex, colIndex++] = m.StaffOperation;
                            // Entries without a CreateTime get an empty date cell.
                            worksheet.Cells[rowIndex, colIndex++] = m.CreateTime.HasValue ? m.CreateTime.Value.ToShortDateStringInvariant() + " " + m.CreateTime.Value.ToShortTimeStringInvariant() : "";

                            worksheet.Range[worksheet.Cells[rowIndex, 1], worksheet.Cells[rowIndex, 6]].Cells.HorizontalAlignment = XlHAlign.xlHAlignLeft;
                        }

                        // Gives column 3, from the title row to the last data row, the
                        // whole-number format, so phone numbers that Excel holds as numbers show
                        // all their digits.
                        var phoneRange = worksheet.Range[worksheet.Cells[1, 3], worksheet.Cells[rowIndex, 3]];
                        phoneRange.NumberFormat = "0";

                        // colIndex is 7 after the last row, so the bordered block spans column 1
                        // to column 6 and row 1 to the last row, for example A1:F5 for three
                        // items.
                        var range = worksheet.Range[worksheet.Cells[1, 1], worksheet.Cells[rowIndex, colIndex - 1]];
                        range.Borders.LineStyle = XlLineStyle.xlContinuous;

                        app.Visible = false;

                        // SaveCopyAs writes to the chosen path without renaming the open workbook,
                        // and marking it Saved lets Quit close it as unchanged.
                        app.ActiveWorkbook.SaveCopyAs(path);
                        app.ActiveWorkbook.Saved = true;
                    }
                    finally
                    {
                        // Excel quits on a failed export too, without a save prompt, so no hidden
                        // Excel is left running.
                        app.DisplayAlerts = false;
                        app.Quit();
                    }
                });
            }
            catch (Exception exc)
            {
                L.Error(L.T.APP, exc.ToString());

                PopupManagerInstance.ShowMessage(Resources.FailExcel, null, PopupType.INFO, PopupBoxButton.CLOSE);
            }
            finally
            {
                IsBusy = false;
            }
        }

        async void CreateCVS(ObservableCollection<ReportModel> reportList)
        {
            // Builds the view through the UI dispatcher, the thread that owns the bound controls.
            await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // The view wraps a query over reportList sorted newest Created first, so each call
                // yields a new view and Filter has to be attached again.
                CV = CollectionViewSource.GetDefaultView(from o in reportList orderby o.Created descending select o);
                CV.Filter = Filter;
            }));
        }

        /// <summary>
        /// A row is shown only when it falls inside the FilterType date window and, if SearchText
        /// is non-blank, also matches it.
        /// </summary>
        bool Filter(object item)
        {
            bool result = true;
            bool dateResult = false;

            var m = (ReportModel)item;

            var now = DateTime.Now;

            if (FilterType == 0)
            {
                // Same calendar date as now, and a null CreateTime never matches.
                dateResult = m.CreateTime?.Date == now.Date;
            }
            else if (FilterType == 1)
            {
                // Reaches back exactly six days from the current time, so at 10:00 it starts at
                // 10:00 six days earlier, not at midnight; null CreateTime compares false and is
                // excluded.
                dateResult = m.CreateTime >= now.AddDays(-6) && m.CreateTime <= now;
            }
            else if (FilterType == 2)
            {
                // Same rule over thirty days back from the current time, and future timestamps
                // fail the upper bound.
                dateResult = m.CreateTime >= now.AddDays(-30) && m.CreateTime <= now;
            }


            if (string.IsNullOrWhiteSpace(SearchText) == false)
            {
                // Case-insensitive substring match on name or phone after both sides are trimmed,
                // so a search for " ROOM " matches the name "room cleaner".
                result = (m.ActorName != null && m.ActorName.ToLower().Trim().Contains(SearchText.ToLower().Trim()))
                    || (m.ActorPhoneNumber != null && m.ActorPhoneNumber.ToLower().Trim().Contains(SearchText.ToLower().Trim()));
            }

            return result && dateResult;
        }

        /// <summary>
        /// Expects CV to exist, because both branches refresh it without a null check.
        /// </summary>
        void UpdateSerchResult()
        {
            if (string.IsNullOrWhiteSpace(SearchText) == true)
            {
                SearchVisibility = System.Windows.Visibility.Collapsed;
                SearchEmptyVisibility = System.Windows.Visibility.Collapsed;

                CV.Refresh();
            }
            else
            {
                SearchResult = SearchText;

                CV.Refresh();

                // Counting enumerates the filtered view, so the number equals the rows on screen.
                int temp = CV.Cast<ReportModel>().Count();

                SearchResultCount = temp;

                if (SearchResultCount > 0)
                {
                    SearchVisibility = System.Windows.Visibility.Visible;
                    SearchEmptyVisibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    SearchVisibility = System.Windows.Visibility.Collapsed;
                    SearchEmptyVisibility = System.Windows.Visibility.Visible;
                }
            }
        }
    }
}

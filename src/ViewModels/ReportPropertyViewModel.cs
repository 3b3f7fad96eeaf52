/*
 * Loads facility report entries for the current property from the server, shows them in a filtered
 * and sorted WPF collection view, and exports the rows currently visible to an Excel workbook.
 * Refresh fetches the list and passes it to CreateCVS, which builds CV on the dispatcher and
 * attaches Filter. SearchText, FilterType and the search key command then re-run that filter on
 * CV. UpdateSerchResult counts the rows that pass and switches the two search visibility flags.
 * The export reads CV when it runs, so it writes the rows the user sees at that moment, in the
 * view's order.
 */
using GalaSoft.MvvmLight.Command;
using SydeLix.MultiFamily.Models;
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

namespace SydeLix.MultiFamily.ViewModels
{
    public class ReportPropertyViewModel : BaseViewModel
    {
        /// <summary>
        /// Stays null until CreateCVS assigns it, so every member that touches CV has to cope with
        /// a null view or run only after a load.
        /// </summary>
        private System.ComponentModel.ICollectionView _cv;
        public System.ComponentModel.ICollectionView CV
        {
            get => _cv;
            set => Set(ref _cv, value);
        }

        private string _searchText;
        /// <summary>
        /// Setting a new value re-runs Filter on CV and updates the result banner; setting an equal
        /// value does nothing.
        /// </summary>
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                if (_searchText != value)
                {
                    Set(ref _searchText, value);
                    // CV is null-checked here, like FilterType, so setting SearchText before any
                    // load only stores the value.
                    if (CV != null)
                    {
                        CV.Refresh();
                        UpdateSerchResult();
                    }
                }
            }
        }

        /// <summary>
        /// 0 keeps today's items, 1 the last six days, 2 the last thirty. Any other value makes
        /// Filter reject every item. The default of 2 shows the monthly window.
        /// </summary>
        private int _filterType = 2;
        public int FilterType
        {
            get { return _filterType; }
            set
            {
                if (_filterType != value)
                {
                    Set(ref _filterType, value);
                    if (CV != null)
                    {
                        CV.Refresh();
                    }
                }
            }
        }

        private string _SearchResult;
        public string SearchResult
        {
            get { return _SearchResult; }
            set { Set(ref _SearchResult, value); }
        }

        /// <summary>
        /// Counts the rows that pass both the search and the time window, not just the search.
        /// </summary>
        private int _SearchResultCount;
        public int SearchResultCount
        {
            get { return _SearchResultCount; }
            set { Set(ref _SearchResultCount, value); }
        }

        private Visibility _SearchVisibility = Visibility.Collapsed;
        public Visibility SearchVisibility
        {
            get { return _SearchVisibility; }
            set { Set(ref _SearchVisibility, value); }
        }

        private Visibility _SearchEmptyVisibility = Visibility.Collapsed;
        public Visibility SearchEmptyVisibility
        {
            get { return _SearchEmptyVisibility; }
            set { Set(ref _SearchEmptyVisibility, value); }
        }

        /// <summary>
        /// Setting SearchText to null also refreshes the view when CV already exists, so a reset
        /// clears any active search from the list.
        /// </summary>
        public override void InitData()
        {
            base.InitData();
            SearchText = null;
            SearchEmptyVisibility = Visibility.Collapsed;
            SearchVisibility = Visibility.Collapsed;
        }

        public async void Refresh()
        {
            try
            {
                // Clearing CV first empties the view while loading. Until CreateCVS runs, CV stays
                // null, so an export in that gap would throw.
                CV = null;
                IsBusy = true;
                // لود سوابق
                (bool check, List<ReportModel> listItems, string message) = await ServerManager.GetInstance().RequestReport(BindingSvc.CurrentProperty.HotelId, "facility");
                // اگر لود با موفقیت انجام شد
                if (check)
                {
                    // Items are sorted by CreateTime here, but CreateCVS sorts them again by
                    // Created descending, and that second order is what the view shows.
                    ObservableCollection<ReportModel> reportList = listItems.OrderBy(o => o.CreateTime).ToList().ToObservableCollection();
                    // ایجاد نشانگر
                    CreateCVS(reportList);
                    // CreateCVS is not awaited, so these resets and IsBusy = false can run before
                    // the dispatcher assigns CV.
                    SearchEmptyVisibility = Visibility.Collapsed;
                    SearchVisibility = Visibility.Collapsed;
                }
                // نمایش پیغام بروز خطا
                else PopupManagerInstance.ShowError();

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

        private RelayCommand<object> _SearchKeyDownCommand;
        public RelayCommand<object> SearchKeyDownCommand
        {
            // The command is built on first access and then reused.
            get { return _SearchKeyDownCommand ?? (_SearchKeyDownCommand = new RelayCommand<object>(OnExcute_SearchKeyDownCommand)); }
        }
        /// <summary>
        /// Lets the view re-run the filter on a key press without changing SearchText, for example
        /// after the date has rolled over.
        /// </summary>
        private void OnExcute_SearchKeyDownCommand(object param)
        {
            if (CV == null) return;
            CV.Refresh();
            UpdateSerchResult();
        }

        private RelayCommand<object> _ExportExcelCommand;
        public RelayCommand<object> ExportExcelCommand
        {
            get { return _ExportExcelCommand ?? (_ExportExcelCommand = new RelayCommand<object>(OnExcute_ExportExcelCommand)); }
        }
        private async void OnExcute_ExportExcelCommand(object param)
        {
            try
            {
                // لیست فعلی
                List<ReportModel> filteredItems = CV.Cast<ReportModel>().ToList();
                // Casting CV yields only the rows that pass Filter, in the view's sort order, so
                // an empty filtered view exports nothing.
                if (filteredItems.Count <= 0) return;
                // مسیر ذخیره فایل
                string path = string.Empty;
                Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                saveFileDialog.Filter = $"Execl files|*.xls;*.xlsx;*.xlsm";
                // The default name carries today's date, for example report_yyyy_MM_dd.xlsx, and
                // the user can change it in the dialog.
                saveFileDialog.FileName = $"report_{DateTime.Today:yyyy_MM_dd}.xlsx";
                if (saveFileDialog.ShowDialog() == true) path = saveFileDialog.FileName;
                else return;
                // نمایش لودینگ
                IsBusy = true;
                // کار غیر همزمان
                await Task.Factory.StartNew(() =>
                {
                    // اگر اکسل نصب نباشد
                    var excelApp = new Microsoft.Office.Interop.Excel.Application();
                    if (excelApp == null)
                    {
                        PopupManagerInstance.ShowMessage(SydeLix.MultiFamily.Properties.Resources.FailExcel);
                        return;
                    }

                    try
                    {
                        // ایجاد فایل جدید و گرفتن برگه اصلی
                        var wb = excelApp.Workbooks.Add(XlWBATemplate.xlWBATWorksheet);
                        // The workbook is created from a single-worksheet template, so index 1 is
                        // its only sheet.
                        var ws = (Worksheet)wb.Worksheets[1];
                        // Falls back to the sheet's default name when ToSheetName returns null.
                        // The resulting name is also written as the title in cell A1.
                        ws.Name = Commons.Util.ToSheetName(BindingSvc.CurrentProperty.Name) ?? ws.Name;
                        // تنظیم متن و عرض ستون
                        ws.Columns[1].ColumnWidth = 20; // Facility
                        ws.Columns[2].ColumnWidth = 20; // Building
                        ws.Columns[3].ColumnWidth = 50; // Issuedetail
                        ws.Columns[4].ColumnWidth = 20; // Issueby
                        ws.Columns[5].ColumnWidth = 15; // Issuedate

                        // Layout: row 1 holds the title merged across A to E, row 2 the headers,
                        // and data starts at row 3. The post-increment in the range below leaves
                        // row at 2.
                        int row = 1, column = 1;
                        // قرار دادن عنوان در
                        ws.Cells[row, column] = ws.Name;
                        // ادغام و تراز کردن
                        var range = ws.Range[ws.Cells[row, column], ws.Cells[row++, 5]];
                        range.Cells.HorizontalAlignment = XlHAlign.xlHAlignLeft;
                        range.Merge();
                        // قرار دادن عنوان جدول
                        ws.Cells[row, column++] = SydeLix.MultiFamily.Properties.Resources.FacilityHeader;
                        // Each header write advances column, so after the fifth header column is
                        // 6.
                        ws.Cells[row, column++] = SydeLix.MultiFamily.Properties.Resources.BuildingHeader;
                        ws.Cells[row, column++] = SydeLix.MultiFamily.Properties.Resources.IssuedetailHeader;
                        ws.Cells[row, column++] = SydeLix.MultiFamily.Properties.Resources.IssuebyHeader;
                        ws.Cells[row, column++] = SydeLix.MultiFamily.Properties.Resources.IssuedateHeader;
                        // تبدیل رویدادهای قفل به اکسل
                        foreach (var o in filteredItems)
                        {
                            column = 1;
                            // ++row moves to the next data row before writing. With three items,
                            // the data fills rows 3 to 5.
                            ws.Cells[++row, column++] = o.FacilityName;
                            ws.Cells[row, column++] = o.BuildingName;
                            ws.Cells[row, column++] = o.PropertyOperation;
                            ws.Cells[row, column++] = o.ActorName;
                            // Items without a CreateTime get an empty date cell rather than being
                            // skipped.
                            ws.Cells[row, column++] = (o.CreateTime.HasValue) ? $"{o.CreateTime.Value.ToShortDateStringInvariant()} {o.CreateTime.Value.ToShortTimeStringInvariant()}" : "";
                            var rangeRow = ws.Range[ws.Cells[row, 1], ws.Cells[row, 5]];
                            rangeRow.Cells.HorizontalAlignment = XlHAlign.xlHAlignLeft;
                        }
                        // افزودن استایل جدول
                        var rngTable = ws.Range[ws.Cells[1, 1], ws.Cells[row, column - 1]];
                        // After the loop, column is 6, so the border range runs from A1 to column
                        // 5 of the last row. With three items that is A1:E5, which borders the
                        // title, the headers and the data.
                        rngTable.Borders.LineStyle = XlLineStyle.xlContinuous;
                        excelApp.Visible = false;
                        // SaveCopyAs writes the workbook to the chosen path. Marking it saved
                        // stops Excel from treating it as unsaved when it quits.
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
                L.Error(L.T.APP, ex.ToString());
                PopupManagerInstance.ShowMessage(SydeLix.MultiFamily.Properties.Resources.FailExcel);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async void CreateCVS(ObservableCollection<ReportModel> reportList)
        {
            // The view is created and its filter attached on the UI dispatcher, because WPF views
            // are bound to the thread they were created on.
            await System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                // ایجاد نشانگر
                CV = CollectionViewSource.GetDefaultView(reportList.OrderByDescending(o => o.Created));
                // اعمال فیلتر
                CV.Filter = Filter;
            }));
        }

        /// <summary>
        /// Filter Item [search & filter type]
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private bool Filter(object item)
        {
            // isInFilter starts false, so an item is hidden unless one of the time-window branches
            // accepts it.
            bool isInSearch = true; bool isInFilter = false;
            ReportModel hist = (ReportModel)item;
            // بازه زمانی
            DateTime now = DateTime.Now;
            // Comparisons against a null CreateTime are false, so items without a time never pass
            // any window. Weekly and monthly windows are measured in whole 24-hour days back from
            // the current instant, not from midnight. For example, at 15:00 the weekly window
            // starts at 15:00 six days earlier.
            if (FilterType == 0) // Daily Report
                isInFilter = hist.CreateTime?.Date == now.Date;
            else if (FilterType == 1) // Weekly Report
                isInFilter = (hist.CreateTime >= now.AddDays(-6) && hist.CreateTime <= now);
            else if (FilterType == 2) // Monthly Report
                isInFilter = (hist.CreateTime >= now.AddDays(-30) && hist.CreateTime <= now);
            // قفل، کاربر
            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                // Matching ignores case and surrounding spaces, and a null name is treated as
                // empty. For example, the search " Pool " matches the facility "Main POOL".
                var facilityName = (hist.FacilityName ?? "").ToLower().Trim();
                var userName = (hist.ActorName ?? "").ToLower().Trim();
                var searchText = SearchText.ToLower().Trim();
                // A blank search leaves isInSearch true, so only the time window decides.
                isInSearch = (facilityName.Contains(searchText) || userName.Contains(searchText));
            }
            // نتیجه فیلتر
            return isInSearch && isInFilter;
        }

        /// <summary>
        /// The search banner and the empty-result banner are never both visible. With a blank
        /// search, both are hidden.
        /// </summary>
        private void UpdateSerchResult()
        {
            if (string.IsNullOrWhiteSpace(SearchText))
            {
                SearchVisibility = Visibility.Collapsed;
                SearchEmptyVisibility = Visibility.Collapsed;
                CV.Refresh();
            }
            else
            {
                // Stores the search text that produced the current count, for display next to it.
                SearchResult = SearchText;
                // فیلتر
                CV.Refresh();
                // تعداد سوابق
                SearchResultCount = CV.Cast<ReportModel>().Count();
                // A search that matches nothing within the current time window shows the
                // empty-result banner instead of the count.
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
    }
}

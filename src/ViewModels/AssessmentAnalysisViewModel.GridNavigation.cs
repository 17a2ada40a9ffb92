/*
 * Keeps a current cell in an editable assessment grid and moves it by voice or touch, then exposes
 * the bindable state of the analysis screen. The next-row and next-column lookups scan
 * _speechItemsModel.ListGridItems by RowPosition and ColumnPosition and skip cells whose
 * IsEditTemplate is false. GetNextItem adds wrap-around by falling back to the Force helpers,
 * which search the following column or row. Every move goes through SelectNewItem, which updates
 * IsSelected, CurrentSelectedItem, the back-history in PreviousSelectedGridItems, the focused
 * entry and the scroll position, and speaks the new cell while listening. The properties below
 * raise PropertyChanged for bindings, and SelectedDate opens the assessment editor for the chosen
 * day.
 */
using MiroLix.Models;
using MiroLix.Models.AssCombination;
using MiroLix.Models.Base;
using MiroLix.Models.Order;
using MiroLix.Models.Speech.Enum;
using MiroLix.Models.Speech.Settings;
using MiroLix.Views;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using Microsoft.AppCenter.Crashes;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Mopups.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;

namespace MiroLix.ViewModels
{
    public partial class AssessmentAnalysisViewModel : NotifyModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Returns the next editable cell, or null when none is left. Vertical mode first looks
        /// further down the same column, then moves on to the first editable cell of a later
        /// column. Horizontal mode looks further right in the same row, then moves on to a later
        /// row. Example: in vertical mode with the last editable cell of column 2 selected and
        /// columns up to 4, the search continues from the top of column 3. Exceptions are logged
        /// and give null.
        /// </summary>
        private SpeechItemsAndBc GetNextItem(bool isNextCommandVerticalOrientation, SpeechItemsAndBc item)
        {
            SpeechItemsAndBc itemResult = null;
            try
            {
                if (isNextCommandVerticalOrientation)
                {
                    itemResult = GetNextRowItem(item);
                    if (itemResult == null)
                    {
                        // The vertical bound is the highest ColumnPosition in the grid, even
                        // though the variable is named maxRow; wrapping only continues while a
                        // column to the right exists.
                        int maxRow = _speechItemsModel.ListGridItems.Max(l => l.ItemBc.ColumnPosition);
                        var actualColumn = item.ItemBc.ColumnPosition;
                        if (actualColumn < maxRow)
                        {
                            itemResult = ForceGetNextRowItemFromColumn(_speechItemsModel.ListGridItems, actualColumn + 1);
                        }
                    }
                }
                else
                {
                    itemResult = GetNextColumnItem(item);
                    if (itemResult == null)
                    {
                        // The horizontal bound is the highest RowPosition, so wrapping stops after
                        // the bottom row.
                        int maxRow = _speechItemsModel.ListGridItems.Max(l => l.ItemBc.RowPosition);
                        var actualRow = item.ItemBc.RowPosition;
                        if (actualRow < maxRow)
                        {
                            itemResult = ForceGetNextColumnItemFromRow(_speechItemsModel.ListGridItems, actualRow + 1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Console.WriteLine(ex);
            }
            return itemResult;
        }

        /// <summary>
        /// Speaks the current cell with a row caption taken from the row-header label at index
        /// RowPosition in allRowGrid.Children. The caption is the text between the first and second
        /// '-': "3-North-A" yields "North". If the text has no second '-', Substring throws, and
        /// the exception is caught and logged with nothing spoken. A child that is not a Label
        /// leaves the caption empty.
        /// </summary>
        private async void GoActionWhereAmI()
        {
            try
            {
                var lblElem = allRowGrid.Children[_speechItemsModel.CurrentSelectedItem.ItemBc.RowPosition] as Label;
                string rowName = "";
                if (lblElem != null)
                {
                    var text = lblElem.Text.Substring(lblElem.Text.IndexOf("-") + 1);
                    rowName = text.Substring(0, text.IndexOf("-"));
                }
                await _speechRecognitionManager.SpeechCurrentPositionItem(_speechItemsModel.CurrentSelectedItem, rowName);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Steps back through selection history as a stack. The last entry is removed before it is
        /// selected, and false is passed so the cell being left is not pushed again. Without that
        /// flag, two back steps would keep swapping between the same two cells.
        /// </summary>
        private void GoActionPrevious()
        {
            try
            {
                var item = _speechItemsModel.PreviousSelectedGridItems.LastOrDefault();
                if (item != null)
                {
                    _speechItemsModel.PreviousSelectedGridItems.Remove(item);
                    SelectNewItem(item, false);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Moves down within the current column only, with no wrap; at the last editable cell
        /// nothing changes. The item being left is recorded in history.
        /// </summary>
        private void GoActionNextRow()
        {
            try
            {
                var item = GetNextRowItem(_speechItemsModel.CurrentSelectedItem);
                if (item != null)
                {
                    SelectNewItem(item, true);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Moves right within the current row only, with no wrap; at the last editable cell of the
        /// row the selection stays put.
        /// </summary>
        private void GoActionNextColumn()
        {
            try
            {
                var item = GetNextColumnItem(_speechItemsModel.CurrentSelectedItem);
                if (item != null)
                {
                    SelectNewItem(item, true);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Filters the current row, sorts it by column and returns the first editable cell strictly
        /// to the right. A null current item, or no such cell, gives null.
        /// </summary>
        private SpeechItemsAndBc GetNextColumnItem(SpeechItemsAndBc currentSelectedItem)
        {
            SpeechItemsAndBc itemResult = null;
            if (currentSelectedItem != null)
            {
                itemResult = _speechItemsModel.ListGridItems.Where(l => l.ItemBc.RowPosition == currentSelectedItem.ItemBc.RowPosition).OrderBy(l => l.ItemBc.ColumnPosition).Where(i => (i.IsEditTemplate) && (i.ItemBc.ColumnPosition > currentSelectedItem.ItemBc.ColumnPosition)).FirstOrDefault();
            }
            return itemResult;
        }

        /// <summary>
        /// Returns the first editable cell in the given row. If there is none, it recurses into
        /// row+1 until it passes the highest RowPosition, so rows with no editable cells are
        /// skipped. Max throws on an empty list, and GetNextItem catches that.
        /// </summary>
        private SpeechItemsAndBc ForceGetNextColumnItemFromRow(List<SpeechItemsAndBc> listGridItems, int row)
        {
            SpeechItemsAndBc itemResult = null;
            itemResult = listGridItems.Where(l => l.ItemBc.RowPosition == row).OrderBy(l => l.ItemBc.RowPosition).Where(i => i.IsEditTemplate).FirstOrDefault();

            // The recursion bound is recomputed on every call. Each call raises row by one, so the
            // depth is at most the number of rows left.
            int maxRow = listGridItems.Max(l => l.ItemBc.RowPosition);
            if (itemResult == null && row < maxRow)
            {
                itemResult = ForceGetNextColumnItemFromRow(_speechItemsModel.ListGridItems, row + 1);
            }
            return itemResult;
        }

        /// <summary>
        /// Mirror of GetNextColumnItem for columns: it takes the first editable cell strictly below
        /// the current one in the same column, ordered by RowPosition.
        /// </summary>
        private SpeechItemsAndBc GetNextRowItem(SpeechItemsAndBc currentSelectedItem)
        {
            SpeechItemsAndBc itemResult = null;
            if (currentSelectedItem != null)
            {
                itemResult = _speechItemsModel.ListGridItems.Where(l => l.ItemBc.ColumnPosition == currentSelectedItem.ItemBc.ColumnPosition).OrderBy(l => l.ItemBc.RowPosition).Where(i => (i.IsEditTemplate) && (i.ItemBc.RowPosition > currentSelectedItem.ItemBc.RowPosition)).FirstOrDefault();
            }
            return itemResult;
        }

        /// <summary>
        /// Returns the topmost editable cell of the given column, recursing rightward through
        /// columns with no editable cells until the highest ColumnPosition is passed.
        /// </summary>
        private SpeechItemsAndBc ForceGetNextRowItemFromColumn(List<SpeechItemsAndBc> listGridItems, int column)
        {
            SpeechItemsAndBc itemResult = null;
            itemResult = listGridItems.Where(l => l.ItemBc.ColumnPosition == column).OrderBy(l => l.ItemBc.RowPosition).Where(i => i.IsEditTemplate).FirstOrDefault();

            int maxColumn = listGridItems.Max(l => l.ItemBc.ColumnPosition);
            if (itemResult == null && column < maxColumn)
            {
                itemResult = ForceGetNextRowItemFromColumn(_speechItemsModel.ListGridItems, column + 1);
            }
            return itemResult;
        }

        /// <summary>
        /// Makes newSelectedItem the single selected cell and the current one. It is async void, so
        /// callers return before any speech finishes, and errors are only logged. A null argument
        /// does nothing, which is what a failed lookup in SelectGridEntry relies on.
        /// </summary>
        private async void SelectNewItem(SpeechItemsAndBc newSelectedItem, bool addNewItemToPreviousList = true)
        {
            try
            {
                if(newSelectedItem != null)
                {
                    // Clears every flag first so at most one cell shows as selected, whatever was
                    // marked before.
                    foreach (var item in _speechItemsModel.ListGridItems)
                    {
                        item.ItemBc.IsSelected = false;
                    }
                    // History is pushed only when a cell was already current and the caller asked
                    // for it. The first selection, and back steps from GoActionPrevious, add
                    // nothing.
                    if (_speechItemsModel.CurrentSelectedItem != null & addNewItemToPreviousList)
                    {
                        _speechItemsModel.PreviousSelectedGridItems.Add(_speechItemsModel.CurrentSelectedItem);
                    }

                    newSelectedItem.ItemBc.IsSelected = true;
                    _speechItemsModel.CurrentSelectedItem = newSelectedItem;

                    // The focused entry is assigned on the UI thread because it refers to a view.
                    // The assignment is queued, so it may run after the scroll request below is
                    // issued.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        entrySel = newSelectedItem.EntryItem;
                    });
                    ScrollToCurrentItem(newSelectedItem);

                    // Speech only runs while recognition is in the Listening state, so a touch
                    // selection made while idle stays silent.
                    if (SpeechStatus == SpeechStatusTypeEnum.Listening)
                    {
                        await _speechRecognitionManager.TrySpeechCurrentPositionItem(_speechItemsModel.CurrentSelectedItem);
                    }
                }

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Scrolls _dataScrollView so the selected entry is near the top-left with some context.
        /// The grid cell is turned into offsets of 100 units per column and 40 per row. oldFila and
        /// oldColum hold the last cell scrolled to, so re-selecting the same cell does not scroll
        /// again.
        /// </summary>
        private void ScrollToCurrentItem(SpeechItemsAndBc newSelectedItem)
        {
            int column;
            int fila;
            try
            {
                fila = allPlotTrainGrid.GetRow(newSelectedItem.EntryItem);
                column = allPlotTrainGrid.GetColumn(newSelectedItem.EntryItem);
                if (oldFila == fila && oldColum == column)
                {
                    return;
                }
                oldFila = fila;
                oldColum = column;
                // Row adjustment keeps earlier rows visible above the cell: row 7 becomes 4 (y
                // 160), row 4 and row 3 both become 1 (y 40), row 2 becomes 0, and rows 1 and 0
                // become 0.
                if (fila > 4)
                    fila = fila - 3;
                else
                    if (fila > 3)
                    fila = fila - 2;
                else
                       if (fila > 1)
                    fila = fila - 2;
                else if (fila == 1)
                    fila = fila - 1;
                // Column adjustment keeps one earlier column visible: column 3 becomes 2 (x 200),
                // and columns 1 and 0 become 0.
                if (column > 1)
                    column = column - 1;
                else if (column == 1)
                    column = column - 1;

                // Scrolling is queued on the UI thread with animation. The null-conditional skips
                // it when the scroll view has not been assigned.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    _dataScrollView?.ScrollToAsync(column * 100, fila * 40, true);
                });
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Entry point for a tapped grid entry. The entry's BindingContext must be the
        /// SpeechGridModel of a grid item, matched by reference against ItemBc. Any other context
        /// is ignored. An unmatched model gives null, which SelectNewItem ignores. The tapped cell
        /// is added to history like any move.
        /// </summary>
        public void SelectGridEntry(MyEntry entrySel)
        {
            try
            {
                var bindingContext = entrySel.BindingContext;
                if(bindingContext is SpeechGridModel newSelectedItem)
                {
                    var item = _speechItemsModel.ListGridItems.FirstOrDefault(bc => bc.ItemBc == newSelectedItem);
                    SelectNewItem(item);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Console.WriteLine(ex);
            }

        }

        /// <summary>
        /// Unlike most properties here, the setter notifies on every assignment, even when the
        /// value is unchanged.
        /// </summary>
        public AssCombinationSelectorModel AssCombinationSelectorData
        {
            get { return _assCombinationSelectorData; }
            set { _assCombinationSelectorData = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AssCombinationSelectorData"));
            }
        }

        /// <summary>
        /// Raises its change through the base OnPropertyChanged rather than invoking
        /// PropertyChanged directly.
        /// </summary>
        public AnalysisOrderModel AnalysisOrderData
        {
            get { return _analysisOrderData; }
            set { _analysisOrderData = value; 
                OnPropertyChanged("AnalysisOrderData");
            }
        }

        public System.DateTime MonthYear
        {
            get => _monthYear;
            set
            {
                if (_monthYear != value)
                {
                    _monthYear = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MonthYear"));
                }
            }
        }

        public bool VisibleKey
        {
            get => visibleKey;
            set
            {
                if (visibleKey != value)
                {
                    visibleKey = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("VisibleKey"));
                }
            }
        }

        public int Month
        {
            get => _month;
            set
            {
                if (_month != value)
                {
                    _month = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Month"));
                }
            }
        }

        public int Year
        {
            get => _year;
            set
            {
                if (_year != value)
                {
                    _year = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Year"));
                }
            }
        }

        public bool IsWaiting
        {
            get => isWaiting;
            set
            {
                if (isWaiting != value)
                {
                    isWaiting = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsWaiting"));
                }
            }
        }
 
        public bool IsWaiting2
        {
            get => isWaiting2;
            set
            {
                if (isWaiting2 != value)
                {
                    isWaiting2 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsWaiting2"));
                }
            }
        }

        public bool IsVisibleAccept
        {
            get => isVisibleAccept;
            set
            {
                if (isVisibleAccept != value)
                {
                    isVisibleAccept = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsVisibleAccept"));
                }
            }
        }

        public string ColorOrderComb
        {
            get => colorOrderComb;
            set
            {
                if (colorOrderComb != value)
                {
                    colorOrderComb = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ColorOrderComb"));
                }
            }
        }

        public string ColorOrderAss
        {
            get => colorOrderAss;
            set
            {
                if (colorOrderAss != value)
                {
                    colorOrderAss = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ColorOrderAss"));
                }
            }
        }

        public List<Assesment> ListAssessDateaSel 
        {
            get => listAssessDateaSel;
            set
            {
                if (listAssessDateaSel != value)
                {
                    listAssessDateaSel = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ListAssessDateaSel"));
                }
            }
        }

        public List<TrialAssessmentsViewModel.AssessmentSel> ListAssDay
        {
            get => lAssDay;
            set
            {
                if (lAssDay != value)
                {
                    lAssDay = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ListAssDay"));
                }
            }
        }

        /// <summary>
        /// MensSavedTrue and MensSavedFalse are kept as opposites. Each setter writes its own field
        /// before setting the other, so the nested call back into this setter finds the value
        /// unchanged and stops, which prevents endless recursion. The opposite property's
        /// notification is raised twice: once inside its own setter and once here.
        /// </summary>
        public bool MensSavedTrue
        {
            get => mensSavedTrue;
            set
            {
                if (mensSavedTrue != value)
                {
                    mensSavedTrue = value;

                    if (mensSavedTrue)
                    {
                        MensSavedFalse = false;
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MensSavedFalse"));
                    }
                    else
                    {
                        MensSavedFalse = true;
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MensSavedFalse"));
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MensSavedTrue"));
                }
            }
        }

        /// <summary>
        /// Mirror of MensSavedTrue; setting either one settles both fields and notifies both names.
        /// </summary>
        public bool MensSavedFalse
        {
            get => mensSavedFalse;
            set
            {
                if (mensSavedFalse != value)
                {
                    mensSavedFalse = value;

                    if (mensSavedFalse)
                    {
                        MensSavedTrue = false;
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MensSavedTrue"));
                    }
                    else
                    {
                        MensSavedTrue = true;
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MensSavedTrue"));
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MensSavedFalse"));
                }
            }
        }

        /// <summary>
        /// IsOrderAssess and IsOrderCombi form an exclusive pair using the same field-first guard
        /// as the MensSaved pair, so exactly one of them is true after any set.
        /// </summary>
        public bool IsOrderAssess
        {
            get => isOrderAssess;
            set
            {
                if (isOrderAssess != value)
                {
                    isOrderAssess = value;

                    if (isOrderAssess)
                    {
                        IsOrderCombi = false;
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsOrderCombi"));
                    }
                    else
                    {
                        IsOrderCombi = true;
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsOrderCombi"));
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsOrderAssess"));
                }
            }
        }

        /// <summary>
        /// Setting IsOrderCombi to false turns IsOrderAssess on, and the reverse also holds.
        /// </summary>
        public bool IsOrderCombi
        {
            get => isOrderCombi;
            set
            {
                if (isOrderCombi != value)
                {
                    isOrderCombi = value;

                    if (isOrderCombi)
                    {
                        IsOrderAssess = false;
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsOrderAssess"));
                    }
                    else
                    {
                        IsOrderAssess = true;
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsOrderAssess"));
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsOrderCombi"));
                }
            }
        }

        /// <summary>
        /// Setting a date does nothing unless Assesments is loaded. Otherwise it stores the date,
        /// replaces ListAssDay with a fresh list, and collects unselected wrappers for each
        /// assessment whose EvDate equals the date, but only when bInit is true. One match opens
        /// its editor directly; two or more open the selection popup; none does nothing. Both calls
        /// start without being awaited.
        /// </summary>
        public DateTime? SelectedDate
        {
            get
            {
                return _selectedDate;
            }
            set
            {
                if (Assesments != null)
                {
                    _selectedDate = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SelectedDate"));
                    // The new list goes through the ListAssDay setter, so bindings are told, but
                    // the Add calls below go to the lAssDay field and raise no further
                    // notification.
                    ListAssDay = new List<TrialAssessmentsViewModel.AssessmentSel>();

                    foreach (Assesment assess in Assesments)
                    {
                        // Equals compares the date value with the nullable argument, so
                        // assessments dated with a different time of day on the same date do not
                        // match.
                        if (assess.EvDate.Equals(value) && bInit)
                        {
                            var lassSel = new TrialAssessmentsViewModel.AssessmentSel();
                            lassSel.Assessment = assess;
                            lassSel.EvNumber = assess.EvNumber;
                            lassSel.Select = false;
                            lAssDay.Add(lassSel);
                        }
                    }

                    if (lAssDay != null && lAssDay.Count > 0)
                    {
                        if (lAssDay.Count == 1)
                            GoEditAssAnalysis(lAssDay[0].Assessment);
                        else
                            SelectAssessmentView();
                    }

                }

            }


        }

        /// <summary>
        /// Shows PopupSelectAss with animation so the user can choose among several assessments for
        /// the same date.
        /// </summary>
        async Task SelectAssessmentView()
        {
            await MopupService.Instance.PushAsync(new PopupSelectAss(), true);
        }

        /// <summary>
        /// Called from the popup's accept action. It opens an editor for each ticked assessment in
        /// list order, one after another, then closes the popup.
        /// </summary>
        public async Task GoButAcceptSelAss()
        {
            foreach (var itemA in ListAssDay)
            {
                if (itemA.Select)
                    await GoEditAssAnalysis(itemA.Assessment);
            }
            await TryPopAsyncMopupService();
        }

        /// <summary>
        /// Guards the pop so an empty popup stack is never popped, for instance if the popup was
        /// already dismissed.
        /// </summary>
        private async Task TryPopAsyncMopupService()
        {
            if (MopupService.Instance.PopupStack.Any())
            {
                await MopupService.Instance.PopAsync();
            }
        }

        /// <summary>
        /// Assigns a new EditAssessmentAnalysisViewModel for this assessment and the current Trial
        /// to the shared MainViewModel, then pushes EditAssessmentAnalysisPage. Both steps are
        /// queued on the UI thread in that order, so the returned Task completes before navigation
        /// happens.
        /// </summary>
        async Task GoEditAssAnalysis(Assesment assess)
        {
            var mainViewModel = MainViewModel.GetInstance();
            MainThread.BeginInvokeOnMainThread(() =>
            {
                mainViewModel.EditAssessmentAnalysis = new EditAssessmentAnalysisViewModel(assess, Trial);
                Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.PushAsync(new EditAssessmentAnalysisPage());
            });
        }


        public Trial Trial
        {
            get => trial;
            set
            {
                if (trial != value)
                {
                    trial = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Trial"));
                }
            }
        }

        public string IconSumAve
        {
            get { return _iconSumAve; }
            set
            {
                if (_iconSumAve != value)
                {
                    _iconSumAve = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IconSumAve"));
                }
            }

        }

        public string IconEditVal
        {
            get { return _iconEditVal; }
            set
            {
                if (_iconEditVal != value)
                {
                    _iconEditVal = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IconEditVal"));
                }
            }

        }

        public string IconOrdList
        {
            get { return _iconOrdList; }
            set
            {
                if (_iconOrdList != value)
                {
                    _iconOrdList = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IconOrdList"));
                }
            }

        }

        public string IconCamera
        {
            get { return _iconCamera; }
            set
            {
                if (_iconCamera != value)
                {
                    _iconCamera = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IconCamera"));
                }
            }

        }
        /// <summary>
        /// Derived from ShowSpeechInfo and has no setter. Bindings learn of changes only if a
        /// notification for this name is raised elsewhere.
        /// </summary>
        public bool IsSelectOrder
        {
            get { return !ShowSpeechInfo; }
        }

        public bool VisibleTable
        {
            get => _visibleTable;
            set
            {
                if (_visibleTable != value)
                {
                    _visibleTable = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("VisibleTable"));
                }
            }
        }

        public string TextPST
        {
            get => _textPST;
            set
            {
                if (_textPST != value)
                {
                    _textPST = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TextPST"));
                }
            }
        }

        public int WidthTable
        {
            get => _widthTable;
            set
            {
                if (_widthTable != value)
                {
                    _widthTable = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("WidthTable"));
                }
            }
        }

        public bool VisibleCalendar
        {
            get => _visibleCalendar;
            set
            {
                if (_visibleCalendar != value)
                {
                    _visibleCalendar = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("VisibleCalendar"));
                }
            }
        }

        public bool IsRunning
        {
            get => isRunning;
            set
            {
                if (isRunning != value)
                {
                    isRunning = value;

                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsRunning"));
                }
            }
        }

        public List<Assesment> Assesments
        {
            get => assesments;
            set
            {
                if (assesments != value)
                {
                    assesments = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Assesments"));
                }
            }
        }

        /// <summary>
        /// Commands bound by the view. Only ViewMens is get-only, so it can only be assigned in a
        /// constructor.
        /// </summary>
        public ICommand comEditVal { get; set; }
        public ICommand comSumAve { get; set; }
        public ICommand commOrderList { get; set; }
        public ICommand GoCamera { get; set; }
        public ICommand ViewMens { get; }
        public ICommand ComGoInit { get; set; }
    }
}

/*
 * Walks the user through sample images flagged with errors, one at a time, so each can get a
 * replacement photo that is saved to the sample. Init wraps each CheckFileExistModel in a
 * FixImageModel, fills the list and selects the first entry. Every change of selection recomputes
 * the 1-based CurrentPosition, which is shown against TotalImages. The previous and next commands
 * move the selection by one within the list's bounds. Accept saves the picked path and advances,
 * while cancel only advances; on the last item either one shows a completion alert and navigates
 * back.
 */
using MiroLix.Common;
using MiroLix.Common.Services;
using MiroLix.Models.Base;
using MiroLix.Models.CheckFile;
using Microsoft.AppCenter.Crashes;
using Microsoft.Maui;
using Microsoft.Maui.Media;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace MiroLix.ViewModels.FixImages;
public class FixImagesViewModel : NotifyModel
{
    /// <summary>
    /// Starts as an empty collection rather than null, so SetElementPosition can run before Init.
    /// </summary>
    private ObservableCollection<FixImageModel> _fixImageList = new ObservableCollection<FixImageModel>();
    private ICommand? _goBackCommand;
    private ICommand? _cancelNewImageCommand;
    private ICommand? _acceptNewImageCommand;
    /// <summary>
    /// 1-based index of the selected item, or 0 when nothing is selected or the item is not in the
    /// list.
    /// </summary>
    private int _currentPosition;
    private int _totalImages;
    private FixImageModel? _fixImageListSelected;
    private ICommand? _selectPhotoCommand;
    private ICommand? _goPreviousCommand;
    private ICommand? _goNextCommand;

    public FixImagesViewModel()
    {
    }

    public int CurrentPosition
    {
        get => this._currentPosition;
        set
        {
            this._currentPosition = value;
            this.OnPropertyChanged(nameof(CurrentPosition));
        }
    }

    public int TotalImages
    {
        get => this._totalImages;
        set
        {
            this._totalImages = value;
            this.OnPropertyChanged(nameof(TotalImages));
        }
    }
    public ObservableCollection<FixImageModel> FixImageList
    {
        get => this._fixImageList;
        set
        {
            this._fixImageList = value;
            this.OnPropertyChanged(nameof(FixImageList));
        }
    }

    public FixImageModel? FixImageListSelected
    {
        get => this._fixImageListSelected;
        set
        {
            this._fixImageListSelected = value;
            this.OnPropertyChanged(nameof(FixImageListSelected));
            // Navigation only has to set this property, because every assignment here keeps
            // CurrentPosition in step.
            SetElementPosition();
        }
    }

    /// <summary>
    /// Each command is created on first access and then cached in its backing field, so bindings
    /// always get the same instance.
    /// </summary>
    public ICommand GoBackCommand => this._goBackCommand ?? (this._goBackCommand = new Command(this.GoBackCommandExecute));
    public ICommand CancelNewImageCommand => this._cancelNewImageCommand ?? (this._cancelNewImageCommand = new Command(this.CancelNewImageCommandExecute));
    public ICommand AcceptNewImageCommand => this._acceptNewImageCommand ?? (this._acceptNewImageCommand = new Command(this.AcceptNewImageCommandExecute));
    public ICommand SelectPhotoCommand => this._selectPhotoCommand ?? (this._selectPhotoCommand = new Command(this.SelectPhotoCommandExecute));
    public ICommand GoPreviousCommand => this._goPreviousCommand ?? (this._goPreviousCommand = new Command(this.GoPreviousCommandExecute));
    public ICommand GoNextCommand => this._goNextCommand ?? (this._goNextCommand = new Command(this.GoNextCommandExecute));

    /// <summary>
    /// Replaces the whole collection and raises one change notification. TotalImages is set before
    /// the first item is selected, so with three samples the counter reads 1 of 3; with an empty
    /// input the selection is null and the position is 0.
    /// </summary>
    public void Init(List<CheckFileExistModel> sampleImagesWithError)
    {
        List<FixImageModel> fixImagesList = new List<FixImageModel>();
        foreach (var sample in sampleImagesWithError)
            fixImagesList.Add(new FixImageModel { CheckFileExistData = sample });

        FixImageList = new ObservableCollection<FixImageModel>(fixImagesList);
        TotalImages = FixImageList.Count;
        SelectFirstElement(FixImageList);
    }

    private void SelectFirstElement(ObservableCollection<FixImageModel> fixImageList)
    {
        this.FixImageListSelected = fixImageList.FirstOrDefault();
    }

    private void SetElementPosition()
    {
        int index = 0;
        // Contains is false for a null selection. Example: selecting the third of five items gives
        // 2 + 1 = 3.
        if (FixImageList.Contains(FixImageListSelected!))
        {
            index = FixImageList.IndexOf(FixImageListSelected!) + 1;
        }
        CurrentPosition = index;
    }

    private async void SelectPhotoCommandExecute()
    {
        try
        {
            // The warning is awaited, so the picker opens only after the user dismisses it.
            await Application.Current!.MainPage!.DisplayAlert("Select image", "If you select an image from the gallery this image may not be available in the future, be sure to upload images soon.", "Accept");
            var files = await MediaPicker.Default.PickPhotoAsync(null);
            // PickPhotoAsync returns null when the user cancels the picker; in that case nothing
            // changes.
            if(files != null)
            {
                string imagePath = files.FullPath;
                // Only records the candidate path on the current item; nothing is persisted until
                // the accept command runs.
                FixImageListSelected!.CheckFileExistData!.NewFilePath = imagePath;
                
            }
        }
        catch (Exception ex)
        {
            // Reached when the alert, the picker or the assignment throws, including when there is
            // no selection.
            await Application.Current!.MainPage!.CustomDisplayAlert("Error", "Error selecting image", "Accept");
            Crashes.TrackError(ex);
        }
    }

    private void GoPreviousCommandExecute()
    {
        try
        {
            if (FixImageList.Contains(FixImageListSelected!))
            {
                int index = FixImageList.IndexOf(FixImageListSelected!);
                index--;
                // On the first item the index becomes -1, so the selection stays where it is.
                if (index >= 0)
                {
                    var fixImageModel = FixImageList.ElementAt(index);
                    FixImageListSelected = fixImageModel;
                }
            }
        }
        catch(Exception ex)
        {
            Crashes.TrackError(ex);
        } 
    }

    private async void GoNextCommandExecute()
    {
        // The result is discarded, so on the last item the next command does nothing.
        TryGoNext();
    }

    /// <summary>
    /// Returns true only when the selection actually moved. It returns false on the last item, when
    /// the selection is not in the list, or after a caught exception; callers read false as meaning
    /// no images remain.
    /// </summary>
    private bool TryGoNext()
    {
        bool success = false;
        try
        {
            if (FixImageList.Contains(FixImageListSelected!))
            {
                int index = FixImageList.IndexOf(FixImageListSelected!);
                index++;
                if (index < FixImageList.Count)
                {
                    var fixImageModel = FixImageList.ElementAt(index);
                    FixImageListSelected = fixImageModel;
                    success = true;
                }
            }
        }
        catch (Exception ex)
        {
            Crashes.TrackError(ex);
        }
        return success;
    }

    private async void AcceptNewImageCommandExecute()
    {
        try
        {
            // Update image local in DB
            if (!string.IsNullOrEmpty(FixImageListSelected!.CheckFileExistData!.NewFilePath))
            {
                // The full-size and low-resolution local paths are both pointed at the same picked
                // file.
                FixImageListSelected.CheckFileExistData.CurrentSample!.ImageLocal = FixImageListSelected!.CheckFileExistData.NewFilePath;
                FixImageListSelected.CheckFileExistData.CurrentSample.ImageLocalLow = FixImageListSelected!.CheckFileExistData.NewFilePath;

                await DataService.Instance.UpdateSampleImageLocal(FixImageListSelected!.CheckFileExistData!.CurrentSample!);
                await Application.Current!.MainPage!.DisplayAlert("Image updated", "Sample image has been updated", "Accept");
                // The item is saved before advancing; when it was the last one, the completion
                // alert is shown and the page is left.
                if (!TryGoNext())
                {
                    await Application.Current!.MainPage!.DisplayAlert("Images updated", "All images have been updated", "Accept");
                    
                    GoBackCommandExecute();
                }
            }
            
        }
        catch (Exception ex)
        {
            Crashes.TrackError(ex);
            await Application.Current!.MainPage!.DisplayAlert("Error", "An error occurred while updating the image", "Accept");
        }
    }
    /// <summary>
    /// Skips the current image without saving anything, then advances in the same way as accept.
    /// </summary>
    private async void CancelNewImageCommandExecute()
    {
        if (!TryGoNext())
        {
            await Application.Current!.MainPage!.DisplayAlert("Images updated", "All images have been updated", "Accept");
            GoBackCommandExecute();
        }
    }
    /// <summary>
    /// Awaits AddDataCarosuel on the assessment being edited, then pops this page without
    /// animation.
    /// </summary>
    private async void GoBackCommandExecute()
    {
        await MainViewModel.GetInstance().EditAssessment!.AddDataCarosuel();
        await Application.Current!.MainPage!.Navigation.PopAsync(false);
    }
}

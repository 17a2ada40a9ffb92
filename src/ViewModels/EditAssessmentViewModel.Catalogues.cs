/*
 * Fetches the lookup lists the assessment editor uses from REST endpoints through
 * _restClientService: rating types, evaluation methods, classes, photo types and part-rated codes.
 * Each loader builds a query string from the view model's current selections, reads the reply's
 * entity and returns its list, or null on failure. The selections make the calls order-dependent.
 * The evaluation-method and class lists filter on IdRatingType, and the part-rated codes filter on
 * IdPhotoTypes, so those values must be set before the matching loader runs. On any exception a
 * loader shows an alert, writes the error to the console, reports it to App Center and returns
 * null, so callers must handle null.
 */
using System.ComponentModel;
using MiroLix.Models;
using Microsoft.AppCenter.Crashes;
using Microsoft.Maui.Controls;
using MiroLix.Interfaces.Rest;

namespace MiroLix.ViewModels;

public partial class EditAssessmentViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Only the organism code filters this list. The rating type chosen from it is what the method
    /// and class loaders later send as IdRatingType.
    /// </summary>
    private async Task<List<RatingTypeValue>?> LoadRatingTypesFromAPI()
    {
        try
        {
            var stringurl = "/info/rating_types/";
            stringurl = stringurl + "?organism_code=" + IdOrganismoCode;
            // If the reply has no entity, the cast below yields null and reading Rating_types
            // throws. The catch then turns that into an alert and a null result.
            var entity = (await _restClientService.GetAsync<RatingTypeResponse>(stringurl)).Entity;
            var r = new Response()
            {
                IsSuccess = true,
                Result = entity
            };
            if (!r.IsSuccess)
            {
                await Application.Current.MainPage.DisplayAlert("Error", r.Message, "Accept");
                return null;
            }
            else
            {
                var RatingTypeResponse = (RatingTypeResponse)r.Result;
                var RatingType = RatingTypeResponse.Rating_types;
                return RatingType;
            }
        }
        catch (Exception ex)
        {
            // Errors are shown and swallowed rather than rethrown, so the caller sees only a null
            // list and cannot tell which step failed.
            await Application.Current.MainPage.DisplayAlert("Error read rating type", "Try again later", "Accept");
            Console.WriteLine(ex.ToString());
            Console.Write(ex.StackTrace);
            // TrackError reports the handled exception to App Center without ending the app, so
            // the crash log keeps a record even though the user only sees the alert.
            Crashes.TrackError(ex);
            return null;
        }
    }

    private async Task<List<EvaluationMethodTypes>?> LoadCalcMethodFromAPI()
    {
        try
        {
            var stringurl = "/info/eval_method_types/";
            // With an organism code of 7 and a rating type of 2, the path becomes
            // /info/eval_method_types/?organism_code=7&rating_type=2. Both values are concatenated
            // as they stand.
            stringurl = stringurl + "?organism_code=" + IdOrganismoCode + "&rating_type=" + IdRatingType;
            var entity = (await _restClientService.GetAsync<EvaluationMethodTypeResponse>(stringurl)).Entity;
            var r = new Response()
            {
                IsSuccess = true,
                Result = entity
            };
            if (!r.IsSuccess)
            {
                await Application.Current.MainPage.DisplayAlert("Error", r.Message, "Accept");
                return null;
            }
            else
            {
                var evaluationMethodTypeResponse = (EvaluationMethodTypeResponse)r.Result;
                var list = evaluationMethodTypeResponse.Evaluation_method_types;
                return list;
            }
        }
        catch (Exception ex)
        {
            await Application.Current.MainPage.DisplayAlert("Error read Evaluation Method Type", "Try again later",
                "Accept");
            Console.WriteLine(ex.ToString());
            Console.Write(ex.StackTrace);
            Crashes.TrackError(ex);
            return null;
        }
    }

    private async Task<List<EvaluationMethodTypes>?> LoadClassFromAPI()
    {
        try
        {
            var stringurl = "/info/class/";
            stringurl = stringurl + "?organism_code=" + IdOrganismoCode + "&rating_type=" + IdRatingType;
            // The class endpoint's reply is read with the same response type as the evaluation
            // methods, so the class list comes from its Evaluation_method_types property and
            // shares that element type.
            var entity = (await _restClientService.GetAsync<EvaluationMethodTypeResponse>(stringurl)).Entity;
            var r = new Response()
            {
                IsSuccess = true,
                Result = entity
            };
            if (!r.IsSuccess)
            {
                await Application.Current.MainPage.DisplayAlert("Error", r.Message, "Accept");
                return null;
            }
            else
            {
                var evaluationMethodTypeResponse = (EvaluationMethodTypeResponse)r.Result;
                var list = evaluationMethodTypeResponse.Evaluation_method_types;
                return list;
            }
        }
        catch (Exception ex)
        {
            await Application.Current.MainPage.DisplayAlert("Error read Class", "Try again later",
                "Accept");
            Console.WriteLine(ex.ToString());
            Console.Write(ex.StackTrace);
            Crashes.TrackError(ex);
            return null;
        }
    }

    private async Task<List<PhotoTypes>?> LoadPhotoTypesFromAPI()
    {
        try
        {
            // Unlike the other loaders, this request carries no query parameters, so its result
            // does not depend on any current selection.
            var stringurl = "/info/photo_types/";
            var entity = (await _restClientService.GetAsync<PhotoTypesResponse>(stringurl)).Entity;
            var r = new Response()
            {
                IsSuccess = true,
                Result = entity
            };
            if (!r.IsSuccess)
            {
                await Application.Current.MainPage.DisplayAlert("Error", r.Message, "Accept");
                return null;
            }
            else
            {
                var PhotoTypeResponse = (PhotoTypesResponse)r.Result;
                var list = PhotoTypeResponse.Photo_types;
                return list;
            }
        }
        catch (Exception ex)
        {
            await Application.Current.MainPage.DisplayAlert("Error read Photo Types", "Try again later",
                "Accept");
            Console.WriteLine(ex.ToString());
            Console.Write(ex.StackTrace);
            Crashes.TrackError(ex);
            return null;
        }
    }

    private async Task<List<PartRatedCodes>?> LoadPartRatesCodesFromAPI()
    {
        try
        {
            var stringurl = "/info/part_rated_codes/";
            // This request depends on IdPhotoTypes, so a photo type must already be chosen before
            // this loader runs. Otherwise the request goes out with whatever value the field
            // currently holds.
            stringurl = stringurl + "?photo_type=" + IdPhotoTypes;
            var entity = (await _restClientService.GetAsync<PartRatesCodesResponse>(stringurl)).Entity;
            var r = new Response()
            {
                IsSuccess = true,
                Result = entity
            };
            if (!r.IsSuccess)
            {
                await Application.Current.MainPage.DisplayAlert("Error", r.Message, "Accept");
                return null;
            }
            else
            {
                var partRatesCodesResponse = (PartRatesCodesResponse)r.Result;
                var list = partRatesCodesResponse.Part_rated_codes;
                return list;
            }
        }
        catch (Exception ex)
        {
            await Application.Current.MainPage.DisplayAlert("Error read Part Rated Codes", "Try again later",
                "Accept");
            Console.WriteLine(ex.ToString());
            Console.Write(ex.StackTrace);
            Crashes.TrackError(ex);
            return null;
        }
    }
}

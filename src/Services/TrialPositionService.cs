/*
 * Manages a per-trial pending-position record that captures the device's location and posts it to
 * the server. SetTrialNeedPosition flags a trial by creating or updating its record, then
 * immediately tries to locate and upload. SetTrialPosition fills in the coordinates and hands off
 * to UploadTrialPositionAsync, which on success deletes the record and marks the trial itself as
 * positioned. UploadAllTrialPositionAsync replays these steps for every leftover record, so
 * earlier failures get retried. Each async method catches exceptions and reports them to App
 * Center instead of throwing.
 */
using MiroLix.Common.Services;
using MiroLix.Interfaces;
using MiroLix.Interfaces.Rest;
using MiroLix.Models;
using MiroLix.Models.Database;
using Microsoft.AppCenter.Crashes;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Storage;
using System;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;

namespace MiroLix.Services
{
    public class TrialPositionService : ITrialPositionService
    {
        /// <summary>
        /// This REST client is used only for the position upload POST.
        /// </summary>
        readonly IRestClientService _restClientService;
        public TrialPositionService(IRestClientService restClientService)
        {
            _restClientService = restClientService;
        }

        public async Task SetTrialNeedPosition(long trialId, bool needSetPosition)
        {
            try
            {
                // A false argument does nothing, so an existing record is never cleared or
                // unflagged here.
                if (needSetPosition)
                {
                    var trialPosition = await DataService.Instance.GetTrialPositionByTrialIdAsync(trialId);

                    if (trialPosition == null)
                        trialPosition = new TrialPositionDb { TrialId = trialId };

                    trialPosition.TrialNeedsSetPosition = needSetPosition;

                    await DataService.Instance.TrialPositionInsertOrUpdateAsync(trialPosition);

                    // Locating right away means the caller need not call SetTrialPosition
                    // separately; if no location is found, the flagged record remains for a later
                    // retry.
                    await SetTrialPosition(trialId);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        public async Task SetTrialPosition(long trialId)
        {
            try
            {
                var currentTrialPosition = await DataService.Instance.GetTrialPositionByTrialIdAsync(trialId);

                // Only trials that already have a pending record are located; any other trial is
                // left unchanged.
                if (currentTrialPosition != null)
                {
                    // The cached last known fix is tried first; a fresh fix is requested only when
                    // nothing is cached.
                    var location = await Geolocation.Default.GetLastKnownLocationAsync();

                    if (location == null)
                        location = await Geolocation.GetLocationAsync();

                    if (location != null)
                    {
                        currentTrialPosition.Latitude = location.Latitude;
                        currentTrialPosition.Longitude = location.Longitude;
                        // A fix that has no altitude is stored with altitude 0.
                        currentTrialPosition.Altitude = location.Altitude ?? 0;
                        currentTrialPosition.HasPositionInfo = true;

                        await DataService.Instance.TrialPositionInsertOrUpdateAsync(currentTrialPosition);

                        await UploadTrialPositionAsync(trialId);
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        public async Task<bool> TrialNeedSetPosition(long trialId)
        {
            bool result = false;

            try
            {
                var currentTrial = await DataService.Instance.GetTrialByIdAsync(trialId);
                var currentTrialPosition = await DataService.Instance.GetTrialPositionByTrialIdAsync(trialId);
                // A position is needed only when the trial exists and lacks position info, and it
                // either has no pending record yet or has one flagged as needing a position that
                // still has no coordinates. A record that already holds coordinates and is waiting
                // for upload counts as not needing one.
                if (currentTrial != null && !currentTrial.HasPositionInfo)
                {
                    if (currentTrialPosition == null)
                    {
                        result = true;
                    }
                    else
                    {
                        if (currentTrialPosition.TrialNeedsSetPosition && !currentTrialPosition.HasPositionInfo)
                        {
                            result = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            return result;
        }

        public async Task UploadAllTrialPositionAsync()
        {
            try
            {
                var trialPositions = await DataService.Instance.TrialPositionGetAllAsync();

                // Records with coordinates are only re-uploaded; records without them are located
                // first, and SetTrialPosition uploads on success.
                foreach (var position in trialPositions)
                {
                    if (position.HasPositionInfo)
                    {
                        await UploadTrialPositionAsync(position.TrialId);
                    }
                    else
                    {
                        await SetTrialPosition(position.TrialId);
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        public async Task UploadTrialPositionAsync(long trialId)
        {
            try
            {
                var currentTrialPosition = await DataService.Instance.GetTrialPositionByTrialIdAsync(trialId);
                if (currentTrialPosition.HasPositionInfo)
                {
                    // Numbers are formatted with the invariant culture and up to seven decimals,
                    // so a latitude of 45.123456789 is sent as "45.1234568" and a trial id of 42
                    // as "42".
                    var multipartFormDataContent = new MultipartFormDataContent
                    {
                        { new StringContent(currentTrialPosition.TrialId.ToString("0.#######", CultureInfo.InvariantCulture).Replace(",",".")), "trial_id" },
                        { new StringContent(currentTrialPosition.Latitude.ToString("0.#######", CultureInfo.InvariantCulture).Replace(",",".")), "latitude" },
                        { new StringContent(currentTrialPosition.Longitude.ToString("0.#######", CultureInfo.InvariantCulture).Replace(",",".")), "longitude" },
                        { new StringContent(currentTrialPosition.Altitude.ToString("0.#######", CultureInfo.InvariantCulture).Replace(",",".")), "altitude" },
                        { new StringContent("0"), "altitude_ref" }
                    };

                    var httpResponse = await _restClientService.PostAsync<Response>("/edit/trial/", multipartFormDataContent);

                    // The record is removed only when the HTTP call succeeds and the server body
                    // reports success; otherwise it stays, and UploadAllTrialPositionAsync retries
                    // it.
                    if (httpResponse != null && httpResponse.IsSuccessful && httpResponse.Entity != null)
                    {
                        if (httpResponse.Entity.success)
                        {
                            await DataService.Instance.TrialPositionDeleteAsync(currentTrialPosition);

                            var trial = await DataService.Instance.GetTrialByIdAsync(trialId);

                            if (trial != null)
                            {
                                // Marking the trial as positioned makes TrialNeedSetPosition
                                // return false for it afterwards.
                                trial.HasPositionInfo = true;
                                await DataService.Instance.UpdateTrial(trial);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}

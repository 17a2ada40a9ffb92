/*
 * Builds the word dictionaries for spoken commands and numbers, mostly from built-in lists created
 * fresh on every call. User-added words live in one JSON document stored through
 * DataService.Instance: the save method serializes the whole model into one record, and the loader
 * reads it back. Each merging getter builds its defaults, loads the user model, and attaches user
 * words to each default entry with the same ActionType. AllWordsList becomes the internal words
 * followed by the user words. The getters catch exceptions, report them to App Center Crashes and
 * the console, and return what they had so far instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using MiroLix.Common.Services;
using MiroLix.Interfaces.Speech;
using MiroLix.Models.Database;
using MiroLix.Models.Speech.Enum;
using MiroLix.Models.Speech.Settings;

using Microsoft.AppCenter.Crashes;

using Newtonsoft.Json;

namespace MiroLix.Services.Speech;

public class SpeechSettingsService : ISpeechSettingsService
{
    /// <summary>
    /// Holds no state; every call reaches storage through the DataService.Instance singleton, so
    /// instances can be created freely.
    /// </summary>
    public SpeechSettingsService()
    {
    }

    /// <summary>
    /// Loads the stored user dictionaries, or an empty model when no record exists or loading
    /// throws.
    /// </summary>
    public async Task<SpeechActionDictionariesDataDbModel> GetSpeechActionUserDictionariesSettings()
    {
        // Created before the try, so a missing record or a failed read or parse still returns a
        // non-null object. This only holds when JSON parsing does not itself produce null.
        var dictionarySettings = new SpeechActionDictionariesDataDbModel();
        try
        {
            var result = await DataService.Instance.SpeechGetDbDictionarySettingsAsync();
            // A null result means nothing has been saved yet, so the new model from above is
            // returned unchanged.
            if (result != null)
            {
                // Replaces the whole model. Every list in it comes from the stored JSON and
                // nothing is merged with the fallback.
                dictionarySettings = JsonConvert.DeserializeObject<SpeechActionDictionariesDataDbModel>(result.SerializedData);
            }
        }
        catch (Exception ex)
        {
            // Errors are reported and logged but not rethrown, so callers cannot tell a storage
            // failure from an empty store.
            Crashes.TrackError(ex);
            Console.WriteLine(ex);
        }
        return dictionarySettings;
    }

    /// <summary>
    /// Serializes the entire model into the SerializedData of a single record and returns
    /// DataService's insert-or-update result. There is no try/catch here, so serialization or
    /// storage exceptions reach the caller. The getters read this same record back.
    /// </summary>
    public async Task<bool> SaveSpeechActionUserDictionariesSettings(SpeechActionDictionariesDataDbModel speechDictionariesSettings)
    {
        var db = new SpeechActionDictionariesDb() { SerializedData = JsonConvert.SerializeObject(speechDictionariesSettings) };
        return await DataService.Instance.SpeechDictionarySettingsInsertOrUpdateAsync(db);
    }

    /// <summary>
    /// Returns the eight built-in action entries, each extended with the user words stored for its
    /// ActionType.
    /// </summary>
    public async Task<IEnumerable<SpeechActionItemModel>> GetSpeechActionsDictionaries()
    {
        var result = new List<SpeechActionItemModel>();
        try
        {
            // Fresh defaults on every call, so the AddRange calls below never add to lists left
            // over from an earlier call.
            result = GetDefaultSpeechActionsDictionaries().ToList();

            // Reads and parses the stored JSON again on each call; nothing is cached between
            // calls.
            var dictionarySettings = await GetSpeechActionUserDictionariesSettings();
            foreach (var action in result)
            {
                // SelectMany joins the user words of every stored entry with a matching type. For
                // example, two stored ActionNext entries holding ["nexus"] and ["go on"] give
                // ["nexus", "go on"].
                var allWords = dictionarySettings.ListTypeAction.Where(a => a.ActionType == action.ActionType).SelectMany(a => a.UserWordsList);

                // ToList takes a snapshot, while allWords stays a deferred query that is
                // enumerated again by the AddRange below.
                action.UserWordsList = allWords.ToList();
                // Internal words go first. ActionNext therefore ends up as "next", "nest", then
                // any user words. WordsList is never copied into AllWordsList, and duplicates are
                // not removed.
                action.AllWordsList.AddRange(action.InternalWordsList);
                action.AllWordsList.AddRange(allWords);
            }
        }
        catch (Exception ex)
        {
            // If an exception is thrown partway through the loop, result already holds the
            // defaults. Some entries may then come back merged and others not.
            Crashes.TrackError(ex);
            Console.WriteLine(ex);
        }
        return result;
    }
    /// <summary>
    /// Same merge as for the action dictionaries, applied to the two navigation entries using the
    /// stored ListTypeActionNavigation.
    /// </summary>
    public async Task<IEnumerable<SpeechActionNavigationItemModel>> GetSpeechActionsNavigationDictionaries()
    {
        var result = new List<SpeechActionNavigationItemModel>();
        try
        {
            result = GetDefaultSpeechActionsNavigationDictionaries().ToList();

            var dictionarySettings = await GetSpeechActionUserDictionariesSettings();
            foreach (var action in result)
            {
                // Matches on SpeechActionNavigationTypeEnum values, which are kept apart from
                // those of the action lists.
                var allWords = dictionarySettings.ListTypeActionNavigation.Where(a => a.ActionType == action.ActionType).SelectMany(a => a.UserWordsList);

                action.UserWordsList = allWords.ToList();
                action.AllWordsList.AddRange(action.InternalWordsList);
                action.AllWordsList.AddRange(allWords);
            }
        }
        catch (Exception ex)
        {
            Crashes.TrackError(ex);
            Console.WriteLine(ex);
        }
        return result;
    }

    /// <summary>
    /// Same merge pattern for value words, using the stored ListTypeValues; there is a single
    /// built-in entry.
    /// </summary>
    public async Task<IEnumerable<SpeechValueItemModel>> GetSpeechValuesDictionaries()
    {
        var result = new List<SpeechValueItemModel>();
        try
        {
            result = GetDefaultSpeechValuesDictionaries().ToList();

            var dictionarySettings = await GetSpeechActionUserDictionariesSettings();
            foreach (var action in result)
            {
                var allWords = dictionarySettings.ListTypeValues.Where(a => a.ActionType == action.ActionType).SelectMany(a => a.UserWordsList);

                action.UserWordsList = allWords.ToList();
                action.AllWordsList.AddRange(action.InternalWordsList);
                action.AllWordsList.AddRange(allWords);
            }
        }
        catch (Exception ex)
        {
            Crashes.TrackError(ex);
            Console.WriteLine(ex);
        }
        return result;
    }
    /// <summary>
    /// Builds the fully merged action list, as GetSpeechActionsDictionaries does, then picks one
    /// entry by type.
    /// </summary>
    public async Task<SpeechActionItemModel> GetSpeechActionTypeDictionary(SpeechActionTypeEnum actionType)
    {
        // Returned only if an exception is thrown before the lookup below runs.
        var actionTypeData = new SpeechActionItemModel();
        try
        {
            var result = GetDefaultSpeechActionsDictionaries().ToList();

            var dictionarySettings = await GetSpeechActionUserDictionariesSettings();
            foreach (var action in result)
            {
                var allWords = dictionarySettings.ListTypeAction.Where(a => a.ActionType == action.ActionType).SelectMany(a => a.UserWordsList);

                action.UserWordsList = allWords.ToList();
                action.AllWordsList.AddRange(action.InternalWordsList);
                action.AllWordsList.AddRange(allWords);
            }

            // FirstOrDefault yields null when actionType is not one of the eight built-in types,
            // replacing the empty model created above.
            actionTypeData = result.FirstOrDefault(a => a.ActionType == actionType);
        }
        catch (Exception ex)
        {
            Crashes.TrackError(ex);
            Console.WriteLine(ex);
        }
        return actionTypeData;
    }

    /// <summary>
    /// Number words come only from the built-in table; stored user settings are never read here.
    /// </summary>
    public async Task<IEnumerable<SpeechDecimalModel>> GetSpeechDecimalDictionaries()
    {
        var result = new List<SpeechDecimalModel>();
        try
        {
            var dictionaryWords = GetDefaultSpeechDecimalDictionaries();
            result.AddRange(dictionaryWords);

        }
        catch (Exception ex)
        {
            Crashes.TrackError(ex);
            Console.WriteLine(ex);
        }
        return result;
    }

    /// <summary>
    /// Default option values: volume and speed both 5, automatic progress and skipping non-empty
    /// cells on, barge-in off, echo on but command echo off.
    /// </summary>
    private SpeechSettingsModel GetDefaultSpeechSettings()
    {
        return new SpeechSettingsModel()
        {
            AutomaticProgress = true,
            SkipNotEmptyCells = true,
            BargeInEnabled = false,
            EchoOn = true,
            EchoCommandsOn = false,
            PositionOn = false,
            VoiceVolume = 5,
            VoiceSpeed = 5,
            IsNextCommandVerticalOrientation = true,
        };
    }

    /// <summary>
    /// WordsList holds a short set of phrases, while InternalWordsList, the set merged into
    /// AllWordsList, can be larger. For example, ActionWhereAmI has two WordsList entries but five
    /// internal phrases.
    /// </summary>
    private IEnumerable<SpeechActionItemModel> GetDefaultSpeechActionsDictionaries()
    {
        return new List<SpeechActionItemModel>
        {
            new SpeechActionItemModel
            {
                // Each ActionType appears once here, so the FirstOrDefault lookup by type finds at
                // most one entry.
                ActionType = SpeechActionTypeEnum.ActionListen,
                WordsList = new List<string>{ "listen", "start" },
                InternalWordsList = new List<string>{ "listen", "start" }
            },
            new SpeechActionItemModel
            {
                ActionType = SpeechActionTypeEnum.ActionPause,
                WordsList = new List<string>{ "pause", "stop" },
                InternalWordsList = new List<string>{ "pause", "stop" }
            },
            new SpeechActionItemModel
            {
                ActionType = SpeechActionTypeEnum.ActionExit,
                WordsList = new List<string>{ "exit", "go out" },
                InternalWordsList = new List<string>{ "exit", "go out" }
            },
            new SpeechActionItemModel
            {
                ActionType = SpeechActionTypeEnum.ActionWhereAmI,
                WordsList = new List<string>{ "where am i", "my position" },
                InternalWordsList = new List<string>{ "where am i", "where i am", "what am i", "what i am", "my position" }
            },
            new SpeechActionItemModel
            {
                ActionType = SpeechActionTypeEnum.ActionNext,
                WordsList = new List<string>{ "next" },
                InternalWordsList = new List<string>{ "next", "nest" }
            },
            new SpeechActionItemModel
            {
                ActionType = SpeechActionTypeEnum.ActionPrevious,
                WordsList = new List<string>{ "previous", "go back" },
                InternalWordsList = new List<string>{ "previous", "go back" }
            },
            new SpeechActionItemModel
            {
                ActionType = SpeechActionTypeEnum.ActionNextColumn,
                WordsList = new List<string>{ "next column", "next combination" },
                InternalWordsList = new List<string>{ "next column", "next combination", "nest column", "nest combination" }
            },
            new SpeechActionItemModel
            {
                ActionType = SpeechActionTypeEnum.ActionNextRow,
                WordsList = new List<string>{ "next row", "next plot" },
                InternalWordsList = new List<string>{ "next row", "next plot", "nest row", "nest plot" }
            },
        };
    }

    /// <summary>
    /// WordsList entries carry a literal 'x' placeholder after the keyword, while InternalWordsList
    /// holds only the bare keywords "column", "combination" and "row".
    /// </summary>
    private IEnumerable<SpeechActionNavigationItemModel> GetDefaultSpeechActionsNavigationDictionaries()
    {
        return new List<SpeechActionNavigationItemModel>
        {
            new SpeechActionNavigationItemModel
            {
                // Both "column" and "combination" map to the same column navigation type.
                ActionType = SpeechActionNavigationTypeEnum.ActionColumnNavigation,
                WordsList = new List<string>{ "column 'x'", "combination 'x'" },
                InternalWordsList = new List<string>{ "column", "combination" }
            },
            new SpeechActionNavigationItemModel
            {
                ActionType = SpeechActionNavigationTypeEnum.ActionRowNavigation,
                WordsList = new List<string>{ "row 'x'" },
                InternalWordsList = new List<string>{ "row" }
            },
        };
    }

    /// <summary>
    /// One value type, ValueMissing, matched by "missing" or "miss".
    /// </summary>
    private IEnumerable<SpeechValueItemModel> GetDefaultSpeechValuesDictionaries()
    {
        return new List<SpeechValueItemModel>
        {
            new SpeechValueItemModel
            {
                ActionType = SpeechValueTypeEnum.ValueMissing,
                WordsList = new List<string>{ "missing", "miss" },
                InternalWordsList = new List<string>{ "missing", "miss" }
            },
        };
    }

    /// <summary>
    /// Each entry maps a list of strings to one decimal value. Besides the number word, a list can
    /// hold other words and the digit itself, for example "for" and "full" for 4, and "2" for 2.
    /// Values run 0 to 20, then 22, then tens up to 90, then 100 and powers of a thousand up to a
    /// trillion.
    /// </summary>
    private IEnumerable<SpeechDecimalModel> GetDefaultSpeechDecimalDictionaries()
    {
        return new List<SpeechDecimalModel>
        {
            new SpeechDecimalModel
            {
                // "zero" maps to 0 and "point" maps to 0.0M, which compare equal as decimals. Only
                // the word itself tells them apart, not the value.
                DecimalValue = 0,
                WordsList = new List<string>{ "zero", "0" }
            },
            new SpeechDecimalModel
            {
                DecimalValue = 1,
                WordsList = new List<string>{ "one", "when", "1" }
            },
            new SpeechDecimalModel
            {
                DecimalValue = 2,
                WordsList = new List<string>{ "two", "true", "chu", "tu", "to", "too", "tú", "2" }
            },
            new SpeechDecimalModel
            {
                DecimalValue = 3,
                WordsList = new List<string>{ "three", "siri", "city", "free", "tri", "3" }
            },
            new SpeechDecimalModel
            {
                DecimalValue = 4,
                WordsList = new List<string>{ "four", "ford", "fow", "fo", "for", "full", "4" }
            },
            new SpeechDecimalModel
            {
                DecimalValue = 5,
                WordsList = new List<string>{ "five", "face", "fife", "fight", "fay", "fae", "fai", "5" }
            },
            new SpeechDecimalModel
            {
                DecimalValue = 6,
                WordsList = new List<string>{ "six", "si", "sí", "cis", "sis", "cease", "sex", "6" }
            },
            new SpeechDecimalModel
            {
                DecimalValue = 7,
                WordsList = new List<string>{ "seven", "7" }
            },
            new SpeechDecimalModel
            {
                DecimalValue = 8,
                WordsList = new List<string>{ "eight", "age", "aight", "8" }
            },
            new SpeechDecimalModel
            {
                DecimalValue = 9,
                WordsList = new List<string>{ "nine", "name", "no hay", "nike", "night", "naim", "nain", "9" }
            },
            new SpeechDecimalModel
            {
                DecimalValue = 10,
                WordsList = new List<string>{ "ten" }
            },
            new SpeechDecimalModel
            {
                DecimalValue = 11,
                WordsList = new List<string>{ "eleven" }
            },
            new SpeechDecimalModel
            {
                DecimalValue = 12,
                WordsList = new List<string>{ "toys", "drills", "twelve" }
            },
            new SpeechDecimalModel
            {
                DecimalValue = 13,
                WordsList = new List<string>{ "thirteen", "heading", "testing", "festín", "setting", "septin", "ceting", "feting", "trity" }
            },
            new SpeechDecimalModel
            {
                DecimalValue = 14,
                WordsList = new List<string>{ "fourteen", "fortín", "footing", "fofting" }
            },
            new SpeechDecimalModel
            {
                DecimalValue = 15,
                WordsList = new List<string>{ "fifteen", "fitting", "fighting" }
            },
            new SpeechDecimalModel
            {
                DecimalValue = 16,
                WordsList = new List<string>{ "sixteen", "sisting" }
            },
            new SpeechDecimalModel
            {
                DecimalValue = 17,
                WordsList = new List<string>{ "seventeen", "parenting" }
            },
            new SpeechDecimalModel
            {
                DecimalValue = 18,
                WordsList = new List<string>{ "eighteen", "eighting", "eightin", "ating", "etting" }
            },
            new SpeechDecimalModel
            {
                DecimalValue = 19,
                WordsList = new List<string>{ "nineteen", "nike teen", "nine teen", "night teen", "nightin", "nighti", "nointing", "natin" }
            },
            new SpeechDecimalModel
            {
                DecimalValue = 20,
                WordsList = new List<string>{ "twenty", "tuenti" }
            },
            new SpeechDecimalModel
            {
                DecimalValue = 22,
                WordsList = new List<string>{ "tuentichu" }
            },
            new SpeechDecimalModel
            {
                DecimalValue = 30,
                WordsList = new List<string>{ "thirty" }
            },
            new SpeechDecimalModel
            {
                DecimalValue = 40,
                WordsList = new List<string>{ "fourty", "forty" }
            },
            new SpeechDecimalModel
            {
                DecimalValue = 50,
                WordsList = new List<string>{ "fifty" }
            },
            new SpeechDecimalModel
            {
                DecimalValue = 60,
                WordsList = new List<string>{ "sixty", "sisti" }
            },
            new SpeechDecimalModel
            {
                DecimalValue = 70,
                WordsList = new List<string>{ "seventy" }
            },
            new SpeechDecimalModel
            {
                DecimalValue = 80,
                WordsList = new List<string>{ "eighty" }
            },
            new SpeechDecimalModel
            {
                DecimalValue = 90,
                WordsList = new List<string>{ "ninety", "naity", "naichi", "nancy" }
            },
            new SpeechDecimalModel
            {
                DecimalValue = 100,
                WordsList = new List<string>{ "hundred", "jangress", "jandre", "hunder" }
            },
            new SpeechDecimalModel
            {
                DecimalValue = 1000,
                WordsList = new List<string>{ "thousand" }
            },
            new SpeechDecimalModel
            {
                DecimalValue = 1000000,
                WordsList = new List<string>{ "million" }
            },
            new SpeechDecimalModel
            {
                DecimalValue = 1000000000,
                WordsList = new List<string>{ "billion" }
            },
            new SpeechDecimalModel
            {
                DecimalValue = 1000000000000,
                WordsList = new List<string>{ "trillion" }
            },
            new SpeechDecimalModel
            {
                DecimalValue = 0.0M,
                WordsList = new List<string>{ "point" }
            },
        };
    }

    /// <summary>
    /// A fixed camera word list, rebuilt on each call, with no user words merged in and no storage
    /// access, so it runs synchronously.
    /// </summary>
    public IEnumerable<string> GetSpeechActionCameraDictionary()
    {
        return new List<string>
        {
            "capture", "shot", "take", "go"
        };
    }
}

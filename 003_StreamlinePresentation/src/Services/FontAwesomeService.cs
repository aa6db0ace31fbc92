using Microsoft.Maui.Storage;
using Newtonsoft.Json.Linq;
using Zenralix.Interfaces.Components.Logger;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Streamline.Presentation.Services;

/// <summary>
/// Service to map FontAwesome icon names to their unicode characters.
/// IMPORTANT: You must call InitializeAsync() during app startup before using GetIconUnicode().
/// </summary>
public static class FontAwesomeService
{
    /// <summary>
    /// Keys are the catalogue names exactly as written in icons.json; lookups lower-case and
    /// hyphenate the input first, so a catalogue key with capitals or spaces can never be found.
    /// </summary>
    private static readonly Dictionary<string, string> IconMap = [];
    /// <summary>
    /// Maps a normalized search term to the first icon that listed it; later icons that share the
    /// term are ignored, so catalogue order decides which icon wins.
    /// </summary>
    private static readonly Dictionary<string, string> IconSearchTerms = [];
    private static readonly Dictionary<string, string[]> IconStyles = [];
    private static bool _isInitialized = false;
    private static IAppLogger? _logger;
    private static readonly SemaphoreSlim InitializationLock = new(1, 1);

    /// <summary>
    /// Initializes the icon map by loading icons.json asynchronously.
    /// This should be called once during app startup (e.g., in App.xaml.cs OnStart or MauiProgram.cs).
    /// </summary>
    /// <param name="logger">Optional logger for error reporting</param>
    public static async Task InitializeAsync(IAppLogger? logger = null)
    {
        // The logger is replaced on every call, including calls made after loading has finished,
        // so the most recent caller's logger receives later warnings.
        _logger = logger;

        if (_isInitialized)
            return; // Already initialized, nothing to do

        // Use lock to prevent multiple threads from initializing at the same time
        await InitializationLock.WaitAsync();
        // The flag is only set on a successful load, so if reading the file fails, a later call
        // takes the lock and tries again instead of staying empty.
        try
        {
            // Double-check after acquiring lock (another thread might have initialized while we waited)
            if (_isInitialized)
                return;

            await LoadIconsJsonAsync().ConfigureAwait(false);
        }
        finally
        {
            InitializationLock.Release();
        }
    }

    /// <summary>
    /// Loads and parses the icons.json file asynchronously from app resources.
    /// </summary>
    private static async Task LoadIconsJsonAsync()
    {
        // This guard repeats the check made by InitializeAsync, which holds InitializationLock
        // while calling this method.
        if (_isInitialized)
            return; // Already initialized

        try
        {
            using var stream = await FileSystem.OpenAppPackageFileAsync("FontAwesome/icons.json").ConfigureAwait(false);
            using var reader = new StreamReader(stream);
            var json = await reader.ReadToEndAsync().ConfigureAwait(false);
            var jsonObject = JObject.Parse(json);

            foreach (var property in jsonObject)
            {
                var iconName = property.Key;
                // Entries without a "unicode" value are skipped completely, so their styles and
                // search terms are never stored either.
                var unicodeValue = property.Value?["unicode"]?.ToString();

                if (!string.IsNullOrEmpty(unicodeValue))
                {
                    try
                    {
                        // Convert hex string to unicode character
                        var unicode = int.Parse(unicodeValue, System.Globalization.NumberStyles.HexNumber);
                        // ConvertFromUtf32 handles code points above 0xFFFF as a surrogate pair,
                        // so a stored value can be two chars long. For example, "f240" parses to
                        // 0xF240 and becomes a single char.
                        var unicodeChar = char.ConvertFromUtf32(unicode);

                        // Add icon name with hyphens
                        IconMap[iconName] = unicodeChar;

                        // Extract and store icon styles
                        var styles = property.Value?["styles"]?.ToObject<string[]>();
                        if (styles != null && styles.Length > 0)
                        {
                            IconStyles[iconName] = styles;
                        }

                        // Extract and store search terms for searchable lookup
                        var searchTerms = property.Value?["search"]?["terms"]?.ToObject<string[]>();
                        if (searchTerms != null)
                        {
                            foreach (var term in searchTerms)
                            {
                                // Terms are normalized the same way as lookup input, so "battery
                                // full" is stored as "battery-full".
                                var normalizedTerm = term.ToLower().Replace(" ", "-");
                                if (!IconSearchTerms.ContainsKey(normalizedTerm))
                                {
                                    IconSearchTerms[normalizedTerm] = iconName;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A single bad entry is logged and skipped, and the rest of the catalogue
                        // still loads.
                        _logger?.Error($"Error processing icon '{iconName}': {ex.Message}", ex);
                    }
                }
            }

            // This is reached even when every entry failed, so the service counts as initialized
            // with an empty map.
            _isInitialized = true;
            _logger?.Info($"Loaded {IconMap.Count} icons, {IconSearchTerms.Count} search terms");
        }
        catch (Exception ex)
        {
            // If the file is missing or malformed, _isInitialized stays false and every later
            // GetIconUnicode call tries the load again.
            _logger?.Error($"Error loading icons.json - {ex.Message}", ex);
        }
    }

    /// <summary>
    /// Gets the unicode character for a FontAwesome icon name from icons.json.
    /// Example: "battery-full" returns the corresponding unicode character.
    /// </summary>
    /// <param name="iconName">The name of the FontAwesome icon (e.g., "battery-full")</param>
    /// <returns>The unicode character as a string, or null if not found</returns>
    public static string? GetIconUnicode(string iconName)
    {
        if (string.IsNullOrEmpty(iconName))
            return null;

        // If not initialized, log warning and load the icons synchronously
        if (!_isInitialized)
        {
            _logger?.Warn("FontAwesomeService not initialized. Call InitializeAsync() during app startup.");
            // The load runs on a thread-pool thread under InitializationLock, so blocking here does
            // not wait on the UI thread.
            Task.Run(() => InitializeAsync(_logger)).Wait();
        }

        var normalized = iconName.ToLower().Replace(" ", "-");

        // Try direct lookup
        if (IconMap.TryGetValue(normalized, out var unicode))
            return unicode;

        // Try searchable terms - find the official icon name from search terms
        if (IconSearchTerms.TryGetValue(normalized, out var officialName))
        {
            // A search term can point at an icon that was added to the search map but failed
            // later; this second lookup covers that case.
            if (IconMap.TryGetValue(officialName, out unicode))
                return unicode;
        }

        _logger?.Debug($"FontAwesome icon not found: '{iconName}'");
        return null;
    }

    /// <summary>
    /// Gets the FontAwesome symbol (icon name from API) for a given icon name.
    /// This is used to look up emoji fallbacks in fa_emoji_mapping.json.
    /// FontAwesome officially supports both "arrow left" and "left arrow" order.
    /// For two-word names the swapped order is tried first, then progressively fewer words from the end.
    /// e.g., "volume mute alternate" tries: "volume mute alt" → "volume mute" → "volume" → null
    /// </summary>
    /// <param name="iconName">The icon name to get FontAwesome symbol for</param>
    /// <returns>The FontAwesome icon name as it appears in the API, or null if not found</returns>
    public static string? GetSuitFaSymbol(string iconName)
    {
        if (string.IsNullOrEmpty(iconName))
            return null;

        // Normalize to the short form (e.g., "alt" not "alternate")
        var normalized = iconName.Replace("alternate", "alt");

        // Split into words for progressive reduction
        var words = normalized.Split(' ', StringSplitOptions.None).Where(w => !string.IsNullOrWhiteSpace(w)).ToList();

        // Input made only of spaces ends up here.
        if (words.Count == 0)
            return null;

        // Try alternative word order (most common case - swapping 2 words: "left arrow" ↔ "arrow left")
        // Only try this for the first iteration (original name with all words)
        if (words.Count == 2)
        {
            // Only exactly two words are swapped: "left arrow" is tried as "arrow left" before the
            // original order.
            var alternativeOrder = $"{words[1]} {words[0]}";
            if (GetIconUnicode(alternativeOrder) != null)
                return alternativeOrder;
        }

        // Try with progressively fewer words (always remove from the LAST position)
        // This handles the case where a modifier word was spoken (e.g., "right" from "arrow right alt")
        while (words.Count > 0)
        {
            // Each candidate is joined with spaces; GetIconUnicode then turns "volume mute" into
            // "volume-mute". The returned string keeps its spaces.
            var candidate = string.Join(' ', words);

            if (GetIconUnicode(candidate) != null)
                return candidate;

            // Remove from the end for next iteration (e.g., "arrow left right" → "arrow left")
            words.RemoveAt(words.Count - 1);
        }

        return null;
    }

    /// <summary>
    /// Gets the appropriate FontAwesome font family based on the icon's style from icons.json.
    /// Falls back to heuristics if style information is not available.
    /// Returns: "FontAwesomeSolid", "FontAwesomeRegular", or "FontAwesomeBrands"
    /// </summary>
    public static string GetFontFamily(string? iconName)
    {
        // Null or empty input, and any name without stored styles or matching heuristics, fall
        // back to solid.
        if (string.IsNullOrEmpty(iconName))
            return "FontAwesomeSolid";

        var normalized = iconName.ToLower().Replace(" ", "-");

        // Check loaded styles first
        if (IconStyles.TryGetValue(normalized, out var styles))
        {
            // When an icon has several styles, brands beats regular and regular beats solid.
            if (styles.Contains("brands"))
                return "FontAwesomeBrands";

            if (styles.Contains("regular"))
                return "FontAwesomeRegular";

            return "FontAwesomeSolid";
        }

        // Fallback heuristics
        if (iconName.Contains("outline", StringComparison.OrdinalIgnoreCase))
            return "FontAwesomeRegular";

        // Check for known brand name patterns
        var brandPatterns = new[] { "facebook", "twitter", "instagram", "linkedin", "github", "youtube", "google", "apple", "microsoft", "amazon" };
        // This check runs on the normalized name, so it matches case-insensitively; it is a plain
        // substring test, so "googleplus" also matches.
        if (brandPatterns.Any(brand => normalized.Contains(brand)))
            return "FontAwesomeBrands";

        // Default to solid for all others
        return "FontAwesomeSolid";
    }
}

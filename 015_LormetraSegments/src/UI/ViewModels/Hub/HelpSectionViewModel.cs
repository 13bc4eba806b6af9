/*
 * Builds the help topics from the current localized strings and tracks the selected topic. On a
 * language change the topics are rebuilt wholesale and the selection is restored by topic id
 * rather than by object. SelectTopic moves the selection by id and ignores ids with no topic.
 */
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Lormetra.Segments.Localization;

namespace Lormetra.Segments.UI.ViewModels.Hub;

/// <summary>
/// Presentation-only topics shown in the Help tab. Text is injected from <see cref="IPluginStrings"/>;
/// the UI layer does not define user-facing strings.
/// </summary>
public sealed class HelpSectionViewModel : ObservableObject
{
    private readonly ILocalizationService _localization;
    /// <summary>
    /// Set during construction by RebuildTopics, which picks the first topic because no earlier
    /// selection exists.
    /// </summary>
    private HelpTopicItem _selectedTopic;

    public HelpSectionViewModel(ILocalizationService localization)
    {
        _localization = localization ?? throw new System.ArgumentNullException(nameof(localization));
        Topics = new ObservableCollection<HelpTopicItem>();
        RebuildTopics();
    }

    public string HelpTitle => _localization.Current.HelpTitle;

    public ObservableCollection<HelpTopicItem> Topics { get; }

    public HelpTopicItem SelectedTopic
    {
        get => _selectedTopic;
        set => SetProperty(ref _selectedTopic, value);
    }

    /// <summary>
    /// An id with no matching topic leaves the current selection unchanged.
    /// </summary>
    public void SelectTopic(HelpTopicId id)
    {
        HelpTopicItem? match = Topics.FirstOrDefault(item => item.Id == id);
        if (match is null)
            return;

        SelectedTopic = match;
    }

    public void NotifyLanguageChanged()
    {
        // The id is captured before RebuildTopics replaces every topic object.
        HelpTopicId? previousId = SelectedTopic?.Id;
        OnPropertyChanged(nameof(HelpTitle));
        RebuildTopics();
        if (previousId is HelpTopicId selected)
            SelectTopic(selected);
    }

    private void RebuildTopics()
    {
        // Captured before Clear, because the old items are discarded. If Display was selected, the
        // new Display item is selected afterwards.
        HelpTopicId? previousId = SelectedTopic?.Id;
        IPluginStrings strings = _localization.Current;

        HelpTopicItem[] items =
        {
            new(HelpTopicId.Intro, strings.HelpIntroTitle, strings.HelpIntroBody),
            new(HelpTopicId.Create, strings.HelpCreateTitle, strings.HelpCreateBody),
            new(HelpTopicId.Catalog, strings.HelpCatalogTitle, strings.HelpCatalogBody),
            new(HelpTopicId.Parameters, strings.HelpParametersTitle, strings.HelpParametersBody),
            new(HelpTopicId.LengthColor, strings.HelpLengthColorTitle, strings.HelpLengthColorBody),
            new(HelpTopicId.Schedules, strings.HelpSchedulesTitle, strings.HelpSchedulesBody),
            new(HelpTopicId.Display, strings.HelpDisplayTitle, strings.HelpDisplayBody),
            new(HelpTopicId.InModel, strings.HelpInModelTitle, strings.HelpInModelBody)
        };

        Topics.Clear();
        foreach (HelpTopicItem item in items)
            Topics.Add(item);

        if (previousId is HelpTopicId id)
            SelectTopic(id);
        else
            SelectedTopic = Topics.FirstOrDefault();
    }
}

/// <summary>
/// An immutable topic record: id, title and body are fixed at construction, and a null title or
/// body throws.
/// </summary>
public sealed class HelpTopicItem
{
    public HelpTopicItem(HelpTopicId id, string title, string body)
    {
        Id = id;
        Title = title ?? throw new System.ArgumentNullException(nameof(title));
        Body = body ?? throw new System.ArgumentNullException(nameof(body));
    }

    public HelpTopicId Id { get; }

    public string Title { get; }

    public string Body { get; }
}

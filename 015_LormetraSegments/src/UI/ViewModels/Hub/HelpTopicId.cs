/*
 * Eight help topics, with underlying values running from zero to seven.
 */
namespace Lormetra.Segments.UI.ViewModels.Hub;

/// <summary>Тема окна справки.</summary>
public enum HelpTopicId
{
    Intro,
    Create,
    Catalog,
    Parameters,
    LengthColor,
    Schedules,
    Display,
    InModel,
}

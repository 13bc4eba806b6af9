/*
 * Holds one diagnosis row with title, description and detail in both languages, plus the active
 * copies picked for one language. Create builds a row from a check's strings. WithLanguage
 * switches language later by copying every field and re-picking the active ones, including the
 * label of any attached fix payload. Texts default to empty strings, while details and the fix may
 * be null.
 */
namespace Lormetra.WhyHidden.Models;

public sealed class HiddenReasonResult
{
    /// <summary>
    /// Creates a diagnostics row with the title, description and detail chosen
    /// for the requested language.
    /// </summary>
    public static HiddenReasonResult Create(HiddenReason reason, string titleRu, string titleEn, string descriptionRu,
        string descriptionEn, bool useRussian, string? detail = null, FixPayload? fix = null,
        string? detailRu = null, string? detailEn = null)
    {
        // A language-specific detail wins over the shared one; e.g. the workset check passes only
        // detail, so both languages get the workset name, while the view range check passes
        // detailRu and detailEn. With none given, Detail stays null.
        var finalDetailRu = detailRu ?? detail;
        var finalDetailEn = detailEn ?? detail;
        return new HiddenReasonResult
        {
            Reason = reason,
            TitleRu = titleRu,
            TitleEn = titleEn,
            DescriptionRu = descriptionRu,
            DescriptionEn = descriptionEn,
            DetailRu = finalDetailRu,
            DetailEn = finalDetailEn,
            Title = useRussian ? titleRu : titleEn,
            Description = useRussian ? descriptionRu : descriptionEn,
            Detail = useRussian ? finalDetailRu : finalDetailEn,
            Fix = fix,
        };
    }

    /// <summary>
    /// Rebinds diagnosis text to the caller's active UI language without
    /// rerunning Revit visibility checks.
    /// </summary>
    public HiddenReasonResult WithLanguage(bool useRussian) => new()
    {
        Reason = Reason,
        TitleRu = TitleRu,
        TitleEn = TitleEn,
        DescriptionRu = DescriptionRu,
        DescriptionEn = DescriptionEn,
        DetailRu = DetailRu,
        DetailEn = DetailEn,
        Title = useRussian ? TitleRu : TitleEn,
        Description = useRussian ? DescriptionRu : DescriptionEn,
        Detail = useRussian ? DetailRu : DetailEn,
        Fix = Fix?.WithLanguage(useRussian),
    };

    /// <summary>
    /// These start empty, so titles and descriptions are never null unless a caller assigns null.
    /// </summary>
    private string _title = string.Empty;
    private string _description = string.Empty;
    private string _titleRu = string.Empty;
    private string _titleEn = string.Empty;
    private string _descriptionRu = string.Empty;
    private string _descriptionEn = string.Empty;

    public HiddenReason Reason { get; set; }

    public string Title
    {
        get => _title;
        set => _title = value;
    }

    public string Description
    {
        get => _description;
        set => _description = value;
    }

    public string TitleRu
    {
        get => _titleRu;
        set => _titleRu = value;
    }

    public string TitleEn
    {
        get => _titleEn;
        set => _titleEn = value;
    }

    public string DescriptionRu
    {
        get => _descriptionRu;
        set => _descriptionRu = value;
    }

    public string DescriptionEn
    {
        get => _descriptionEn;
        set => _descriptionEn = value;
    }

    public string? Detail { get; set; }

    public string? DetailRu { get; set; }

    public string? DetailEn { get; set; }

    /// <summary>
    /// Side payload for rules that can change a local per-view graphics value.
    /// </summary>
    public FixPayload? Fix { get; set; }
}

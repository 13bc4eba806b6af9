using System.Windows;
using Lormetra.Segments.UI.Hub;
using System.Windows.Controls;

namespace Lormetra.Segments.UI.Abstractions;

/// <summary>
/// Хранилище настроек окна хаба: позиция/размер, раздел и колонки DataGrid'ов.
/// </summary>
public interface IHubWindowSettings
{
    /// <summary>
    /// Считать сохранённые геометрию и раздел.
    /// </summary>
    HubWindowLayout LoadLayout();

    /// <summary>
    /// Применить сохранённую геометрию к окну.
    /// </summary>
    void Apply(Window window, HubWindowLayout layout);

    /// <summary>
    /// Сохранить геометрию окна и текущий раздел.
    /// </summary>
    void SaveLayout(Window window, HubSection section);

    /// <summary>
    /// Применить сохранённую раскладку колонок к указанной DataGrid.
    /// </summary>
    void ApplyColumnLayout(DataGrid grid, string gridKey);

    /// <summary>
    /// Сохранить текущую раскладку колонок DataGrid.
    /// </summary>
    void SaveColumnLayout(DataGrid grid, string gridKey);
}

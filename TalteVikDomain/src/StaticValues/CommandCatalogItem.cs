/*
 * Holds one mutable row of six text fields for a UI list; every field starts as an empty string,
 * so none is null after construction.
 */
namespace TalteVik.Domain.StaticValues;

/// <summary>
/// UI list item
/// </summary>
public sealed class CommandCatalogItem
{
    public string Display { get; set; } = string.Empty;
    public string Key { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Send { get; set; } = string.Empty;
    public string Receive { get; set; } = string.Empty;
    public string Overview { get; set; } = string.Empty;
}

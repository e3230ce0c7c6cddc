namespace BelriRenExpansion;

/// <summary>
/// Where hiding a recipe applies: on the one bench, on every bench of its type, or everywhere.
/// </summary>
public enum HideScope
{
    SpecificWorkbench,
    WorkbenchType,
    Everywhere
}

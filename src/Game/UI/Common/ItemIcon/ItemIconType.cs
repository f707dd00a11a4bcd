/*
 * Two enums: the kind of icon shown, and where its data comes from.
 */
namespace Hotfix.Game.UI.Common.ItemIcon;

public enum ItemIconType
{
    Undefined,
    Resource,
    Goods
}

public enum ItemIconDataType
{
    Simple,
    FromEntity,
    FromConfig,
    FromResource,
}

namespace Computer.AutoLootbag;

/// <summary>
/// Where a drop of loot came from. Sent over the network as a byte and checked by GrantRules.ValidSource, so the
/// values run from 1 to 6 in this order.
/// </summary>
internal enum LootSource : byte
{
    Monster = 1,
    Tree,
    Rock,
    Breakable,
    Pickable,
    Api
}

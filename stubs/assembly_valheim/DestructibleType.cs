// Stand-in for the game's DestructibleType: what kind of thing a Destructible is (a tree-type one, such as a stump,
// counts as tree loot).
public enum DestructibleType
{
    Default,
    Tree
}

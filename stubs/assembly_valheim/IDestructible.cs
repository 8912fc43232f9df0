// Stand-in for the game's IDestructible: what can be struck. Creatures, trees, logs, rocks and breakable things
// take a hit through their own Damage, which hands it to the game that owns the object.
public interface IDestructible
{
    void Damage(HitData hit);
}

// Stand-in for the game's Interactable: what a player can use (pick a plant, open a chest or a tombstone, pick up
// an item). hold: the use key is held down (a repeat); alt: the alternative use (Shift held).
public interface Interactable
{
    bool Interact(Humanoid character, bool hold, bool alt);
}

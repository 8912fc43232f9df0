// Stand-in for the game's SplitDialog: the small dialog that asks how many of a stack to split off. It is a
// panel of the inventory screen; it is active while asking, and Escape or Enter closes it.
using UnityEngine;

public class SplitDialog : MonoBehaviour
{
    public bool IsActive => gameObject.activeInHierarchy;

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    private void Update()
    {
        if (ZInput.GetKeyDown(KeyCode.Escape))
        {
            Hide();
            ZInput.UseEscape();
        }
        else if (ZInput.GetKeyDown(KeyCode.Return) || ZInput.GetKeyDown(KeyCode.KeypadEnter))
        {
            Hide();
        }
    }
}

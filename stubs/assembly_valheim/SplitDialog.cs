// Stand-in for the game's SplitDialog: the small dialog that asks how many of a stack to split off. It is a
// panel of the inventory screen; it is active while asking, and Escape or Enter closes it.
using System;
using UnityEngine;

public class SplitDialog : MonoBehaviour
{
    private Action<int> m_onSplit;
    private int m_maxAmount;
    private int m_amount;

    public bool IsActive => gameObject.activeInHierarchy;

    public int GetAmount() => m_amount;

    public void SetAmount(int amount) => m_amount = Math.Max(1, Math.Min(amount, Math.Max(1, m_maxAmount)));

    public void Show(int maxAmount, Action<int> onSplit)
    {
        m_maxAmount = maxAmount;
        m_amount = Math.Max(1, maxAmount / 2);
        m_onSplit = onSplit;
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        m_onSplit = null;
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
            Action<int> split = m_onSplit;
            int amount = m_amount;
            Hide();
            split?.Invoke(amount);
        }
    }
}

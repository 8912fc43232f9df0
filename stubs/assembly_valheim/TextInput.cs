// Stand-in for the game's TextInput: the box that asks the player for a text (a sign, a portal tag). It shows a
// topic, takes the text, and hands it to the asker on Enter; Escape cancels.
using System;
using UnityEngine;

public class TextInput : MonoBehaviour
{
    public static TextInput instance;

    private bool m_visible;
    private string m_topic = "";
    private string m_text = "";
    private Action<string> m_onDone;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public static bool IsVisible() => instance && instance.m_visible;

    public string GetTopic() => m_topic;

    public void RequestText(string topic, string text, Action<string> onDone)
    {
        m_topic = topic ?? "";
        m_text = text ?? "";
        m_onDone = onDone;
        m_visible = true;
    }

    public void SetText(string text) => m_text = text ?? "";

    public void Hide()
    {
        m_visible = false;
        m_onDone = null;
    }

    private void Update()
    {
        if (!m_visible) return;
        if (ZInput.GetKeyDown(KeyCode.Escape))
        {
            Hide();
            ZInput.UseEscape();
        }
        else if (ZInput.GetKeyDown(KeyCode.Return) || ZInput.GetKeyDown(KeyCode.KeypadEnter))
        {
            Action<string> done = m_onDone;
            string text = m_text;
            Hide();
            done?.Invoke(text);
        }
    }
}

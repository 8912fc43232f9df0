// Stand-in for the game's MessageHud: the messages the game shows the player. A Center message shows in the middle
// of the screen for a few seconds. Every message shown is kept in m_shown, in order, for the host to read.
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class MessageHud : MonoBehaviour
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2,
    }

    public struct Message
    {
        public MessageType m_type;
        public string m_text;
    }

    public static MessageHud instance;

    public TMP_Text m_messageText;
    public float m_centerDuration = 4f;

    public readonly List<Message> m_shown = new List<Message>();
    private float m_centerUntil;

    private void Awake()
    {
        instance = this;
        if (!m_messageText)
        {
            Canvas canvas = GuiParts.ScreenCanvas(gameObject);
            m_messageText = GuiParts.Text("CenterMessage", canvas.transform, Screen.width * 0.5f - 400f, Screen.height * 0.3f, 800f, 60f, 24f);
        }
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null)
    {
        if (string.IsNullOrEmpty(text)) return;
        text = Localization.instance.Localize(text);
        string line = amount > 1 ? text + " x" + amount : text;
        m_shown.Add(new Message { m_type = type, m_text = text });
        if (type == MessageType.Center)
        {
            if (m_messageText) m_messageText.text = line;
            m_centerUntil = Time.time + m_centerDuration;
        }
    }

    private void Update()
    {
        if (m_messageText && m_messageText.text.Length > 0 && Time.time >= m_centerUntil) m_messageText.text = "";
    }
}

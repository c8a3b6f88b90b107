// Stand-in for the game's own assembly (Assembly-CSharp): the terminal and the HUD, whose texts
// the plugin's font swap reaches. Nothing is drawn.
using TMPro;
using UnityEngine;

public class Terminal : MonoBehaviour
{
    public TMP_Text screenText;

    private void Awake()
    {
        screenText = gameObject.AddComponent<TextMeshProUGUI>();
    }

    private void Start()
    {
        screenText.text = "Welcome to the terminal.";
    }
}

public class HUDManager : MonoBehaviour
{
    public TextMeshProUGUI tipsPanelHeader;
    public TextMeshProUGUI tipsPanelBody;

    private void Awake()
    {
        tipsPanelHeader = new GameObject().AddComponent<TextMeshProUGUI>();
        tipsPanelBody = new GameObject().AddComponent<TextMeshProUGUI>();
    }

    public void DisplayTip(string headerText, string bodyText)
    {
        tipsPanelHeader.text = headerText;
        tipsPanelBody.text = bodyText;
    }
}

/*
 * Adds chat lines to a scroll list by instantiating a prefab under contentParent. The prefab's own
 * text serves as a format template: {0} takes the user name and {1} the message. For example, a
 * template "{0}: {1}" with "Host" and "hi" becomes "Host: hi".
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChatBox : MonoBehaviour
{
    public GameObject chatPrefab;
    [SerializeField]
    private Transform contentParent;
    public TMP_InputField inputField;

    public void CreateMessage(string usrName, string message, ChatType type)
    {
        GameObject messageObj = Instantiate(chatPrefab, contentParent);
        TextMeshProUGUI text = messageObj.GetComponentInChildren<TextMeshProUGUI>();
        text.text = string.Format(text.text, usrName, message);
        // Server and facilitator messages get gray and black text; any other type keeps the colour
        // set in the prefab.
        switch (type)
        {
            case ChatType.SERVER:
                {
                    text.color = Color.gray;
                    break;
                }
            case ChatType.FACILITATOR:
                {
                    text.color = Color.black;
                    break;
                }
        }
    }
}

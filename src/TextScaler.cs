/*
 * Sets a TextMeshPro UI label's font size to textScaleFactor times the screen DPI every frame,
 * with 92 as the floor, so an unknown DPI of 0 gives 92 × factor.
 */
using TMPro;
using UnityEngine;

[ExecuteInEditMode]
public class TextScaler : MonoBehaviour
{
    TextMeshProUGUI textMeshPro;
    public float textScaleFactor = 1;

    void Awake()
    {
        textMeshPro = GetComponent<TextMeshProUGUI>();
    }

    void Update()
    {
        if (textMeshPro != null)
        {
            textMeshPro.fontSize = textScaleFactor * (Screen.dpi < 92f ? 92f : Screen.dpi);
        }
    }
}

using TMPro;
using UnityEngine;

/// <summary>
/// Flashes its text's colour while duration is above 0, counting it down in real time, then leaves the
/// colour as it was.
/// </summary>
public class TextColorFlash : MonoBehaviour
{
    public float duration;
    public Color flashColor = Color.red;
    TMP_Text text;
    Color startColor;

    void Awake()
    {
        text = GetComponent<TMP_Text>();
        startColor = text.color;
    }

    void Update()
    {
        if (duration <= 0)
            return;
        duration -= Time.unscaledDeltaTime;
        bool flashOn = duration > 0 && (int)(duration * 4) % 2 == 0;
        text.color = flashOn ? flashColor : startColor;
    }
}

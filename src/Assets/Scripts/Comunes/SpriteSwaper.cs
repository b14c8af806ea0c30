using UnityEngine;
using UnityEngine.UI;

public class SpriteSwaper : MonoBehaviour
{
    public Image targetImage; // La imagen que cambiará de sprite
    public Sprite SelectecImage; // Nuevo sprite para cuando el botón está seleccionado
    public Sprite normalImage; // Sprite original

    void OnEnable()
    {
        // While this component is enabled the target shows the selected sprite, and disabling it
        // restores the normal one.
        targetImage.sprite = SelectecImage;
    }

    void OnDisable()
    {
        targetImage.sprite = normalImage;
    }
}

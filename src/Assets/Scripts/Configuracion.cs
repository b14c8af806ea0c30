/*
 * Keeps the window out of full screen and lets a dropdown pick one of four fixed resolutions. The
 * choice is remembered in PlayerPrefs under ResolucionIndex.
 */
using UnityEngine;
using TMPro;

public class Configuracion : MonoBehaviour
{
    public TMP_Dropdown resolucionDropdown;

    void Start()
    {
        Screen.fullScreen = false;
        // Restaurar selección guardada
        int savedIndex = PlayerPrefs.GetInt("ResolucionIndex", 2);
        resolucionDropdown.value = Mathf.Clamp(savedIndex, 0, resolucionDropdown.options.Count - 1);
        resolucionDropdown.onValueChanged.AddListener(CambiarResolucion);
        AplicarConfiguracion();
    }

    void CambiarResolucion(int index)
    {
        PlayerPrefs.SetInt("ResolucionIndex", index);
        AplicarConfiguracion();
    }

    void AplicarConfiguracion()
    {
        Resolution res = GetResolucionSeleccionada(resolucionDropdown.value);
        Screen.SetResolution(res.width, res.height, false);
    }

    Resolution GetResolucionSeleccionada(int index)
    {
        switch (index)
        {
            case 0: return new Resolution { width = 1280, height = 720 };
            case 1: return new Resolution { width = 1366, height = 768 };
            case 2: return new Resolution { width = 1920, height = 1080 };
            case 3:  return new Resolution { width = 3840, height = 2160 };
            default: return new Resolution { width = 1920, height = 1080 };
        }
    }
}

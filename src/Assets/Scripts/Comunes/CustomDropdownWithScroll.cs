using TMPro;
using UnityEngine;

// Campo de ciudad o comuna con su lista desplegable, que los formularios cierran
public class CustomDropdownWithScroll : MonoBehaviour
{
    public TMP_InputField inputField;
    public GameObject listaSugerencias;

    public void CerrarDropdown()
    {
        listaSugerencias.SetActive(false);
    }
}

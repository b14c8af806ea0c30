/*
 * Exposes five TMP_Text fields for one row to fill; it has no behaviour.
 */
using TMPro;
using UnityEngine;

public class FilaItem : MonoBehaviour
{
    public TMP_Text CodInterno;
    public TMP_Text Descripcion;
    public TMP_Text PrecioUnitario;
    public TMP_Text cantidad;
    public TMP_Text Valor;
}

/*
 * Holds the inspector-assigned UI references for a discount panel: the reason and percentage
 * inputs, three price labels and a PagoHandler; it defines no behaviour.
 */
using TMPro;
using UnityEngine;


public class DescuentoHandler : MonoBehaviour
{
    [Header("Importes")]
    [Space]
    public TMP_InputField MotivoDelDescuento_text;
    public TMP_InputField PorcentajeDescuento_text;

    [SerializeField] TMP_Text PrecioActual_Text;
    [SerializeField] TMP_Text ValorDescuento_Text;
    [SerializeField] TMP_Text ValorConDescuento_Text;

    public PagoHandler pos;
}

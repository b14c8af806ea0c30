using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Columna : MonoBehaviour
{
    /// <summary>
    /// Esta clase es la que genera las columnas de las tablas para determiandas categorias como clientes, colaboradores, ots
    /// </summary>

    [SerializeField] private TMP_Text Titulo;
    public GameObject Text;
    public Transform ColumnTransform;

    /// <summary>
    /// The Text prefab needs a TMP_Text on its root. Each call appends one row at the end.
    /// </summary>
    public void AddField(string text)
    {
        GameObject n = Instantiate(Text, ColumnTransform);
        TMP_Text t = n.GetComponent<TMP_Text>();
        t.text = text;
    }
}

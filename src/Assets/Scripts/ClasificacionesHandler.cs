/*
 * Shows the brand list and the category board from data already held in DataManager, and asks
 * ApiController to reload brands, measures or categories behind a loading screen. Each list method
 * first destroys the old children of its container and then instantiates one prefab per item, so
 * calling it again after a reload replaces the rows rather than adding to them.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ClasificacionesHandler : MonoBehaviour
{
    public GameEventSO OnCargaScreen;
    public Transform MarcasTransform;
    public Transform CategoriaTransform;
    public RectTransform CategoriasContent;
    [SerializeField] private int itemWidth = 300;
    [SerializeField] private int minContentWidth = 1400;
    public HorizontalLayoutGroup HorizontalLayoutGroup;
    public ElementoDeTexto texto;
    public PanelCategoria pc;

    void OnEnable()
    {
        ListarMarcas();
        ListarCategorias();
    }

    public void RecargarMarcas()
    {
        OnCargaScreen.Raise();
        ApiController.Instance.ListarMarcas();
    }

    public void RecargarMedidas()
    {
        OnCargaScreen.Raise();
        ApiController.Instance.ListarMedidas();
    }

    public void RecargarCategorias()
    {
        OnCargaScreen.Raise();
        ApiController.Instance.ListarCategorias();
    }

    public void ListarCategorias()
    {
        LimpiarLista(CategoriaTransform);
        if (DataManager.Instance.categorias.Count == 0) {
            return;
        }

        // Calcular ancho requerido
        int requiredWidth = DataManager.Instance.categorias.Count * itemWidth + 5; // 5 por si acaso

        Debug.Log("TOTAL CATEGORIAS :" + DataManager.Instance.categorias.Count);

        if (requiredWidth < minContentWidth) {
            requiredWidth = minContentWidth;
        }

        CategoriasContent.sizeDelta = new Vector2(requiredWidth, CategoriasContent.sizeDelta.y);

        for (int i = 0; i < DataManager.Instance.categorias.Count; i++) {
            Categoria cat = DataManager.Instance.categorias[i];
            PanelCategoria panel = Instantiate(pc, CategoriaTransform);
            panel.SetText(cat.Nombre);

            foreach (var item in cat.Subcategorias) {
                Instantiate(texto, panel.transform).SetText(item.Nombre);
            }
        }

        // Forces the layout group to place the new panels now, using the width set above.
        HorizontalLayoutGroup.CalculateLayoutInputHorizontal();
        HorizontalLayoutGroup.SetLayoutHorizontal();
    }

    public void ListarMarcas()
    {
        if (DataManager.Instance.marcas.Count == 0) {
            LimpiarLista(MarcasTransform);
            return;
        }
        LimpiarLista(MarcasTransform);
        Debug.Log("Listar");
        for (int i = 0; i < DataManager.Instance.marcas.Count; i++) {
            Marca c = DataManager.Instance.marcas[i];
            Instantiate(texto, MarcasTransform).SetText(c.Nombre);
        }
    }

    /// <summary>
    /// Destroy is deferred to the end of the frame, so childCount stays fixed during the loop and
    /// every child is removed.
    /// </summary>
    public void LimpiarLista(Transform parent)
    {
        for (int i = 0; i < parent.childCount; i++) {
            Destroy(parent.GetChild(i).gameObject);
        }
    }

}

/*
 * Fills a table with provider rows from DataManager.Instance.proveedores, after asking
 * ApiController for the list each time the object is enabled. Each refresh first removes the
 * earlier rows, keeping the table's first child, then instantiates one row per provider with
 * alternating background colours.
 */
using UnityEngine;
using TMPro;

public class ProveedoresHandler : MonoBehaviour
{
    public GameEventSO OnCargaScreen;

    [SerializeField] public Proveedor proveedorSeleccionado;
    public Color oddColor;
    public Color evenColor;
    public FilaProveedor proveedorPrefab;
    public Transform ColumnTransform;
    private void OnEnable() 
    {
        // Cargar los proveedores desde la API
        SolicitarListaProveedores();
    }

    public void ConsultarMasDatosProveedor(int id)
    {
    }

    /***************************** Proveedores ****************************/
    // Hacer una solicitud para obtener todos los proveedores de la BD
    public void SolicitarListaProveedores()
    {
        ApiController.Instance.ListarProveedores();
    }

    // Método llamado por ApiController con los proveedores registrados
    public void ListarProveedores()
    {
        LimpiarLista();
        
        // An empty list leaves the table holding only its first child.
        if (DataManager.Instance.proveedores.Count == 0)
            return;

        for (int i = 0; i < DataManager.Instance.proveedores.Count; i++)
        {
            Proveedor p = DataManager.Instance.proveedores[i];
            FilaProveedor _row = Instantiate(proveedorPrefab, ColumnTransform);
            int pos = i+1;
            PopularDatosProveedor(pos, _row, p);

            // The colour follows the zero-based index, so row number 1 (i = 0) gets evenColor and
            // row number 2 gets oddColor.
            if (i % 2 == 0)
            {
                _row.Background.color = evenColor;
            }
            else
            {
                _row.Background.color = oddColor;
            }
        }

    }

    /***************************** UI Utils ****************************/

    private void PopularDatosProveedor(int pos, FilaProveedor f, Proveedor p)
    {
        f.Numero.text = pos.ToString();
        f.IdProveedor.text = p.Id.ToString();
        f.Rut.text = p.Empresa.rut_empresa;
        f.Nombre.text = p.Empresa.razon_social;
        f.CantidadProductos.text = p.IdProductosProveedor.Count.ToString();
        f.Estado.text = p.Estado? "Activo" : "Inactivo";
        f.SetId(p.Id); 
    }

    public void LimpiarLista()
    {
        if(ColumnTransform.childCount > 1)
        {
            // Starting at 1 keeps the first child. Unity's Destroy takes effect at the end of the
            // frame, so childCount stays the same during this loop and each index still reaches a
            // row.
            for (int i = 1; i < ColumnTransform.childCount; i++)
            {
                Destroy(ColumnTransform.GetChild(i).gameObject);
            }
        }
    }
}

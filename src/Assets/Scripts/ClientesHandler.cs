/*
 * Shows the client list as paged table rows, filters it by name as the user types, and sends
 * detail queries for a selected client. The full list comes from DataManager.Instance.clientes
 * after SolicitarListaCliente asks ApiController for it; ListarClientes then keeps it both as
 * ClientesRegistrados and as the shown ClientesActuales. Filtering and single-client results
 * replace ClientesActuales, and every page change rebuilds the rows from ClientesActuales using
 * the Paginacion index range.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ClientesHandler : MonoBehaviour
{
    [Header("Paginacion")]
    [Space]
    [SerializeField] private int elementosPorPagina = 10;
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;
    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;
    Paginacion paginacion;
    public GameEventSO OnCargaScreen;

    [SerializeField] private Cliente clienteSeleccionado;

    public Color oddColor;
    public Color evenColor;
    [SerializeField] private TMP_Text OutConsultaText;
    public FilaCliente clientePrefab;
    public Transform ColumnTransform;

    public TMP_InputField searchInputField; // Asignar desde el editor
    /// <summary>
    /// ClientesRegistrados is the source for the name search; ClientesActuales is what the pages
    /// show.
    /// </summary>
    private List<Cliente> ClientesRegistrados = new List<Cliente>();
    private List<Cliente> ClientesActuales = new List<Cliente>();

    private void OnEnable()
    {
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
        // Listeners are added on enable and removed on disable, so they never stack.
        searchInputField.onValueChanged.AddListener(OnBuscarPorNombre);
        SolicitarListaCliente();
    }

    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
        searchInputField.onValueChanged.RemoveListener(OnBuscarPorNombre);
    }

    private void OnBuscarPorNombre(string textoBusqueda)
    {
        // Blank text restores a copy of the full list. Otherwise the match is a case-insensitive
        // substring test on nombre after trimming, so '  ana ' finds 'Mariana', and clients with a
        // null name are skipped.
        if (string.IsNullOrWhiteSpace(textoBusqueda)) {
            ClientesActuales = new List<Cliente>(ClientesRegistrados);
        } else {
            string filtro = textoBusqueda.Trim().ToLower();
            ClientesActuales = ClientesRegistrados.FindAll(c => c.nombre != null && c.nombre.ToLower().Contains(filtro));
        }

        // An empty result clears the rows and resets paging to zero with both buttons disabled.
        if (ClientesActuales.Count == 0) {
            RespuestaConsulta("0 Clientes encontrados.");
            LimpiarLista();
            LimpiarDatosPaginacion();
            
        } else {
            InicializarPaginacion(ClientesActuales.Count);
        }

    }

    public void SolicitarListaCliente()
    {
        OnCargaScreen.Raise();
        ApiController.Instance.ListarClientes();
    }

    public void ConsutlarMasDatosCliente(string rut)
    {
        // The stored client type decides which detail request is sent. Colaborador clients are
        // queried as persons, and an unknown type sends nothing, though the loading screen is
        // still raised.
        clienteSeleccionado = DataManager.Instance.ObtenerClientePorRut(rut);
        tipo_cliente cliente_tipo = (tipo_cliente)clienteSeleccionado.id_tipoCliente;
        switch (cliente_tipo) {
            case tipo_cliente.Empresa:
                Debug.Log("Empresa");
                ApiController.Instance.ConsultarDatosEmpresa(rut);
                break;
            case tipo_cliente.Particular:
                ApiController.Instance.ConsultarDatosPersona(rut);
                Debug.Log("Particular");
                break;
            case tipo_cliente.Colaborador:
                ApiController.Instance.ConsultarDatosPersona(rut);
                Debug.Log("Colaborador");
                break;
            default:
                break;
        }
        OnCargaScreen.Raise();
    }

    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }

    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(total, elementosPorPagina);
        totalElementosText.text = total.ToString();
        ActualizarPagina();
    }

    public void SiguientePagina()
    {
        paginacion.SiguientePagina();
        ActualizarPagina();
    }

    public void PaginaAnterior()
    {
        paginacion.PaginaAnterior();
        ActualizarPagina();
    }

    public void RespuestaConsulta(string mensaje)
    {
        Debug.Log(mensaje);
        OutConsultaText.text = mensaje;
    }

    public void ListarCliente()
    {
        LimpiarLista();
        // Shows only the single consulted client, or nothing if there is none. ClientesRegistrados
        // is left as it was, so a later name search still runs over the full list.
        ClientesActuales = new List<Cliente>();
        if (DataManager.Instance.clienteConsultado != null)
        {
            ClientesActuales.Add(DataManager.Instance.clienteConsultado);
        }
        InicializarPaginacion(ClientesActuales.Count);
    }

    public void ListarClientes()
    {
        LimpiarLista();
        if (DataManager.Instance.clientes.Count == 0)
        {
            RespuestaConsulta("0 Clietnes encontrados.");
            return;
        }
        // Both fields share the DataManager list itself, not copies. The search builds new lists,
        // so it never changes this one.
        ClientesActuales = DataManager.Instance.clientes;
        ClientesRegistrados = ClientesActuales;
        InicializarPaginacion(ClientesActuales.Count);
        ActualizarPagina();
    }

    public void ActualizarPagina()
    {
        LimpiarLista();
        if (ClientesActuales.Count == 0) {
            RespuestaConsulta("0 Clientes encontrados.");
            return;
        }
        // The buttons are disabled at the ends, so paging never steps past the first or last page.
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        int indiceInicio = paginacion.ObtenerIndiceInicio();
        int indiceFinal = paginacion.ObtenerIndiceFinal();
        
        for (int i = indiceInicio; i < indiceFinal; i++)
        {
            Cliente c = ClientesActuales[i];
            FilaCliente fila = Instantiate(clientePrefab, ColumnTransform);
            // Row number and stripe colour use the index into the whole list, not the position on
            // the page.
            int pos = i + 1;
            PopularDatosCliente(pos, fila, c);
            if (i % 2 == 0) {
                fila.Background.color = evenColor;
            }else{
                fila.Background.color = oddColor;
            }
        }

        ActualizarTextoPaginacion();
    }

    private void PopularDatosCliente(int pos,FilaCliente f , Cliente c)
    {
        // The row also keeps the Cliente itself and, through SetRut, its RUT. The booleans are
        // shown as 'Si'/'No' and 'De Alta'/'De Baja'.
        f.cliente = c;
        f.Numero.text = pos.ToString();
        f.IdCliente.text = c.id.ToString();
        f.Tipo.text = ParseTipoCliente(c.id_tipoCliente);
        f.Rut.text = c.id_rut.ToString();
        f.Nombre.text = c.nombre;
        f.Email.text = c.email;
        f.Telefono.text = c.telefono_principal;
        f.Credito.text = c.posee_credito ? "Si" : "No";
        f.Estado.text = c.estado ? "De Alta" : "De Baja";
        f.SetRut(c.id_rut);
    }

    /// <summary>
    /// Child 0 of ColumnTransform is kept and only the rows after it are destroyed. Destroy is
    /// deferred to the end of the frame, so childCount holds steady during the loop.
    /// </summary>
    public void LimpiarLista()
    {
        if (ColumnTransform.childCount > 1) {
            for (int i = 1; i < ColumnTransform.childCount; i++) {
                Destroy(ColumnTransform.GetChild(i).gameObject);
            }
        }     
    }
    public void LimpiarDatosPaginacion()
    {
        paginacion = new Paginacion(0, elementosPorPagina);
        paginaActualText.text = "0";
        TotalPaginasText.text = "0";
        totalElementosText.text = "0";

        botonPaginaSiguiente.interactable = false;
        botonPaginaAnterior.interactable = false;
    }

    /// <summary>
    /// Turns a stored type id into its label. An id outside the three known types gives an empty
    /// string.
    /// </summary>
    public string ParseTipoCliente(int num)
    {
        tipo_cliente tipo = (tipo_cliente)num;
        switch (tipo) {
            case tipo_cliente.Empresa:
                return "Empresa";
            case tipo_cliente.Particular:
                return "Particular";
            case tipo_cliente.Colaborador:
                return "Colaborador";
            default:
                return "";
        }
    }
}

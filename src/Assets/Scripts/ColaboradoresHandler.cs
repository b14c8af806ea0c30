/*
 * Lists staff members as paged table rows built from DataManager.Instance.colaboradores. Enabling
 * it requests the staff list along with branches, job positions and the services of the current
 * branch, then wires the paging buttons. ListarColaboradores takes the loaded list, and
 * InicializarPaginacion builds a Paginacion and draws the page. Each page change clears the old
 * rows and instantiates one FilaColaborador per index in the current range.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ColaboradoresHandler : MonoBehaviour
{
    public GameEventSO OnCargaScreen;
    [SerializeField] private int elementosPorPagina = 10;

    public Colaborador colaboradorSelecionado;
    public Color oddColor;
    public Color evenColor;

    public FilaColaborador filaColaborador;
    public Transform ColumnTransform;
    [SerializeField] private TMP_Text OutConsultaText;

    [Header("Paginacion")]
    [Space]
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosText;
    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;
    Paginacion paginacion;

    /// <summary>
    /// Once ListarColaboradores runs, both fields point at the DataManager list itself. Nothing
    /// here filters it, so they then hold the same list.
    /// </summary>
    private List<Colaborador> ColaboradoresRegistrados = new List<Colaborador>();
    private List<Colaborador> ColaboradoresActuales = new List<Colaborador>();


    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    private void OnEnable()
    {
        SolicitarListaColaboradores();
        ApiController.Instance.ListarSucursales();
        ApiController.Instance.ListarCargos();
        // This call needs sucursalActual to be set before the component is enabled.
        ApiController.Instance.ObtenerServicios(DataManager.Instance.sucursalActual.id);
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
    }

    public void SolicitarListaColaboradores()
    {
        OnCargaScreen.Raise();
        ApiController.Instance.ListarColaboradores();
    }

    public void ListarColaboradores()
    {
        LimpiarLista();
        if (DataManager.Instance.colaboradores.Count == 0) {
            RespuestaConsulta("0 Colaboradores encontrados.");
            return;
        }
        ColaboradoresRegistrados = DataManager.Instance.colaboradores;
        ColaboradoresActuales = ColaboradoresRegistrados;
        InicializarPaginacion(ColaboradoresActuales.Count);
        ActualizarPagina();
    }

    public void ActualizarPagina()
    {
        LimpiarLista();
        if (ColaboradoresActuales.Count == 0) {
            RespuestaConsulta("0 Colaboradores encontrados.");
            return;
        }

        // The buttons are disabled at the first and last page, so paging cannot step outside the
        // list.
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        int indiceInicio = paginacion.ObtenerIndiceInicio();
        int indiceFinal = paginacion.ObtenerIndiceFinal();

        for (int i = indiceInicio; i < indiceFinal; i++) {
            Colaborador c = ColaboradoresActuales[i];
            FilaColaborador fila = Instantiate(filaColaborador, ColumnTransform);
            // Row number and stripe parity come from the index into the whole list rather than the
            // position on the page.
            int pos = i + 1;
            PopularDatosColaborador(pos, fila, c);
            if (i % 2 == 0) {
                fila.Background.color = evenColor;
            }
            else {
                fila.Background.color = oddColor;
            }
        }

        ActualizarTextoPaginacion();
    }

    public void LimpiarLista()
    {
        // The first child of ColumnTransform is kept and every later row is destroyed. Because
        // Destroy waits until the end of the frame, the child count stays steady through the loop.
        if (ColumnTransform.childCount > 1) {
            for (int i = 1; i < ColumnTransform.childCount; i++) {
                Destroy(ColumnTransform.GetChild(i).gameObject);
            }
        }
    }

    /// <summary>
    /// Reads through Persona.Contacto, Cargo and Sucursal, so each colaborador needs all of them
    /// loaded. SetId also passes the id to the row.
    /// </summary>
    private void PopularDatosColaborador(int pos, FilaColaborador f, Colaborador c)
    {

        f.Numero.text = pos.ToString();
        f.IdColaborador.text = c.id.ToString();
        f.Nombre.text = c.Persona.nombre_completo;
        f.Rut.text = c.rut_persona;
        f.Cargo.text = c.Cargo.cargo;
        f.Sucursal.text = c.Sucursal.Nombre;
        f.Email.text = c.Persona.Contacto.email;
        f.Telefono.text = c.Persona.Contacto.telefono_principal;
        f.Estado.text = c.estado ? "De Alta" : "De Baja";
        f.SetId(c.id);
    }

    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }

    /// <summary>
    /// Called for every fresh list; it sets the total text and draws the page right away.
    /// </summary>
    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(total, elementosPorPagina);
        totalElementosText.text = total.ToString();
        ActualizarPagina();
    }

    public void RespuestaConsulta(string mensaje)
    {
        Debug.Log("RespuestaConsulta " + mensaje);
        OutConsultaText.text = mensaje;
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


}

/*
 * Runs the panel for creating and editing a service. On enable it fills the category, plaza and
 * branch dropdowns from DataManager and preselects the current user's plaza and branch.
 * FormularioAltaServicio opens an empty form with the branch picker. FormularioModificarServicio
 * loads an existing service, shows its values and asks ApiController for its active discounts,
 * which ListarDescuentos later draws as rows. CalcularBonificacionTotal keeps the
 * BonificacionTotal field up to date from the form. AltaServicio and ModificarServicio validate
 * the inputs into ServicioIngresado, then send it or show the collected warnings through the Modal
 * event.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class VistaServicio : MonoBehaviour
{

    [SerializeField] TMP_Text Titulo, CodServicio, NombrePlaza,  NombreSucursal, OutConsultaText, BonificacionTotalText;
    [SerializeField] DropdownControllerWithSearch PlazasDropdown;
    [SerializeField] DropdownControllerWithSearch SucursalDropdown;
    [SerializeField] DropdownControllerWithSearch CategoriaDropdown;
    [SerializeField] Campo NombreServicio_field, DescripcionServicio_field, PrecioNeto_field,BonificacionValor_field, BonificacionPorcentaje_field, HH_field;
    /// <summary>
    /// LimpiarFormulario clears only the fields listed here, not every Campo field above.
    /// </summary>
    [SerializeField] Campo[] Campos;
    public GameEventStringSO Modal;
    /// <summary>
    /// Filled by the two validators, one comma-ended message per problem, and turned into a
    /// sentence by AltaServicio or ModificarServicio before it is raised.
    /// </summary>
    private string warning;

    // Cambiar entre Sucursal y Datos
    public GameObject SeleccionSucursalPanel, DatosSucursalPanel;

    // Botones 
    [Header("Botones")]
    [SpaceAttribute]
    [SerializeField] GameObject[] Botones;
    /// <summary>
    /// These are switched on one at a time after DesactivarBotones has hidden everything in
    /// Botones.
    /// </summary>
    [SerializeField] GameObject BotonAlta, BotonGuardar;

    //Descuentos
    [Header("Descuento")]
    [SpaceAttribute]
    public GameObject DescuentosPanel, CargaDescuentosPanel, BotonCrearDescuento;
    public Transform descuentoContent;
    public FilaDescuentoProducto filaDescuentoProducto;
    [SerializeField] TMP_Text descuentoOutText;
    public Color oddColor, evenColor;

    // Bonificacion
    private decimal BonificacionTotal = 0;

    
    // Servicio
    private AltaModificarServicioViewModel ServicioIngresado = new AltaModificarServicioViewModel();
    /// <summary>
    /// The service being edited; its Id and IdSucursal are copied into ServicioIngresado when a
    /// change is validated.
    /// </summary>
    private Servicio ServicioSeleccionado = new Servicio();

    // Inict del Panel
    private void OnEnable()
    {
        // Categories and plazas must be filled before SelectById can find the current user's
        // plaza. Because PopulateDropdownTipoServico runs first, a message it writes to
        // OutConsultaText can be overwritten by the later sucursal fill.
        PopulateDropdownTipoServico();
        PopulateDropdownPlazas();
        SucursalDropdown.InitializeWithNoOptions();
        // Registered on every enable and removed in OnDisable, so a panel that is shown repeatedly
        // keeps a single listener.
        PlazasDropdown.OnValueChanged.AddListener(OnPlazaDropdownValueChanged);
        BonificacionTotal = 0;
        BonificacionTotalText.text = "";

        // Selecionamos la Plaza y Sucursal del usaurio actual
        PlazasDropdown.SelectById(DataManager.Instance.sucursalActual.Plaza.Id);
        // Fills branches explicitly for the plaza chosen on the line above, so the branch can be
        // selected whether or not that selection raised the change event.
        PopulateDropdownSucursales();
        SucursalDropdown.SelectById(DataManager.Instance.sucursalActual.id);
    }

    // Cuando se cierra el panel
    private void OnDisable(){
        // Without this, each later OnEnable would add another listener and refill the branches
        // once per copy.
        PlazasDropdown.OnValueChanged.RemoveListener(OnPlazaDropdownValueChanged);
    }

    //Desplega el panel
    public void FormularioAltaServicio(){
        // Create mode: the branch is chosen through the dropdown panel, and discounts stay hidden
        // because the service does not exist yet.
        Titulo.text = "Crear Servicio";
        LimpiarFormulario();
        DesactivarBotones();
        DatosSucursalPanel.SetActive(false);
        SeleccionSucursalPanel.SetActive(true);
        BotonAlta.SetActive(true);
        DescuentosPanel.SetActive(false);
    }

    //Desplega el panel
    public void FormularioModificarServicio(int id){
        Titulo.text = "Modificar Servicio";
        LimpiarFormulario();
        DesactivarBotones();
        DatosSucursalPanel.SetActive(true);
        SeleccionSucursalPanel.SetActive(false);
        // Also shared through DataManager.ServicioConsultado so other code can reach the service
        // being edited.
        ServicioSeleccionado = DataManager.Instance.ObtenerServicioPorId(id);
        DataManager.Instance.ServicioConsultado = ServicioSeleccionado;
        BotonGuardar.SetActive(true);
        DescuentosPanel.SetActive(true);
        CargarDatosServicios();
        SolicitarDescuentos();
    }

    /// <summary>
    /// Copies the selected service into the form. Plaza and branch names are looked up from the
    /// service's own IdSucursal, not from the dropdowns.
    /// </summary>
    public void CargarDatosServicios(){
        CodServicio.text = ServicioSeleccionado.Id.ToString();
        int idSucursal = ServicioSeleccionado.IdSucursal;

        NombrePlaza.text = DataManager.Instance.ObtenerNombrePlazaPorIdSucursal(idSucursal);
        NombreSucursal.text = DataManager.Instance.ObtenerNombreSucursalPorId(idSucursal);
        // A missing percentage shows as "0" instead of an empty field.
        float bonifPorcentaje = ServicioSeleccionado.BonificacionPorcentaje.GetValueOrDefault();
        BonificacionPorcentaje_field.SetInput(bonifPorcentaje.ToString());
        BonificacionValor_field.SetInput(ServicioSeleccionado.BonificacionValor.ToString());
        CategoriaDropdown.SelectById(ServicioSeleccionado.IdTipoServicio);
        NombreServicio_field.SetInput(ServicioSeleccionado.Nombre);
        DescripcionServicio_field.SetInput(ServicioSeleccionado.Descripcion);
        PrecioNeto_field.SetInput(ServicioSeleccionado.Precio.ToString());
        HH_field.SetInput(ServicioSeleccionado.Minutos.ToString());
        decimal bonifTotal = ServicioSeleccionado.BonificacionTotal.GetValueOrDefault();
        // es-ES N0 uses dots for thousands and no decimals, so 2500.6 shows as "2.501".
        BonificacionTotalText.text = bonifTotal.ToString("N0",CultureInfo.GetCultureInfo("es-ES"));
    }

    public void SolicitarDescuentos(){
        Debug.Log("SolicitarDescuentos");
        CargaDescuentosPanel.SetActive(true);
        // Shows the loading panel, which ListarDescuentos hides again. The branch sent is the
        // user's current branch, not the service's IdSucursal.
        ApiController.Instance.ObtenerDescuentosActivosPorServicioYSucursal(ServicioSeleccionado.Id, DataManager.Instance.sucursalActual.id);
    }

    // Lista Listado de descuento
    public void ListarDescuentos(){
        CargaDescuentosPanel.SetActive(false);
        Debug.Log("ListarDescuentos");
        // Old rows go first so that repeated listings do not pile up.
        LimpiarLista(descuentoContent);

        if(DataManager.Instance.descuentosServiciosParticular.Count == 0 ){
            descuentoOutText.text = "0 Descuentos encontrados.";
            return;
        }else{
            descuentoOutText.text = "";

        }
        Debug.Log("Listar Descuentos");
        for (int i = 0; i < DataManager.Instance.descuentosServiciosParticular.Count; i++)
        {
            DescuentoActivoServicioViewModel descuentoActual = DataManager.Instance.descuentosServiciosParticular[i];
            FilaDescuentoProducto fila = Instantiate(filaDescuentoProducto, descuentoContent);
            int numFila = i + 1;
            PopulateDatosDescuento(numFila, fila, descuentoActual);
            // i is zero-based, so the row numbered 1 gets evenColor and rows then alternate.
            if (i % 2 == 0)
            {
                fila.Background.color = evenColor;
            }else{
                fila.Background.color = oddColor;
            }
        }


    }

    private void PopulateDatosDescuento(int pos, FilaDescuentoProducto f, DescuentoActivoServicioViewModel s){
        decimal precioNeto = ServicioSeleccionado.Precio;
        // With Precio 20000 and 15 percent off, descuentoValor is 3000 and costoFinal is 17000.
        decimal descuentoValor = precioNeto * ((decimal)s.PorcentajeDescuento / 100);
        decimal costoFinal = precioNeto - descuentoValor;

        f.SetId(s.IdDescuento);
        f.Numero.text = pos.ToString();
        f.Descuento.text = s.NombreDescuento;
        f.Procentaje.text = s.PorcentajeDescuento.ToString() + "%";
        f.Fecha.text = s.FechaModificacion.ToString("dd-MM-yyyy");
        // F0 rounds to whole units with no group separators, unlike the N0 es-ES format used for
        // the bonus total.
        f.ValorConDescuento.text = costoFinal.ToString("F0");
    }

    public void DarBajaDescuento(int id){

        // The id is looked up in DataManager's discount list, and that entry's IdDescuento is what
        // ApiController receives.
        DescuentoActivoServicioViewModel descuento = DataManager.Instance.ObtenerDescuentoServicioParticularPorId(id);
        ApiController.Instance.DarBajaDescuento(descuento.IdDescuento);
    }

    // Limpiar Lista 
     public void LimpiarLista(Transform content)
    {
        // Child 0 of content is always kept; only the children after it are removed.
        if (content.childCount > 1)
        {
            for (int i = 1; i < content.childCount; i++)
            {
                // Unity's Destroy takes effect at the end of the frame, so childCount does not
                // shrink while this loop runs.
                Destroy(content.GetChild(i).gameObject);
            } 
        } 
    }



     // Dropdown
    public void CerrarDropdowns(){
        PlazasDropdown.CerrarDropdown();
        SucursalDropdown.CerrarDropdown();
        CategoriaDropdown.CerrarDropdown();
    }

    // Limpia el Formulario
    public void LimpiarFormulario(){
        foreach (var campo in Campos)
        {
            campo.LimpiarInput();
        }
    }

    // Buscar Plazas
    public void PopulateDropdownPlazas(){
        List<DropdownOption> options = new();
        foreach (var p in DataManager.Instance.Plazas)
        {
            // The plaza Id becomes the option id, which SelectById and SelectedId later match
            // against.
            DropdownOption option = new DropdownOption(p.NombrePlaza, p.Id);
            options.Add(option);
        }

        PlazasDropdown.SetOptions(options);

    }

   

    // Valida los campos del formulario del Servicio
    public bool ValidarModificarServicio(){
        // Each check runs even after one fails, so the warning lists every problem at once.
        // ServicioIngresado is rebuilt from scratch on each call.
        bool valido = true;
        ServicioIngresado = new AltaModificarServicioViewModel();
        warning = "Revisar los siguientes valores: ";
        // In edit mode the branch and Id come from the loaded service, because the branch dropdown
        // panel is hidden.
        ServicioIngresado.IdSucursal = ServicioSeleccionado.IdSucursal;
        ServicioIngresado.Id = ServicioSeleccionado.Id;
        // Obtenemos los datos
        string NombreServicio = NombreServicio_field.GetInput();
        string DescripcionServicio = DescripcionServicio_field.GetInput();
        string PrecioNeto = PrecioNeto_field.GetValue();
        string BonificacionPorcentaje = BonificacionPorcentaje_field.GetValue();
        string BonificacionValor = BonificacionValor_field.GetValue();
        string HH = HH_field.GetInput();

          // Campos Numericos
        if(!string.IsNullOrEmpty(BonificacionValor)){
            // Convert.ToDecimal uses the current culture and throws a FormatException on text that
            // is not a number.
            ServicioIngresado.BonificacionValor = Convert.ToDecimal(BonificacionValor);
        }else{
            ServicioIngresado.BonificacionValor = null;
        }
 
        if(BonificacionPorcentaje != ""){
            // A value that does not parse becomes 0, not null. A null string takes this branch
            // too, because only "" counts as empty here.
            ServicioIngresado.BonificacionPorcentaje = float.TryParse(BonificacionPorcentaje, out float r) ? r : 0;
        }else{
            ServicioIngresado.BonificacionPorcentaje = null;
        }

        if(!string.IsNullOrEmpty(PrecioNeto)){
            ServicioIngresado.Precio = Convert.ToDecimal(PrecioNeto);
        }else{
            warning += "El precio neto no puede estar vacío,";
            valido = false;
        }

        // Campos de Texto
        if(!string.IsNullOrEmpty(NombreServicio)){
            ServicioIngresado.Nombre = NombreServicio;
        }else{
            warning += "Debe ingresar un nombre para el servicio,";
            valido = false;
        }

        if(!string.IsNullOrEmpty(DescripcionServicio)){
            ServicioIngresado.Descripcion = DescripcionServicio;
        }else{
            warning += "Debe ingresar una descripción para el servicio,";
            valido = false;
        }

        if(!string.IsNullOrEmpty(HH)){
            ServicioIngresado.Minutos = Convert.ToInt32(HH);
        }else{
            warning += "HH en minutos, no puede estar vacío,";
            valido = false;
        }

        // Dropdowns
        if(CategoriaDropdown.SelectedId == null|| CategoriaDropdown.SelectedId == -1){
            warning += "Debe seleccionar una categoria,";
            valido = false;
        }else{
            ServicioIngresado.IdTipoServicio = (int)CategoriaDropdown.SelectedId;
        }
         // Holds whatever CalcularBonificacionTotal last computed, or 0 if it has not run since
         // the panel was last enabled.
         ServicioIngresado.BonificacionTotal = BonificacionTotal;
        return valido;


    }


    // Valida los campos del formulario del Servicio
    public bool ValidarAltaServicio(){
        // Same checks as the edit form, except that the branch must come from SucursalDropdown,
        // where null or -1 means nothing is chosen.
        bool valido = true;
        ServicioIngresado = new AltaModificarServicioViewModel();
        warning = "Revisar los siguientes valores: ";
       
        // Obtenemos los datos
        string NombreServicio = NombreServicio_field.GetInput();
        string DescripcionServicio = DescripcionServicio_field.GetInput();
        string PrecioNeto = PrecioNeto_field.GetValue();
        string BonificacionPorcentaje = BonificacionPorcentaje_field.GetValue();
        string BonificacionValor = BonificacionValor_field.GetValue();
        string HH = HH_field.GetInput();

          // Campos Numericos
        if(!string.IsNullOrEmpty(BonificacionValor)){
            ServicioIngresado.BonificacionValor = Convert.ToDecimal(BonificacionValor);
        }else{
            ServicioIngresado.BonificacionValor = null;
        }
 
        if(BonificacionPorcentaje != ""){
            ServicioIngresado.BonificacionPorcentaje = float.TryParse(BonificacionPorcentaje, out float r) ? r : 0;
        }else{
            ServicioIngresado.BonificacionPorcentaje = null;
        }

        if(!string.IsNullOrEmpty(PrecioNeto)){
            ServicioIngresado.Precio = Convert.ToDecimal(PrecioNeto);
        }else{
            warning += "El precio neto no puede estar vacío,";
            valido = false;
        }

        // Campos de Texto
        if(!string.IsNullOrEmpty(HH)){
            ServicioIngresado.Minutos = Convert.ToInt32(HH);
        }else{
            warning += "HH en minutos, no puede estar vacío,";
            valido = false;
        }

        if(!string.IsNullOrEmpty(NombreServicio)){
            ServicioIngresado.Nombre = NombreServicio;
        }else{
            warning += "Debe ingresar un nombre para el servicio,";
            valido = false;
        }

        if(!string.IsNullOrEmpty(DescripcionServicio)){
            ServicioIngresado.Descripcion = DescripcionServicio;
        }else{
            warning += "Debe ingresar una descripción para el servicio,";
            valido = false;
        }

        // Dropdowns
        if(SucursalDropdown.SelectedId == null|| SucursalDropdown.SelectedId == -1){
            warning += "Debe seleccionar una sucursal,";
            valido = false;
        }else{
            // SelectedId is nullable, so the cast is made only after both empty cases have been
            // ruled out.
            ServicioIngresado.IdSucursal = (int)SucursalDropdown.SelectedId;
        }

        if(CategoriaDropdown.SelectedId == null|| CategoriaDropdown.SelectedId == -1){
            warning += "Debe seleccionar una categoria,";
            valido = false;
        }else{
            ServicioIngresado.IdTipoServicio = (int)CategoriaDropdown.SelectedId;
        }
        ServicioIngresado.BonificacionTotal = BonificacionTotal;
        return valido;


    }

    // Calculo de Bonificción total
    public void CalcularBonificacionTotal(){
        decimal precio = 0m;
        decimal bonifV =  0m;
        decimal bonifP = 0m;

        // Reads the raw inputs and parses them as es-ES, where a comma is the decimal mark and a
        // dot groups thousands.
        string precioStr = PrecioNeto_field.GetInput();
        string bonifVStr = BonificacionValor_field.GetInput();
        string bonifPStr = BonificacionPorcentaje_field.GetInput();
        // Manejar posible null
        CultureInfo es = CultureInfo.GetCultureInfo("es-ES");
        var estilos = NumberStyles.Number; // admite negativo, decimales con coma, separadores miles

        // Empty or unreadable inputs count as 0, so a partly filled form still gives a total.
        if (!decimal.TryParse(precioStr, estilos, es, out precio)) precio = 0m;
        if (!decimal.TryParse(bonifVStr, estilos, es, out bonifV)) bonifV = 0m;
        if (!decimal.TryParse(bonifPStr, estilos, es, out bonifP)) bonifP = 0m;

        // Precio "10.000" with 15 percent gives 1500, and a fixed value of 500 brings the total to
        // 2000, shown as "2.000".
        var bonifPorPorcentaje = precio * (bonifP / 100m);
        BonificacionTotal = bonifV + bonifPorPorcentaje; // decimal
        BonificacionTotalText.text = BonificacionTotal.ToString("N0", es);
    }



    //Modificar Servicio
    public void ModificarServicio(){
       
        if(ValidarModificarServicio()){
            // The edit is sent through the same ApiController.AltaServicio call used for creation;
            // the model differs only by the carried-over Id and IdSucursal.
            ApiController.Instance.AltaServicio(ServicioIngresado);
        }else{
            // Swaps the last comma for a period, so "Revisar los siguientes valores: Debe ingresar
            // un nombre para el servicio," ends in "servicio.".
            warning = warning.TrimEnd(',') + ".";
            Modal.Raise(warning);
        }


    }

    // Alta Servicio
     public void AltaServicio(){
       
        if(ValidarAltaServicio()){
            // A new service has no Id set; the branch comes from the dropdown check in
            // ValidarAltaServicio.
            ApiController.Instance.AltaServicio(ServicioIngresado);
        }else{
            warning = warning.TrimEnd(',') + ".";
            Modal.Raise(warning);
        }


    }
    

    // Ddopdown Sucursales
    public void PopulateDropdownSucursales(){
       List<DropdownOption> options = new();
        // Needs a selected plaza, because .Value on an empty nullable throws
        // InvalidOperationException.
        int idPlaza = PlazasDropdown.SelectedId.Value;

        List<Sucursal> sucursales = DataManager.Instance.ObtenerSucursalesPorPlaza(idPlaza);
        if (sucursales == null || sucursales.Count <= 0)
        {
            // This message shares OutConsultaText with the category fill, so whichever ran last
            // decides what is shown.
            OutConsultaText.text = "No hay sucursales disponibles";
        }else{
            OutConsultaText.text = "";
        }

        foreach (var s in sucursales)
        {
            DropdownOption option = new DropdownOption(s.Nombre,s.id);
            options.Add(option);
        }
        SucursalDropdown.SetOptions(options);
    }

    // Dropdow Categoria Servicio
    public void PopulateDropdownTipoServico(){

        List<DropdownOption> options = new();
        List<TipoServicio> categorias = DataManager.Instance.tiposServicios;
        if (categorias == null || categorias.Count <= 0)
        {
            OutConsultaText.text = "No hay Categorias disponibles";
        }else{
            OutConsultaText.text = "";
        }


        foreach (var c in categorias)
        {
            DropdownOption option = new DropdownOption(c.TipoServicioNombre,c.Id);
           
            options.Add(option);
        }

        CategoriaDropdown.SetOptions(options);
    }

    private void OnPlazaDropdownValueChanged(int? selectedId)
    {
        // A cleared plaza selection leaves the branch list as it was.
        if (selectedId.HasValue)
        {
            PopulateDropdownSucursales();
        }
    }

    // desactiva los botones para mostrar el que correponda
    public void DesactivarBotones(){
        // Hides every button in Botones so that each form can then turn on only its own action
        // button.
        foreach (var boton in Botones)
        {
            boton.SetActive(false);
        }
    }



}

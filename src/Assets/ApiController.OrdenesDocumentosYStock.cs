/*
 * Talks to the backend for work orders, operator services, vehicles, sale and purchase documents,
 * products, stock locations, stock and negocio records, mostly through public methods that start a
 * coroutine. Each coroutine builds a POST or GET request with CreateRequestData on DEFAULT_API
 * plus a route constant, waits for the response, parses it with SimpleJSON and checks its success
 * flag. On success the objetoGenerico payload goes through a private mapper into the matching
 * DataManager.Instance list or field, and then a GameEvent usually tells listeners the data is
 * ready. On failure or an exception a Modal event carries the message, and OffCargaScreen is
 * raised on the way out so the loading screen can close.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;

public partial class ApiController : MonoBehaviour
{
    /// <summary>
    /// Fetches the current week's work orders for one branch: it posts IdSucursal to
    /// TRAER_OTS_SEMANA, rebuilds DataManager.Instance.ordenesConsultadas from objetoGenerico
    /// through ConvertirJSONAOrden and raises OrdenesRecibidas.
    /// </summary>
    private IEnumerator ObtenerOrdenesSemanaActualAPI(int idSucursal)
    {
        string uri = DEFAULT_API + TRAER_OTS_SEMANA;
        var payload = new IdSucursalViewModel { IdSucursal = idSucursal };

        // The using declaration disposes the request when the coroutine finishes, after the catch
        // and the last OffCargaScreen. The yield suspends the coroutine until SendWebRequest
        // completes.
        using var ordenRequest = CreateRequestData(uri, RequestType.POST, payload);
        yield return ordenRequest.SendWebRequest();

        // The request's result code is never inspected; only the success flag in the body picks
        // the branch below.
        var json = ordenRequest.downloadHandler.text;

        try
        {
            // The cast throws InvalidCastException when the body parses to something other than a
            // JSON object, and that lands in the catch below as a modal message.
            var result = (JSONObject)JSON.Parse(json);

            // A false success leaves ordenesConsultadas as it was, so screens keep the previous
            // orders next to the error modal.
            if (!result["success"].AsBool)
            {
                Modal.Raise(result["error"]);
            }
            else
            {
                // Clearing happens only after success is confirmed, so the list then holds exactly
                // this response's orders; an empty objetoGenerico array leaves it empty but still
                // raises OrdenesRecibidas.
                DataManager.Instance.ordenesConsultadas.Clear();
                var ordenesDeTrabajo = result["objetoGenerico"].AsArray;
                foreach (var ordenNode in ordenesDeTrabajo)
                {
                    var ot = ConvertirJSONAOrden(ordenNode);
                    DataManager.Instance.ordenesConsultadas.Add(ot);
                }
                // Raised after the loop so listeners read a complete list.
                OrdenesRecibidas.Raise();
            }

            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise("Error en ObtenerOrdenesSemanaActualAPI: " + ex.Message);
        }
        // OffCargaScreen is raised inside the try or the catch and once more here, so each run
        // raises it twice whichever path it takes.
        OffCargaScreen.Raise();
    }

    /// <summary>
    /// Same flow as ObtenerOrdenesSemanaActualAPI with the TRAER_OTS route. Both write the same
    /// list and raise the same OrdenesRecibidas, so a listener cannot tell which query filled it,
    /// and if both run at once the response handled last wins.
    /// </summary>
    private IEnumerator ObtenerTodasLasOrdenesAPI(int idSucursal)
    {
        string uri = DEFAULT_API + TRAER_OTS;
        var payload = new IdSucursalViewModel { IdSucursal = idSucursal };

        using var ordenRequest = CreateRequestData(uri, RequestType.POST, payload);
        yield return ordenRequest.SendWebRequest();

        var json = ordenRequest.downloadHandler.text;

        try
        {
            var result = (JSONObject)JSON.Parse(json);

            if (!result["success"].AsBool)
            {
                Modal.Raise(result["error"]);
            }
            else
            {
                DataManager.Instance.ordenesConsultadas.Clear();
                var ordenesDeTrabajo = result["objetoGenerico"].AsArray;
                foreach (var ordenNode in ordenesDeTrabajo)
                {
                    var ot = ConvertirJSONAOrden(ordenNode);
                    DataManager.Instance.ordenesConsultadas.Add(ot);
                }
                OrdenesRecibidas.Raise();
            }
            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise("Error en ObtenerTodasLasOrdenesAPI: " + ex.Message);
        }
        OffCargaScreen.Raise();
    }

    /// <summary>
    /// Maps one work order node to an OrdenDeTrabajo, including its Carro ListaItem and that cart's
    /// items. It throws on any date it cannot parse; every caller runs it inside a try and reports
    /// the exception as a modal.
    /// </summary>
    private OrdenDeTrabajo ConvertirJSONAOrden(JSONNode ordenNode)
    {
        // FechaEntrada, FechaModificacion and the cart's fechaModificacion go through
        // DateTime.Parse with the current culture, so they must be present and readable.
        // FechaSalida is parsed only when its node does not compare equal to null and stays null
        // otherwise. NumeroDocumento also checks IsNull, so a JSON null gives a null int instead
        // of AsInt's result. ValorServicios passes through double before the decimal cast.
        var ot = new OrdenDeTrabajo
        {
            Id = ordenNode["id"].AsInt,
            IdCliente = ordenNode["idCliente"].AsInt,
            IdVehiculo = ordenNode["idVehiculo"].AsInt,
            FechaEntrada = DateTime.Parse(ordenNode["fechaEntrada"]),
            FechaSalida = ordenNode["fechaSalida"] != null
                            ? DateTime.Parse(ordenNode["fechaSalida"])
                            : (DateTime?)null,
            FechaModificacion = DateTime.Parse(ordenNode["fechaModificacion"]),
            IdEstadoOT = ordenNode["idEstadoOT"].AsInt,
            IdListaItem = ordenNode["idListaItem"].AsInt,
            IdSupervisor = ordenNode["idSupervisor"].AsInt,
            IdSucursal = ordenNode["idSucursal"].AsInt,
            Comentario = ordenNode["comentario"],
            ComentarioSalida = ordenNode["comentarioSalida"],
            TiempoEstimado = ordenNode["tiempoEstimado"].AsInt,
            ValorServicios = (decimal)ordenNode["valorServicios"].AsDouble,
            NumeroOrden = ordenNode["numeroOrden"].AsInt,
            RutCliente = ordenNode["rutCliente"],
            IdTipoCliente = ordenNode["idTipoCliente"].AsInt,
            NumeroDocumento = (ordenNode["numeroDocumento"] != null && !ordenNode["numeroDocumento"].IsNull)
                               ? ordenNode["numeroDocumento"].AsInt
                               : (int?)null,
            Patente = ordenNode["patente"],
            Kilometraje = ordenNode["kilometraje"].AsInt,
            KilometrajeSalida = ordenNode["kilometrajeSalida"].AsInt,
            Marca = ordenNode["marca"],
            Year = ordenNode["year"].AsShort,
            Version = ordenNode["version"],
            Modelo = ordenNode["modelo"],
            Motor = ordenNode["motor"],
            Chassis = ordenNode["chassis"],
            Color = ordenNode["color"],
            Faire = ordenNode["faire"],
            Faceite = ordenNode["faceite"],
            FCabina = ordenNode["fcabina"],
            FComb = ordenNode["fcomb"],
            Trasera = ordenNode["trasera"],
            Delantera = ordenNode["delantera"],
            ProximoServicio = ordenNode["proximoServicio"].AsInt,
            Solicitante = ordenNode["solicitante"],
            Carro = new ListaItem
            {
                IdListaItem = ordenNode["carro"]["idListaItem"].AsInt,
                Comentario = ordenNode["carro"]["comentario"],
                FechaModificacion = DateTime.Parse(ordenNode["carro"]["fechaModificacion"]),
                IdSucursal = ordenNode["carro"]["idSucursal"].AsInt,
                Estado = ordenNode["carro"]["estado"].AsBool,
                Items = new List<Item>()
            }
        };

        // Each element of carro.items becomes an Item appended to ot.Carro.Items; the Items list
        // is created empty in the initializer above so this loop can add to it.
        foreach (var itemNode in ordenNode["carro"]["items"].AsArray)
        {
            decimal precioUnitario;
            decimal descuentoUnitario;
            decimal descuentoTotal;
            decimal valorTotal;
            // Money fields are parsed from text with NumberStyles.Float and the invariant culture
            // and fall back to 0 when parsing fails: "1250.5" gives 1250.5, "1.5E3" gives 1500,
            // and "1,250.5" fails because Float allows no thousands separator, giving 0.
            Item item = new Item
            {
                Id = itemNode["id"].AsInt,
                IdTipoItem = itemNode["idTipoItem"].AsInt,
                Codigo = itemNode["codigo"].AsInt,
                CodigoInterno = itemNode["codigoInterno"],
                Descripcion = itemNode["descripcion"],
                Cantidad = itemNode["cantidad"].AsInt,
                PrecioUnitario = decimal.TryParse(itemNode["precioUnitario"], NumberStyles.Float, CultureInfo.InvariantCulture, out precioUnitario) ? precioUnitario : 0.0m,
                DescuentoUnitario = decimal.TryParse(itemNode["descuentoUnitario"], NumberStyles.Float, CultureInfo.InvariantCulture, out descuentoUnitario) ? descuentoUnitario : 0.0m,
                DescuentoTotal = decimal.TryParse(itemNode["descuentoTotal"], NumberStyles.Float, CultureInfo.InvariantCulture, out descuentoTotal) ? descuentoTotal : 0.0m,
                ValorTotal = decimal.TryParse(itemNode["valorTotal"], NumberStyles.Float, CultureInfo.InvariantCulture, out valorTotal) ? valorTotal : 0.0m,
                Estado = itemNode["estado"].AsBool,
                IdUbicacionStock = itemNode["idUbicacionStock"].AsInt
            };
            ot.Carro.Items.Add(item);
        }

        return ot;
    }
    /// <summary>
    /// Entry point for UI code: it starts the coroutine below and returns at once, so results
    /// arrive later through OperadoresRecibidos or a modal.
    /// </summary>
    public void ObtenerOperadoresPorOrdenDeTrabajo(int idOrdenTrabajo)
    {
        StartCoroutine(ObtenerOperadoresPorOrdenDeTrabajoAPI(idOrdenTrabajo));
    }

    /// <summary>
    /// Loads the operator-service rows of one work order, posting IdOrdenTrabajo to
    /// TRAER_OPERADORES.
    /// </summary>
    private IEnumerator ObtenerOperadoresPorOrdenDeTrabajoAPI(int idOrdenTrabajo)
    {
        string uri = DEFAULT_API + TRAER_OPERADORES;
        var payload = new IdOrdenTrabajoViewModel { IdOrdenTrabajo = idOrdenTrabajo };

        using var operadoresRequest = CreateRequestData(uri, RequestType.POST, payload);
        yield return operadoresRequest.SendWebRequest();

        var json = operadoresRequest.downloadHandler.text;

        try
        {
            var result = (JSONObject)JSON.Parse(json);
            // Any false success is reported with the same fixed text, whatever error the server
            // sent.
            if (!result["success"].AsBool)
            {
                Modal.Raise("Sin Operadores ingresado en esta OT");
            }
            else
            {
                // operadoresConsultados is shared with ObtenerServiciosPorOperadorAPI, which fills
                // it with the same OperadorServicio shape; only the event raised,
                // OperadoresRecibidos or ServiciosOperadorRecibidos, tells listeners which query
                // the list now holds.
                DataManager.Instance.operadoresConsultados.Clear();
                var operadoresServicios = result["objetoGenerico"].AsArray;
                foreach (var opNode in operadoresServicios)
                {
                    // Fecha stays null when its node is null or its Value is empty, so only
                    // non-empty text reaches DateTime.Parse. ValorServicio passes through float,
                    // which keeps about seven significant digits: 1234567.89 becomes 1234567.875
                    // as a float and 1234568 as a decimal.
                    var op = new OperadorServicio
                    {
                        Id = opNode["id"].AsInt,
                        IdOT = opNode["idOT"].AsInt,
                        IdServicio = opNode["idServicio"].AsInt,
                        IdOperador = opNode["idOperador"].AsInt,
                        Fecha = (opNode["fecha"] != null && !string.IsNullOrEmpty(opNode["fecha"].Value))
                            ? DateTime.Parse(opNode["fecha"].Value)
                            : (DateTime?)null,
                        IdEstadoServicio = opNode["idEstadoServicio"].AsInt,
                        ValorServicio = (decimal)opNode["valorServicio"].AsFloat,
                        NombreServicio = opNode["nombreServicio"]
                    };

                    DataManager.Instance.operadoresConsultados.Add(op);
                }

                OperadoresRecibidos.Raise();
            }

            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + ex.Message);
        }

        OffCargaScreen.Raise();
    }

    /// <summary>
    /// Starts the query for the services assigned to one operator.
    /// </summary>
    public void ObtenerServiciosPorOperador(int idOperario)
    {
        StartCoroutine(ObtenerServiciosPorOperadorAPI(idOperario));
    }

    /// <summary>
    /// Posts IdOperario to TRAER_SERVICIOS_OPERADOR and maps each row exactly as the per-order
    /// operator query does.
    /// </summary>
    private IEnumerator ObtenerServiciosPorOperadorAPI(int idOperario)
    {
        string uri = DEFAULT_API + TRAER_SERVICIOS_OPERADOR;
        var payload = new IdOperarioViewModel { IdOperario = idOperario };

        using var serviciosRequest = CreateRequestData(uri, RequestType.POST, payload);
        yield return serviciosRequest.SendWebRequest();

        var json = serviciosRequest.downloadHandler.text;

        try
        {
            var result = (JSONObject)JSON.Parse(json);

            // Unlike the other calls here that forward a server message, the failure text is read
            // from mensaje rather than error.
            if (!result["success"].AsBool)
            {
                // Mostrar modal de error o similar
                Modal.Raise(result["mensaje"]);
            }
            else
            {
                // Clears the same list that the per-order operator query fills, so whichever of
                // the two finished last decides its contents.
                DataManager.Instance.operadoresConsultados.Clear();
                var serviciosArray = result["objetoGenerico"].AsArray;

                // Parsear lista
                foreach (var node in serviciosArray)
                {
                    var op = new OperadorServicio
                    {
                        Id = node["id"].AsInt,
                        IdOT = node["idOT"].AsInt,
                        IdServicio = node["idServicio"].AsInt,
                        IdOperador = node["idOperador"].AsInt,
                        Fecha = (node["fecha"] != null && !string.IsNullOrEmpty(node["fecha"].Value))
                            ? DateTime.Parse(node["fecha"].Value)
                            : (DateTime?)null,
                        IdEstadoServicio = node["idEstadoServicio"].AsInt,
                        ValorServicio = (decimal)node["valorServicio"].AsFloat,
                        NombreServicio = node["nombreServicio"]
                    };
                    DataManager.Instance.operadoresConsultados.Add(op);
                }

                // Raises ServiciosOperadorRecibidos rather than OperadoresRecibidos, even though
                // the data lands in operadoresConsultados.
                ServiciosOperadorRecibidos.Raise();       
            }

            OffCargaScreen.Raise();
        }
        catch (Exception ex)
        {
            OffCargaScreen.Raise();
            Modal.Raise("Error en ObtenerServiciosPorOperadorAPI: " + ex.Message);
        }
        OffCargaScreen.Raise();
    }

    /// <summary>
    /// Starts registering a vehicle; the Vehiculo object itself is the request body.
    /// </summary>
    public void AltaVehiculo(Vehiculo vehiculo)
    {
        StartCoroutine(AltaVehiculoAPI(vehiculo));
    }

    /// <summary>
    /// Posts the vehicle to ALTA_VEHICULO; on success it shows the server's mensaje and raises
    /// VehiculoModificacionOAltaExitoso, on failure it shows error, and nothing is stored in
    /// DataManager.
    /// </summary>
    public IEnumerator AltaVehiculoAPI(Vehiculo vehiculo)
    {
        string uri = DEFAULT_API + ALTA_VEHICULO;

        // The using block disposes the request after the final OffCargaScreen.
        using (UnityWebRequest vehiculoRequest = CreateRequestData(uri, RequestType.POST, vehiculo))
        {
            yield return vehiculoRequest.SendWebRequest();

            var json = vehiculoRequest.downloadHandler.text;

            try
            {
                var result = (JSONObject)JSON.Parse(json);

                if (!result["success"].AsBool)
                {
                    Modal.Raise(result["error"]);
                }
                else
                {
                    // The message modal is raised before the success event, so both fire in that
                    // order for listeners.
                    Modal.Raise(result["mensaje"]);
                    VehiculoModificacionOAltaExitoso.Raise();
                }
                OffCargaScreen.Raise();
            }
            catch (Exception ex)
            {
                Modal.Raise(" Error : " + ex.Message);
                OffCargaScreen.Raise();
            }
            OffCargaScreen.Raise();
        }
    }
    /// <summary>
    /// Public entry that looks a vehicle up by its patente; the outcome is reported through
    /// VehiculoRecibido, RespuestaConsultaPatente and the modal.
    /// </summary>
    public void ObtenerVehiculoPorPatente(string patente)
    {
        // Llamamos a la coroutine que se encarga de hacer la llamada a la API
        StartCoroutine(ObtenerVehiculoPorPatenteAPI(patente));
    }

    /// <summary>
    /// Posts the patente to TRAER_VEHICULO_PATENTE and handles three outcomes: success false,
    /// success with a null objetoGenerico, and a found vehicle stored in
    /// DataManager.Instance.VehiculoConsultado.
    /// </summary>
    public IEnumerator ObtenerVehiculoPorPatenteAPI(string patente)
    {
        string uri = DEFAULT_API + TRAER_VEHICULO_PATENTE;
        var request = new TraerVehiculoViewModel { Patente = patente };

        using (UnityWebRequest vehiculoRequest = CreateRequestData(uri, RequestType.POST, request))
        {
            yield return vehiculoRequest.SendWebRequest();

            var result = JSON.Parse(vehiculoRequest.downloadHandler.text);
            try
            {
                if (!result["success"].AsBool)
                {
                    OffCargaScreen.Raise();
                    Modal.Raise("Patente no encontrada");
                    // RespuestaConsultaPatente carries a status string: this text on failure,
                    // another when the vehicle is found, and none at all in the null-payload
                    // branch below.
                    RespuestaConsultaPatente.Raise("Patente no registrada");
                }
                else
                {
                    var vehiculoNode = result["objetoGenerico"];
                    if (vehiculoNode == null)
                    {
                        OffCargaScreen.Raise();
                        Modal.Raise("Patente no encontrada");
                    }
                    else
                    {
                        // The mapped vehicle is stored before VehiculoRecibido is raised, so
                        // listeners read the new value from VehiculoConsultado.
                        DataManager.Instance.VehiculoConsultado = MapVehiculoFromNode(vehiculoNode);
                        OffCargaScreen.Raise();
                        VehiculoRecibido.Raise();
                        RespuestaConsultaPatente.Raise("Vehículo encontrado");
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.Log("Error " + ex);
                OffCargaScreen.Raise();
                Modal.Raise("Error " + ex);
            }
            OffCargaScreen.Raise();
        }
    }

    /// <summary>
    /// Looks a vehicle up by id, with the same outcome handling as the patente lookup but without
    /// RespuestaConsultaPatente.
    /// </summary>
    public void ObtenerVehiculoPorId(int idVehiculo)
    {
        // Llamamos a la coroutine que se encarga de hacer la llamada a la API
        StartCoroutine(ObtenerVehiculoPorIdAPI(idVehiculo));
    }

    /// <summary>
    /// Posts IdVehiculo to TRAER_VEHICULO_ID and writes the same VehiculoConsultado field and
    /// VehiculoRecibido event as the patente query, so the last lookup of either kind wins.
    /// </summary>
    public IEnumerator ObtenerVehiculoPorIdAPI(int idVehiculo)
    {
        string uri = DEFAULT_API + TRAER_VEHICULO_ID;
        var request = new IdVehiculoViewModel { IdVehiculo = idVehiculo };

        using (UnityWebRequest vehiculoRequest = CreateRequestData(uri, RequestType.POST, request))
        {
            yield return vehiculoRequest.SendWebRequest();

            var result = JSON.Parse(vehiculoRequest.downloadHandler.text);
            try
            {
                // Failure and a null payload show the same text, so the user cannot tell them
                // apart.
                if (!result["success"].AsBool)
                {
                    OffCargaScreen.Raise();
                    Modal.Raise("Vehículo no encontrado por ID");
                }
                else
                {
                    var vehiculoNode = result["objetoGenerico"];
                    if (vehiculoNode == null)
                    {
                        OffCargaScreen.Raise();
                        Modal.Raise("Vehículo no encontrado por ID");
                    }
                    else
                    {
                        DataManager.Instance.VehiculoConsultado = MapVehiculoFromNode(vehiculoNode);
                        OffCargaScreen.Raise();
                        VehiculoRecibido.Raise();
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.Log("Error " + ex);
                OffCargaScreen.Raise();
                Modal.Raise("Error " + ex);
            }
            OffCargaScreen.Raise();
        }
    }
    /// <summary>
    /// Maps a vehicle node for both vehicle lookups. kilometraje, year and proximoServicio become
    /// null when their nodes compare equal to null and go through AsInt or AsShort otherwise; a
    /// year such as 2019 fits well inside short's range of -32768 to 32767.
    /// </summary>
    private Vehiculo MapVehiculoFromNode(JSONNode node)
    {
        var vehiculo = new Vehiculo
        {
            Id = node["id"].AsInt,
            Patente = node["patente"],
            Kilometraje = node["kilometraje"] != null ? node["kilometraje"].AsInt : (int?)null,
            Marca = node["marca"],
            Year = node["year"] != null ? node["year"].AsShort : (short?)null,
            Version = node["version"],
            Modelo = node["modelo"],
            Motor = node["motor"],
            Chassis = node["chassis"],
            Color = node["color"],
            Faire = node["faire"],
            Faceite = node["faceite"],
            Fcabina = node["fcabina"],
            Fcomb = node["fcomb"],
            Trasera = node["trasera"],
            Delantera = node["delantera"],
            ProximoServicio = node["proximoServicio"] != null ? node["proximoServicio"].AsInt : (int?)null
        };

        return vehiculo;
    }

    /// <summary>
    /// Maps a document node with its ListaItem and items, for the document queries, the save
    /// coroutines and the invoice query alike, so a change here affects all of them. Optional ids
    /// go through EnteroONulo and FechaVencimiento through FechaONula, while FechaEmision and the
    /// list's fechaModificacion use DateTime.Parse and throw if unreadable. Totals are read with
    /// AsDecimal.
    /// </summary>
    private Documento ConvertirJSONADocumento(JSONNode docNode)
    {
        var documento = new Documento
        {
            Id = EnteroONulo(docNode["id"]),
            NumeroDocumento = docNode["numeroDocumento"].AsInt,
            RutEmisor = docNode["rutEmisor"],
            NombreEmisor = docNode["nombreEmisor"],
            RutReceptor = docNode["rutReceptor"],
            NombreReceptor = docNode["nombreReceptor"],
            GiroEmisor = docNode["giroEmisor"],
            GiroReceptor = docNode["giroReceptor"],
            ComunaEmisor = docNode["comunaEmisor"],
            ComunaReceptor = docNode["comunaReceptor"],
            CiudadEmisor = docNode["ciudadEmisor"],
            CiudadReceptor = docNode["ciudadReceptor"],
            DireccionEmisor = docNode["direccionEmisor"],
            DireccionReceptor = docNode["direccionReceptor"],
            EmailEmisor = docNode["emailEmisor"],
            EmailReceptor = docNode["emailReceptor"],
            TelefonoEmisor = docNode["telefonoEmisor"],
            TelefonoReceptor = docNode["telefonoReceptor"],
            IdVendedor = EnteroONulo(docNode["idVendedor"]),
            NombreVendedor = docNode["nombreVendedor"],
            Comentarios = docNode["comentarios"],
            TotalDescuentos = docNode["totalDescuentos"].AsDecimal,
            Neto = docNode["neto"].AsDecimal,
            Iva = docNode["iva"].AsDecimal,
            Total = docNode["total"].AsDecimal,
            FechaEmision = DateTime.Parse(docNode["fechaEmision"]),
            FechaVencimiento = FechaONula(docNode["fechaVencimiento"]),
            IdListaItem = docNode["idListaItem"].AsInt,
            IdTipoDocumento = docNode["idTipoDocumento"].AsInt,
            IdSucursal = docNode["idSucursal"].AsInt,
            IdTipoCliente = docNode["idTipoCliente"].AsInt,
            IdTipoAfecto = EnteroONulo(docNode["idTipoAfecto"]),
            IdTipoPago = EnteroONulo(docNode["idTipoPago"]),
            ListaItem = new ListaItem
            {
                IdListaItem = docNode["listaItem"]["idListaItem"].AsInt,
                Comentario = docNode["listaItem"]["comentario"],
                FechaModificacion = DateTime.Parse(docNode["listaItem"]["fechaModificacion"]),
                IdSucursal = docNode["listaItem"]["idSucursal"].AsInt,
                Estado = docNode["listaItem"]["estado"].AsBool,
                Items = new List<Item>()
            }
        };

        // Item parsing mirrors the work order items, except that id, codigo and idUbicacionStock
        // go through EnteroONulo instead of AsInt; the four money fields keep the same TryParse
        // fallback to 0.
        foreach (JSONNode itemNode in docNode["listaItem"]["items"].AsArray)
        {
            decimal precioUnitario;
            decimal descuentoUnitario;
            decimal descuentoTotal;
            decimal valorTotal;
            Item item = new Item
            {
                Id = EnteroONulo(itemNode["id"]),
                IdTipoItem = itemNode["idTipoItem"].AsInt,
                Codigo = EnteroONulo(itemNode["codigo"]),
                CodigoInterno = itemNode["codigoInterno"],
                Descripcion = itemNode["descripcion"],
                Cantidad = itemNode["cantidad"].AsInt,
                PrecioUnitario = decimal.TryParse(itemNode["precioUnitario"], NumberStyles.Float, CultureInfo.InvariantCulture, out precioUnitario) ? precioUnitario : 0.0m,
                DescuentoUnitario = decimal.TryParse(itemNode["descuentoUnitario"], NumberStyles.Float, CultureInfo.InvariantCulture, out descuentoUnitario) ? descuentoUnitario : 0.0m,
                DescuentoTotal = decimal.TryParse(itemNode["descuentoTotal"], NumberStyles.Float, CultureInfo.InvariantCulture, out descuentoTotal) ? descuentoTotal : 0.0m,
                ValorTotal = decimal.TryParse(itemNode["valorTotal"], NumberStyles.Float, CultureInfo.InvariantCulture, out valorTotal) ? valorTotal : 0.0m,
                Estado = itemNode["estado"].AsBool,
                IdUbicacionStock = EnteroONulo(itemNode["idUbicacionStock"])
            };
            documento.ListaItem.Items.Add(item);
        }

        return documento;
    }

    /// <summary>
    /// Starts the document query by branch and document type.
    /// </summary>
    public void ObtenerDocumentosPorTipoYSucursal(int idSucursal, int idTipoDocumento)
    {
        StartCoroutine(ObtenerDocumentosPorTipoYSucursalAPI(idSucursal, idTipoDocumento));
    }

    /// <summary>
    /// Posts IdSucursal and IdTipoDocumento to OBTENER_DOCUMENTOS_POR_TIPO and refills
    /// DataManager.Instance.documentos.
    /// </summary>
    private IEnumerator ObtenerDocumentosPorTipoYSucursalAPI(int idSucursal, int idTipoDocumento)
    {
        string uri = DEFAULT_API + OBTENER_DOCUMENTOS_POR_TIPO;
        var request = new DocumentoPorTipoViewModel { IdSucursal = idSucursal, IdTipoDocumento = idTipoDocumento };
        using (UnityWebRequest documentosRequest = CreateRequestData(uri, RequestType.POST, request))
        {
            yield return documentosRequest.SendWebRequest();
            // PrintResult receives the request and URI before parsing; this is the only coroutine
            // here that calls it.
            PrintResult(documentosRequest, uri); 

            var json = documentosRequest.downloadHandler.text;

            try
            {
                var result = (JSONObject)JSON.Parse(json);
                // The yield break inside the try still runs the finally, so the loading screen is
                // hidden on this failure return too.
                if (!result["success"].AsBool)
                {
                    Modal.Raise(result["error"]);
                    yield break;
                }

                // Cleared only after success, so a failed response keeps the previous documents.
                DataManager.Instance.documentos.Clear();
                var documentos = result["objetoGenerico"].AsArray;
                foreach (var docNode in documentos)
                {
                    var doc = ConvertirJSONADocumento(docNode);
                    DataManager.Instance.documentos.Add(doc);
                }
                // Only type 4 raises an event, CotizacionesRecibidas; for any other type the list
                // is refilled and no listener is notified.
                if(idTipoDocumento == 4)
                {
                    CotizacionesRecibidas.Raise();
                }
                yield break;
            }
            catch (Exception ex)
            {
                Modal.Raise("Error en ObtenerDocumentosPorTipoYSucursalAPI: " + ex.Message);
                yield break;
            }
            finally
            {
                // The finally runs on every exit from the try, including each yield break, so this
                // coroutine raises OffCargaScreen exactly once per run.
                OffCargaScreen.Raise();
            }

        }
    }
    /// <summary>
    /// Starts the lookup of documents by number within a branch.
    /// </summary>
    public void ObtenerDocumentosPorNumero(int idSucursal, int numeroDocumento)
    {
        StartCoroutine(ObtenerDocumentosPorNumeroAPI(idSucursal, numeroDocumento));
    }

    /// <summary>
    /// Posts IdSucursal and NumeroDocumento to OBTENER_DOCUMENTO_POR_NUMERO; the payload is read as
    /// an array and every element is added, even though a single number is asked for.
    /// </summary>
    private IEnumerator ObtenerDocumentosPorNumeroAPI(int idSucursal, int numeroDocumento)
    {
        string uri = DEFAULT_API + OBTENER_DOCUMENTO_POR_NUMERO;
        var request = new DocumentoPorNumeroViewModel { IdSucursal = idSucursal, NumeroDocumento = numeroDocumento };
        using (UnityWebRequest documentosRequest = CreateRequestData(uri, RequestType.POST, request))
        {
            yield return documentosRequest.SendWebRequest();
            var json = documentosRequest.downloadHandler.text;

            try
            {
                var result = (JSONObject)JSON.Parse(json);
                if (!result["success"].AsBool)
                {
                    Modal.Raise(result["error"]);
                    yield break;
                }

                DataManager.Instance.documentos.Clear();
                var documentos = result["objetoGenerico"].AsArray;
                foreach (var docNode in documentos)
                {
                    var doc = ConvertirJSONADocumento(docNode);
                    DataManager.Instance.documentos.Add(doc);
                }
                // Raises DocumentosRecibidos, the same event as the day and week queries, which
                // write the same documentos list.
                DocumentosRecibidos.Raise();
                yield break;
            }
            catch (Exception ex)
            {
                // In the exception path OffCargaScreen is raised here and again by the finally, so
                // that path raises it twice while the others raise it once.
                OffCargaScreen.Raise();
                Modal.Raise("Error en ObtenerDocumentosPorNumeroAPI: " + ex.Message);
                yield break;
            }
            finally
            {
                OffCargaScreen.Raise();
            }
        }
    }

    /// <summary>
    /// Starts the stock update tied to one document.
    /// </summary>
    public void ActualizarStockPorDocumento(int idDocumento)
    {
        StartCoroutine(ActualizarStockPorDocumentoAPI(idDocumento));
    }

    /// <summary>
    /// Posts IdDocumento to UPDATE_STOCK; the response is only checked for success and its message
    /// shown, and nothing is stored locally.
    /// </summary>
    private IEnumerator ActualizarStockPorDocumentoAPI(int idDocumento)
    {
        string uri = DEFAULT_API + UPDATE_STOCK;
        var request = new IdDocumentoViewModel { IdDocumento = idDocumento };
        using (UnityWebRequest stockRequest = CreateRequestData(uri, RequestType.POST, request))
        {
            yield return stockRequest.SendWebRequest();
            var json = stockRequest.downloadHandler.text;

            try
            {
                var result = (JSONObject)JSON.Parse(json);
                if (!result["success"].AsBool)
                {
                    Modal.Raise(result["error"]);
                }
                else
                {
                    Modal.Raise(result["mensaje"]);
                    // StockDocumentoActualizadoConExito follows the message modal and is raised on
                    // success only.
                    StockDocumentoActualizadoConExito.Raise();
                }
                OffCargaScreen.Raise();
            }
            catch (Exception ex)
            {
                OffCargaScreen.Raise();
                Modal.Raise("Error en ActualizarStockPorDocumentoAPI: " + ex.Message);
            }
            OffCargaScreen.Raise();
        }
    }

    /// <summary>
    /// Starts the query for the branch's documents of the current day.
    /// </summary>
    public void ObtenerDocumentosDiaActual(int idSucursal)
    {
        StartCoroutine(ObtenerDocumentosDiaActualAPI(idSucursal));
    }

    /// <summary>
    /// Posts IdSucursal to GET_DOCUMENTOS_DIA with the same handling as the week query below; both
    /// refill documentos and raise DocumentosRecibidos.
    /// </summary>
    private IEnumerator ObtenerDocumentosDiaActualAPI(int idSucursal)
    {
        string uri = DEFAULT_API + GET_DOCUMENTOS_DIA;
        var request = new IdSucursalViewModel { IdSucursal = idSucursal };

        using (UnityWebRequest documentosRequest = CreateRequestData(uri, RequestType.POST, request))
        {
            yield return documentosRequest.SendWebRequest();
            var json = documentosRequest.downloadHandler.text;

            try
            {
                var result = (JSONObject)JSON.Parse(json);
                if (!result["success"].AsBool)
                {
                    Modal.Raise(result["error"]);
                }
                else
                {
                    // The list is cleared only after success is confirmed, so a failed response
                    // keeps the previous documents.
                    DataManager.Instance.documentos.Clear();
                    var documentos = result["objetoGenerico"].AsArray;
                    foreach (var docNode in documentos)
                    {
                        var doc = ConvertirJSONADocumento(docNode);
                        DataManager.Instance.documentos.Add(doc);
                    }
                    DocumentosRecibidos.Raise();
                }
                OffCargaScreen.Raise();
            }
            catch (Exception ex)
            {
                OffCargaScreen.Raise();
                Modal.Raise("Error en ObtenerDocumentosDiaActualAPI: " + ex.Message);
            }
            OffCargaScreen.Raise();
        }
    }
    /// <summary>
    /// Starts the query for the branch's documents of the current week.
    /// </summary>
    public void ObtenerDocumentosSemanaActual(int idSucursal)
    {
        StartCoroutine(ObtenerDocumentosSemanaActualAPI(idSucursal));
    }

    /// <summary>
    /// Same as the day query with GET_DOCUMENTOS_SEMANA; since the list and event are shared,
    /// listeners tell the two apart only by which one was started.
    /// </summary>
    private IEnumerator ObtenerDocumentosSemanaActualAPI(int idSucursal)
    {
        string uri = DEFAULT_API + GET_DOCUMENTOS_SEMANA;
        var request = new IdSucursalViewModel { IdSucursal = idSucursal };

        using (UnityWebRequest documentosRequest = CreateRequestData(uri, RequestType.POST, request))
        {
            yield return documentosRequest.SendWebRequest();
            var json = documentosRequest.downloadHandler.text;

            try
            {
                var result = (JSONObject)JSON.Parse(json);
                if (!result["success"].AsBool)
                {
                    Modal.Raise(result["error"]);
                }
                else
                {
                    DataManager.Instance.documentos.Clear();
                    var documentos = result["objetoGenerico"].AsArray;
                    foreach (var docNode in documentos)
                    {
                        var doc = ConvertirJSONADocumento(docNode);
                        DataManager.Instance.documentos.Add(doc);
                    }
                    DocumentosRecibidos.Raise();
                }
                OffCargaScreen.Raise();
            }
            catch (Exception ex)
            {
                OffCargaScreen.Raise();
                Modal.Raise("Error en ObtenerDocumentosSemanaActualAPI: " + ex.Message);
            }
            OffCargaScreen.Raise();
        }
    }

    #region APIS Documentos de venta y compra

    /// <summary>
    /// Starts saving a sale or purchase document from the caller's view model.
    /// </summary>
    public void CrearOModificarDocumento(AltaOModificacionDocumentoViewModel documento)
    {
        StartCoroutine(CrearOModificarDocumentoAPI(documento));
    }

    /// <summary>
    /// Posts the view model to CREAR_DOCUMENTO, maps the returned objetoGenerico as the saved
    /// document, stores it in DataManager and then raises DocumentoModificacionOAltaExitoso.
    /// </summary>
    private IEnumerator CrearOModificarDocumentoAPI(AltaOModificacionDocumentoViewModel documento)
    {
        // The request is not in a using block; the finally below disposes it, which also covers
        // the early yield break on failure.
        UnityWebRequest documentoRequest = CreateRequestData(DEFAULT_API + CREAR_DOCUMENTO, RequestType.POST, documento);

        yield return documentoRequest.SendWebRequest();

        try
        {
            JSONObject result = (JSONObject)JSON.Parse(documentoRequest.downloadHandler.text);
            if (!result["success"].AsBool)
            {
                Modal.Raise(result["error"]);
                yield break;
            }

            // The saved document comes from the response, not from the view model that was sent,
            // so values the server fills in are what the UI sees.
            Documento guardado = ConvertirJSONADocumento(result["objetoGenerico"]);
            DataManager.Instance.documentoConsultado = guardado;
            DataManager.Instance.documentoParaImpresion = guardado;
            // El pago del voucher necesita el id asignado por la API
            if (DataManager.Instance.documentoAEmitir != null)
            {
                DataManager.Instance.documentoAEmitir.Id = guardado.Id;
            }
            // The modal and success event come after the DataManager fields are set, so listeners
            // of DocumentoModificacionOAltaExitoso read the new document.
            Modal.Raise(result["mensaje"]);
            DocumentoModificacionOAltaExitoso.Raise();
        }
        catch (Exception ex)
        {
            Modal.Raise("Error en CrearOModificarDocumentoAPI: " + ex.Message);
        }
        finally
        {
            documentoRequest.Dispose();
            OffCargaScreen.Raise();
        }
    }

    /// <summary>
    /// Saves a purchase invoice through the shared GuardarDocumentoAPI, with
    /// FacturaCompraAltaExitosa as its success event.
    /// </summary>
    public void CrearOModificarFacturaCompra(FacturaCompraViewModel factura)
    {
        StartCoroutine(GuardarDocumentoAPI(CARGARFACTURACOMPRA, factura, FacturaCompraAltaExitosa));
    }

    /// <summary>
    /// Loads a document's stock through the same shared coroutine; only the route, the IdDocumento
    /// payload and the success event differ from the invoice save.
    /// </summary>
    public void AumentarStockPorDocumento(int idDocumento)
    {
        StartCoroutine(GuardarDocumentoAPI(CARGARSTOCKFACTURASCOMPRA, new IdDocumentoViewModel { IdDocumento = idDocumento }, StockDocumentoModificacionOAltaExitoso));
    }

    // La factura de compra guardada o con su stock cargado vuelve como documento consultado
    private IEnumerator GuardarDocumentoAPI(string ruta, object datos, GameEventSO exito)
    {
        // Taking datos as object lets both callers hand different payload types to
        // CreateRequestData; the route is appended to DEFAULT_API.
        UnityWebRequest guardadoRequest = CreateRequestData(DEFAULT_API + ruta, RequestType.POST, datos);

        yield return guardadoRequest.SendWebRequest();

        try
        {
            JSONObject result = (JSONObject)JSON.Parse(guardadoRequest.downloadHandler.text);
            if (!result["success"].AsBool)
            {
                Modal.Raise(result["error"]);
                yield break;
            }

            DataManager.Instance.documentoConsultado = ConvertirJSONADocumento(result["objetoGenerico"]);
            Modal.Raise(result["mensaje"]);
            // exito is supplied by the caller, so one coroutine serves both flows; a null exito
            // throws here and the catch shows it as a modal.
            exito.Raise();
        }
        catch (Exception ex)
        {
            Modal.Raise("Error en GuardarDocumentoAPI: " + ex.Message);
        }
        finally
        {
            // Disposes the request and hides the loading screen on the success, failure and
            // exception paths alike.
            guardadoRequest.Dispose();
            OffCargaScreen.Raise();
        }
    }

    /// <summary>
    /// Starts the query for invoices that include a product in a branch.
    /// </summary>
    public void ObtenerFacturasPorProductoYSucursal(int idSucursal, int idProducto)
    {
        StartCoroutine(ObtenerFacturasPorProductoYSucursalAPI(idSucursal, idProducto));
    }

    private IEnumerator ObtenerFacturasPorProductoYSucursalAPI(int idSucursal, int idProducto)
    {
        // The body is an anonymous object whose property names, IdSucursal and IdProducto, are
        // what CreateRequestData receives.
        var request = new { IdSucursal = idSucursal, IdProducto = idProducto };
        UnityWebRequest facturasRequest = CreateRequestData(DEFAULT_API + TRAER_FACTURAS_NEGOCIO, RequestType.POST, request);

        yield return facturasRequest.SendWebRequest();

        try
        {
            JSONObject result = (JSONObject)JSON.Parse(facturasRequest.downloadHandler.text);
            if (!result["success"].AsBool)
            {
                Modal.Raise(result["error"]);
                yield break;
            }

            // facturasIngresadas is replaced by the list ConvertirLista builds with
            // ConvertirJSONADocumento, rather than cleared and refilled as documentos is.
            DataManager.Instance.facturasIngresadas = ConvertirLista(result["objetoGenerico"], ConvertirJSONADocumento);
            FacturasPorProductoYSucursalRecibidas.Raise();
        }
        catch (Exception ex)
        {
            Modal.Raise("Error en ObtenerFacturasPorProductoYSucursalAPI: " + ex.Message);
        }
        finally
        {
            facturasRequest.Dispose();
            OffCargaScreen.Raise();
        }
    }

    #endregion

    #region APIS Productos, Ubicaciones y Stock

    /// <summary>
    /// Starts loading the full product catalogue.
    /// </summary>
    public void ListarTodosLosProductos()
    {
        StartCoroutine(ListarTodosLosProductosAPI());
    }

    private IEnumerator ListarTodosLosProductosAPI()
    {
        // A GET with a null body; the other list calls in this region follow the same request,
        // parse, store and raise pattern with a finally that disposes and hides the loading
        // screen.
        UnityWebRequest productosRequest = CreateRequestData(DEFAULT_API + LISTAR_TODOS_LOS_PRODUCTOS, RequestType.GET, null);

        yield return productosRequest.SendWebRequest();

        try
        {
            JSONObject result = (JSONObject)JSON.Parse(productosRequest.downloadHandler.text);
            if (!result["success"].AsBool)
            {
                Modal.Raise(result["error"]);
                yield break;
            }

            // The whole productos list is replaced; ObtenerUltimoStockPorProductoAPI later
            // searches it by id.
            DataManager.Instance.productos = ConvertirLista(result["objetoGenerico"], ConvertirJSONAProducto);
            ListaProductosRecibida.Raise();
        }
        catch (Exception ex)
        {
            Modal.Raise("Error en ListarTodosLosProductosAPI: " + ex.Message);
        }
        finally
        {
            productosRequest.Dispose();
            OffCargaScreen.Raise();
        }
    }

    /// <summary>
    /// Starts loading the products offered for sale in a branch.
    /// </summary>
    public void ListarProductosNegocio(int idSucursal)
    {
        StartCoroutine(ListarProductosNegocioAPI(idSucursal));
    }

    private IEnumerator ListarProductosNegocioAPI(int idSucursal)
    {
        var request = new IdSucursalViewModel { IdSucursal = idSucursal };
        UnityWebRequest productosRequest = CreateRequestData(DEFAULT_API + LISTAR_PRODUCTOS_NEGOCIO, RequestType.POST, request);

        yield return productosRequest.SendWebRequest();

        try
        {
            JSONObject result = (JSONObject)JSON.Parse(productosRequest.downloadHandler.text);
            if (!result["success"].AsBool)
            {
                Modal.Raise(result["error"]);
                yield break;
            }

            // productosVenta holds ProductoResultado rows, which add price, stock total, location
            // and branch name to the product fields; ObtenerUltimoStockPorProductoAPI falls back
            // on it when the catalogue lacks the product.
            DataManager.Instance.productosVenta = ConvertirLista(result["objetoGenerico"], ConvertirJSONAProductoResultado);
            ListaProductosVentaRecibida.Raise();
        }
        catch (Exception ex)
        {
            Modal.Raise("Error en ListarProductosNegocioAPI: " + ex.Message);
        }
        finally
        {
            productosRequest.Dispose();
            OffCargaScreen.Raise();
        }
    }

    /// <summary>
    /// Starts loading the stock locations.
    /// </summary>
    public void ListarUbicaciones()
    {
        StartCoroutine(ListarUbicacionesAPI());
    }

    private IEnumerator ListarUbicacionesAPI()
    {
        UnityWebRequest ubicacionesRequest = CreateRequestData(DEFAULT_API + TRAER_UBICACIONES, RequestType.GET, null);

        yield return ubicacionesRequest.SendWebRequest();

        try
        {
            JSONObject result = (JSONObject)JSON.Parse(ubicacionesRequest.downloadHandler.text);
            if (!result["success"].AsBool)
            {
                Modal.Raise(result["error"]);
                yield break;
            }

            // Locations are mapped by an inline converter rather than a named mapper, reading id,
            // idSucursal, nombreUbicacion and estado.
            DataManager.Instance.ubicaciones = ConvertirLista(result["objetoGenerico"], nodo => new UbicacionStock
            {
                Id = nodo["id"].AsInt,
                IdSucursal = nodo["idSucursal"].AsInt,
                NombreUbicacion = nodo["nombreUbicacion"],
                Estado = nodo["estado"].AsBool
            });
            ListaUbicacionesRecibida.Raise();
        }
        catch (Exception ex)
        {
            Modal.Raise("Error en ListarUbicacionesAPI: " + ex.Message);
        }
        finally
        {
            ubicacionesRequest.Dispose();
            OffCargaScreen.Raise();
        }
    }

    /// <summary>
    /// Starts loading the latest stock rows of every product.
    /// </summary>
    public void TraerTodosLosUltimosStock()
    {
        StartCoroutine(TraerTodosLosUltimosStockAPI());
    }

    private IEnumerator TraerTodosLosUltimosStockAPI()
    {
        UnityWebRequest stockRequest = CreateRequestData(DEFAULT_API + TRAER_TODOS_LOS_ULTIMOS_STOCK, RequestType.GET, null);

        yield return stockRequest.SendWebRequest();

        try
        {
            JSONObject result = (JSONObject)JSON.Parse(stockRequest.downloadHandler.text);
            if (!result["success"].AsBool)
            {
                Modal.Raise(result["error"]);
                yield break;
            }

            // stockGlobal is replaced wholesale, with each row mapped by ConvertirJSONAStock.
            DataManager.Instance.stockGlobal = ConvertirLista(result["objetoGenerico"], ConvertirJSONAStock);
            ListaStockGlobalRecibida.Raise();
        }
        catch (Exception ex)
        {
            Modal.Raise("Error en TraerTodosLosUltimosStockAPI: " + ex.Message);
        }
        finally
        {
            stockRequest.Dispose();
            OffCargaScreen.Raise();
        }
    }

    /// <summary>
    /// Starts loading the latest stock of one product.
    /// </summary>
    public void ObtenerUltimoStockPorProducto(int idProducto)
    {
        StartCoroutine(ObtenerUltimoStockPorProductoAPI(idProducto));
    }

    /// <summary>
    /// Posts IdProducto to OBTENER_ULTIMO_STOCK_PRODUCTO, stores the rows in stockConsultado and
    /// sets ProductoConsultado before raising StockPorProductoRecibido.
    /// </summary>
    private IEnumerator ObtenerUltimoStockPorProductoAPI(int idProducto)
    {
        var request = new { IdProducto = idProducto };
        UnityWebRequest stockRequest = CreateRequestData(DEFAULT_API + OBTENER_ULTIMO_STOCK_PRODUCTO, RequestType.POST, request);

        yield return stockRequest.SendWebRequest();

        try
        {
            JSONObject result = (JSONObject)JSON.Parse(stockRequest.downloadHandler.text);
            if (!result["success"].AsBool)
            {
                Modal.Raise(result["error"]);
                yield break;
            }

            DataManager.Instance.stockConsultado = ConvertirLista(result["objetoGenerico"], ConvertirJSONAStock);
            // El producto consultado sale del catálogo o, en el POS, de los productos de venta
            Producto producto = DataManager.Instance.productos?.Find(p => p.Id == idProducto);
            ProductoResultado venta = DataManager.Instance.productosVenta?.Find(p => p.Id == idProducto);
            // Find returns the first element with that id or null, and ?. turns a null list into
            // null too. Example: with productos null and productosVenta holding id 7, producto is
            // null and venta is that row, so a new Producto with Id 7 copies its CodigoInterno,
            // NombreCorto and DescripcionProducto; with neither found, CodigoInterno is null and
            // both texts are string.Empty.
            DataManager.Instance.ProductoConsultado = producto ?? new Producto
            {
                Id = idProducto,
                CodigoInterno = venta?.CodigoInterno,
                NombreCorto = venta?.NombreCorto ?? string.Empty,
                DescripcionProducto = venta?.DescripcionProducto ?? string.Empty
            };
            StockPorProductoRecibido.Raise();
        }
        catch (Exception ex)
        {
            Modal.Raise("Error en ObtenerUltimoStockPorProductoAPI: " + ex.Message);
        }
        finally
        {
            stockRequest.Dispose();
            OffCargaScreen.Raise();
        }
    }

    /// <summary>
    /// Sends a list of Stock rows to ACTUALIZAR_STOCK_MULTIPLE through ConfirmarOperacionAPI with
    /// ReservaDeStockRecibida as the event; its last argument is false here, while the two move
    /// calls below pass true.
    /// </summary>
    public void ActualizarStockMultiple(List<Stock> stock)
    {
        StartCoroutine(ConfirmarOperacionAPI(ACTUALIZAR_STOCK_MULTIPLE, RequestType.POST, stock, ReservaDeStockRecibida, false));
    }

    /// <summary>
    /// Sends one stock movement to MOVER_STOCK; it and MoverStockMultiple share
    /// StockModificacionOAltaExitoso, so listeners cannot tell a single move from a batch.
    /// </summary>
    public void MoverStock(MoverStockViewModel movimiento)
    {
        StartCoroutine(ConfirmarOperacionAPI(MOVER_STOCK, RequestType.POST, movimiento, StockModificacionOAltaExitoso, true));
    }

    public void MoverStockMultiple(MoverStockMultipleViewModel movimiento)
    {
        StartCoroutine(ConfirmarOperacionAPI(MOVER_STOCK_MULTIPLE, RequestType.POST, movimiento, StockModificacionOAltaExitoso, true));
    }

    /// <summary>
    /// Maps a catalogue product. fechaAlta and fechaModificacion go through DateTime.Parse and
    /// throw if unreadable, unlike ConvertirJSONAProductoResultado, which uses FechaONula for the
    /// same fields; optional ids use EnteroONulo and the oems and numerosParte arrays go through
    /// ConvertirListaDeTextos.
    /// </summary>
    private Producto ConvertirJSONAProducto(JSONNode nodo)
    {
        return new Producto
        {
            Id = nodo["id"].AsInt,
            CodigoInterno = nodo["codigoInterno"],
            CodigoProveedor = nodo["codigoProveedor"],
            CodigoReferencia = nodo["codigoReferencia"],
            NombreCorto = nodo["nombreCorto"],
            DescripcionProducto = nodo["descripcionProducto"],
            IdMarca = EnteroONulo(nodo["idMarca"]),
            IdOrigen = EnteroONulo(nodo["idOrigen"]),
            IdCategoria = EnteroONulo(nodo["idCategoria"]),
            IdSubcategoria = EnteroONulo(nodo["idSubcategoria"]),
            Medida = nodo["medida"],
            FechaAlta = DateTime.Parse(nodo["fechaAlta"]),
            FechaModificacion = DateTime.Parse(nodo["fechaModificacion"]),
            Estado = nodo["estado"].AsBool,
            Oems = ConvertirListaDeTextos(nodo["oems"]),
            NumerosParte = ConvertirListaDeTextos(nodo["numerosParte"])
        };
    }

    /// <summary>
    /// Maps a sale product row: the catalogue fields plus precio, totalStock, nombreUbicacion,
    /// idUbicacionStock, nombreSucursal and permiteDescuentos. Both dates go through FechaONula
    /// rather than DateTime.Parse, and precio is read with AsDecimal.
    /// </summary>
    private ProductoResultado ConvertirJSONAProductoResultado(JSONNode nodo)
    {
        return new ProductoResultado
        {
            Id = nodo["id"].AsInt,
            CodigoInterno = nodo["codigoInterno"],
            CodigoProveedor = nodo["codigoProveedor"],
            CodigoReferencia = nodo["codigoReferencia"],
            NombreCorto = nodo["nombreCorto"],
            DescripcionProducto = nodo["descripcionProducto"],
            IdMarca = EnteroONulo(nodo["idMarca"]),
            IdOrigen = EnteroONulo(nodo["idOrigen"]),
            IdCategoria = EnteroONulo(nodo["idCategoria"]),
            IdSubcategoria = EnteroONulo(nodo["idSubcategoria"]),
            FechaAlta = FechaONula(nodo["fechaAlta"]),
            FechaModificacion = FechaONula(nodo["fechaModificacion"]),
            Estado = nodo["estado"].AsBool,
            Precio = nodo["precio"].AsDecimal,
            TotalStock = EnteroONulo(nodo["totalStock"]),
            NombreUbicacion = nodo["nombreUbicacion"],
            IdUbicacionStock = EnteroONulo(nodo["idUbicacionStock"]),
            NombreSucursal = nodo["nombreSucursal"],
            Medida = nodo["medida"],
            Oems = ConvertirListaDeTextos(nodo["oems"]),
            NumerosParte = ConvertirListaDeTextos(nodo["numerosParte"]),
            PermiteDescuentos = nodo["permiteDescuentos"].AsBool
        };
    }

    /// <summary>
    /// Maps one stock row for both stockGlobal and stockConsultado. Only idDocumento goes through
    /// EnteroONulo; fechaModificacion uses DateTime.Parse and throws when unreadable, which the
    /// calling coroutine reports as a modal.
    /// </summary>
    private Stock ConvertirJSONAStock(JSONNode nodo)
    {
        return new Stock
        {
            Id = nodo["id"].AsInt,
            IdUbicacionStock = nodo["idUbicacionStock"].AsInt,
            IdProducto = nodo["idProducto"].AsInt,
            IdSucursal = nodo["idSucursal"].AsInt,
            Cantidad = nodo["cantidad"].AsInt,
            CantidadModificada = nodo["cantidadModificada"].AsInt,
            IdTipoOperacion = nodo["idTipoOperacion"].AsInt,
            CantidadAnterior = nodo["cantidadAnterior"].AsInt,
            StockCritico = nodo["stockCritico"].AsInt,
            FechaModificacion = DateTime.Parse(nodo["fechaModificacion"]),
            IdDocumento = EnteroONulo(nodo["idDocumento"])
        };
    }

    #endregion

    #region APIS Negocios

    /// <summary>
    /// Starts the query for the latest negocio records matching the branch and product filter in
    /// the view model.
    /// </summary>
    public void ObtenerUltimosNegocios(NegociosPorSucursalYProductosViewModel consulta)
    {
        StartCoroutine(ObtenerUltimosNegociosAPI(consulta));
    }

    /// <summary>
    /// Posts the view model to OBTENER_ULTIMOS_NEGOCIOS and replaces DataManager.Instance.negocios
    /// with an inline mapping before raising NegociosConsultadosRecibido.
    /// </summary>
    private IEnumerator ObtenerUltimosNegociosAPI(NegociosPorSucursalYProductosViewModel consulta)
    {
        UnityWebRequest negociosRequest = CreateRequestData(DEFAULT_API + OBTENER_ULTIMOS_NEGOCIOS, RequestType.POST, consulta);

        yield return negociosRequest.SendWebRequest();

        try
        {
            JSONObject result = (JSONObject)JSON.Parse(negociosRequest.downloadHandler.text);
            if (!result["success"].AsBool)
            {
                Modal.Raise(result["error"]);
                yield break;
            }

            // Amounts use AsDecimal while the percentage, variation, margin and credit fields use
            // AsFloat and so keep only about seven significant digits; fechaRegistro goes through
            // DateTime.Parse and throws when unreadable.
            DataManager.Instance.negocios = ConvertirLista(result["objetoGenerico"], nodo => new Negocio
            {
                Id = nodo["id"].AsInt,
                IdProducto = nodo["idProducto"].AsInt,
                IdSucursal = nodo["idSucursal"].AsInt,
                Flete = nodo["flete"].AsDecimal,
                FletePorcentaje = nodo["fletePorcentaje"].AsFloat,
                LeyRep = nodo["leyRep"].AsDecimal,
                LeyRepPorcentaje = nodo["leyRepPorcentaje"].AsFloat,
                VariacionPorcentaje = nodo["variacionPorcentaje"].AsFloat,
                OtrosCostos = nodo["otrosCostos"].AsDecimal,
                CostoFacturaNeto = nodo["costoFacturaNeto"].AsDecimal,
                CostoTotal = nodo["costoTotal"].AsDecimal,
                Margen = nodo["margen"].AsFloat,
                Neto = nodo["neto"].AsDecimal,
                Iva = nodo["iva"].AsDecimal,
                PrecioFinal = nodo["precioFinal"].AsDecimal,
                CreditoPorcentaje = nodo["creditoPorcentaje"].AsFloat,
                FechaRegistro = DateTime.Parse(nodo["fechaRegistro"]),
                PermiteDescuentos = nodo["permiteDescuentos"].AsBool
            });
            NegociosConsultadosRecibido.Raise();
        }
        catch (Exception ex)
        {
            Modal.Raise("Error en ObtenerUltimosNegociosAPI: " + ex.Message);
        }
        finally
        {
            negociosRequest.Dispose();
            OffCargaScreen.Raise();
        }
    }

    /// <summary>
    /// Sends a list of NegocioFacturaCargaViewModel to CARGAR_NEGOCIO_FACTURA through
    /// ConfirmarOperacionAPI, with NegocioModificacionOAltaExitoso as the event and the last flag
    /// true, as in the stock moves.
    /// </summary>
    public void CargarNegocioFactura(List<NegocioFacturaCargaViewModel> negocios)
    {
        StartCoroutine(ConfirmarOperacionAPI(CARGAR_NEGOCIO_FACTURA, RequestType.POST, negocios, NegocioModificacionOAltaExitoso, true));
    }

    #endregion
}

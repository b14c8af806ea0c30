using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Networking;

public partial class ApiController : MonoBehaviour
{
    private System.Collections.IEnumerator ObtenerOrdenesSemanaActualAPI(int idSucursal)
    {
        string uri = DEFAULT_API + TRAER_OTS_SEMANA;
        var payload = new IdSucursalViewModel { IdSucursal = idSucursal };

        using var ordenRequest = CreateRequestData(uri, RequestType.POST, payload);
        yield return ordenRequest.SendWebRequest();

        var json = ordenRequest.downloadHandler.text;

        try
        {
            var result = (SimpleJSON.JSONObject)SimpleJSON.JSON.Parse(json);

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
            Modal.Raise("Error en ObtenerOrdenesSemanaActualAPI: " + ex.Message);
        }
        OffCargaScreen.Raise();
    }

    private System.Collections.IEnumerator ObtenerTodasLasOrdenesAPI(int idSucursal)
    {
        string uri = DEFAULT_API + TRAER_OTS;
        var payload = new IdSucursalViewModel { IdSucursal = idSucursal };

        using var ordenRequest = CreateRequestData(uri, RequestType.POST, payload);
        yield return ordenRequest.SendWebRequest();

        var json = ordenRequest.downloadHandler.text;

        try
        {
            var result = (SimpleJSON.JSONObject)SimpleJSON.JSON.Parse(json);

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

    private OrdenDeTrabajo ConvertirJSONAOrden(SimpleJSON.JSONNode ordenNode)
    {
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

        foreach (var itemNode in ordenNode["carro"]["items"].AsArray)
        {
            decimal precioUnitario;
            decimal descuentoUnitario;
            decimal descuentoTotal;
            decimal valorTotal;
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
    public void ObtenerOperadoresPorOrdenDeTrabajo(int idOrdenTrabajo)
    {
        StartCoroutine(ObtenerOperadoresPorOrdenDeTrabajoAPI(idOrdenTrabajo));
    }

    private System.Collections.IEnumerator ObtenerOperadoresPorOrdenDeTrabajoAPI(int idOrdenTrabajo)
    {
        string uri = DEFAULT_API + TRAER_OPERADORES;
        var payload = new IdOrdenTrabajoViewModel { IdOrdenTrabajo = idOrdenTrabajo };

        using var operadoresRequest = CreateRequestData(uri, RequestType.POST, payload);
        yield return operadoresRequest.SendWebRequest();

        var json = operadoresRequest.downloadHandler.text;

        try
        {
            var result = (SimpleJSON.JSONObject)SimpleJSON.JSON.Parse(json);
            if (!result["success"].AsBool)
            {
                Modal.Raise("Sin Operadores ingresado en esta OT");
            }
            else
            {
                DataManager.Instance.operadoresConsultados.Clear();
                var operadoresServicios = result["objetoGenerico"].AsArray;
                foreach (var opNode in operadoresServicios)
                {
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

    public void ObtenerServiciosPorOperador(int idOperario)
    {
        StartCoroutine(ObtenerServiciosPorOperadorAPI(idOperario));
    }

    private System.Collections.IEnumerator ObtenerServiciosPorOperadorAPI(int idOperario)
    {
        string uri = DEFAULT_API + TRAER_SERVICIOS_OPERADOR;
        var payload = new IdOperarioViewModel { IdOperario = idOperario };

        using var serviciosRequest = CreateRequestData(uri, RequestType.POST, payload);
        yield return serviciosRequest.SendWebRequest();

        var json = serviciosRequest.downloadHandler.text;

        try
        {
            var result = (SimpleJSON.JSONObject)SimpleJSON.JSON.Parse(json);

            if (!result["success"].AsBool)
            {
                // Mostrar modal de error o similar
                Modal.Raise(result["mensaje"]);
            }
            else
            {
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

    public void AltaVehiculo(Vehiculo vehiculo)
    {
        StartCoroutine(AltaVehiculoAPI(vehiculo));
    }

    public System.Collections.IEnumerator AltaVehiculoAPI(Vehiculo vehiculo)
    {
        string uri = DEFAULT_API + ALTA_VEHICULO;

        using (UnityWebRequest _request = CreateRequestData(uri, RequestType.POST, vehiculo))
        {
            yield return _request.SendWebRequest();

            var json = _request.downloadHandler.text;

            try
            {
                var result = (SimpleJSON.JSONObject)SimpleJSON.JSON.Parse(json);

                if (!result["success"].AsBool)
                {
                    Modal.Raise(result["error"]);
                }
                else
                {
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
    public void ObtenerVehiculoPorPatente(string patente)
    {
        // Llamamos a la coroutine que se encarga de hacer la llamada a la API
        StartCoroutine(ObtenerVehiculoPorPatenteAPI(patente));
    }

    public System.Collections.IEnumerator ObtenerVehiculoPorPatenteAPI(string patente)
    {
        string uri = DEFAULT_API + TRAER_VEHICULO_PATENTE;
        var request = new TraerVehiculoViewModel { Patente = patente };

        using (UnityWebRequest _request = CreateRequestData(uri, RequestType.POST, request))
        {
            yield return _request.SendWebRequest();

            var result = SimpleJSON.JSON.Parse(_request.downloadHandler.text);
            try
            {
                if (!result["success"].AsBool)
                {
                    OffCargaScreen.Raise();
                    Modal.Raise("Patente no encontrada");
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

    public void ObtenerVehiculoPorId(int idVehiculo)
    {
        // Llamamos a la coroutine que se encarga de hacer la llamada a la API
        StartCoroutine(ObtenerVehiculoPorIdAPI(idVehiculo));
    }

    public System.Collections.IEnumerator ObtenerVehiculoPorIdAPI(int idVehiculo)
    {
        string uri = DEFAULT_API + TRAER_VEHICULO_ID;
        var request = new IdVehiculoViewModel { IdVehiculo = idVehiculo };

        using (UnityWebRequest _request = CreateRequestData(uri, RequestType.POST, request))
        {
            yield return _request.SendWebRequest();

            var result = SimpleJSON.JSON.Parse(_request.downloadHandler.text);
            try
            {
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
    private Vehiculo MapVehiculoFromNode(SimpleJSON.JSONNode node)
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

    public void ObtenerDocumentosPorTipoYSucursal(int idSucursal, int idTipoDocumento)
    {
        StartCoroutine(ObtenerDocumentosPorTipoYSucursalAPI(idSucursal, idTipoDocumento));
    }

    private System.Collections.IEnumerator ObtenerDocumentosPorTipoYSucursalAPI(int idSucursal, int idTipoDocumento)
    {
        string uri = DEFAULT_API + OBTENER_DOCUMENTOS_POR_TIPO;
        var request = new DocumentoPorTipoViewModel { IdSucursal = idSucursal, IdTipoDocumento = idTipoDocumento };
        using (UnityWebRequest _request = CreateRequestData(uri, RequestType.POST, request))
        {
            yield return _request.SendWebRequest();
            PrintResult(_request, uri); 

            var json = _request.downloadHandler.text;

            try
            {
                var result = (SimpleJSON.JSONObject)SimpleJSON.JSON.Parse(json);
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
                OffCargaScreen.Raise();
            }

        }
    }
    public void ObtenerDocumentosPorNumero(int idSucursal, int numeroDocumento)
    {
        StartCoroutine(ObtenerDocumentosPorNumeroAPI(idSucursal, numeroDocumento));
    }

    private System.Collections.IEnumerator ObtenerDocumentosPorNumeroAPI(int idSucursal, int numeroDocumento)
    {
        string uri = DEFAULT_API + OBTENER_DOCUMENTO_POR_NUMERO;
        var request = new DocumentoPorNumeroViewModel { IdSucursal = idSucursal, NumeroDocumento = numeroDocumento };
        using (UnityWebRequest _request = CreateRequestData(uri, RequestType.POST, request))
        {
            yield return _request.SendWebRequest();
            var json = _request.downloadHandler.text;

            try
            {
                var result = (SimpleJSON.JSONObject)SimpleJSON.JSON.Parse(json);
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
                DocumentosRecibidos.Raise();
                yield break;
            }
            catch (Exception ex)
            {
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

    public void ActualizarStockPorDocumento(int idDocumento)
    {
        StartCoroutine(ActualizarStockPorDocumentoAPI(idDocumento));
    }

    private System.Collections.IEnumerator ActualizarStockPorDocumentoAPI(int idDocumento)
    {
        string uri = DEFAULT_API + UPDATE_STOCK;
        var request = new IdDocumentoViewModel { IdDocumento = idDocumento };
        using (UnityWebRequest _request = CreateRequestData(uri, RequestType.POST, request))
        {
            yield return _request.SendWebRequest();
            var json = _request.downloadHandler.text;

            try
            {
                var result = (SimpleJSON.JSONObject)SimpleJSON.JSON.Parse(json);
                if (!result["success"].AsBool)
                {
                    Modal.Raise(result["error"]);
                }
                else
                {
                    Modal.Raise(result["mensaje"]);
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

    public void ObtenerDocumentosDiaActual(int idSucursal)
    {
        StartCoroutine(ObtenerDocumentosDiaActualAPI(idSucursal));
    }

    private System.Collections.IEnumerator ObtenerDocumentosDiaActualAPI(int idSucursal)
    {
        string uri = DEFAULT_API + GET_DOCUMENTOS_DIA;
        var request = new IdSucursalViewModel { IdSucursal = idSucursal };

        using (UnityWebRequest _request = CreateRequestData(uri, RequestType.POST, request))
        {
            yield return _request.SendWebRequest();
            var json = _request.downloadHandler.text;

            try
            {
                var result = (SimpleJSON.JSONObject)SimpleJSON.JSON.Parse(json);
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
                Modal.Raise("Error en ObtenerDocumentosDiaActualAPI: " + ex.Message);
            }
            OffCargaScreen.Raise();
        }
    }
    public void ObtenerDocumentosSemanaActual(int idSucursal)
    {
        StartCoroutine(ObtenerDocumentosSemanaActualAPI(idSucursal));
    }

    private System.Collections.IEnumerator ObtenerDocumentosSemanaActualAPI(int idSucursal)
    {
        string uri = DEFAULT_API + GET_DOCUMENTOS_SEMANA;
        var request = new IdSucursalViewModel { IdSucursal = idSucursal };

        using (UnityWebRequest _request = CreateRequestData(uri, RequestType.POST, request))
        {
            yield return _request.SendWebRequest();
            var json = _request.downloadHandler.text;

            try
            {
                var result = (SimpleJSON.JSONObject)SimpleJSON.JSON.Parse(json);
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
}

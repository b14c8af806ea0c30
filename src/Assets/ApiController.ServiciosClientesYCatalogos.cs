/*
 * Wraps backend calls for services, service types, categories, clients, people, positions,
 * discounts, brands, origins, suppliers, branches, cash registers and collaborators as Unity
 * coroutines on this MonoBehaviour. Each public void method starts a coroutine and returns at
 * once. Most coroutines build the address from DEFAULT_API plus a route and send the request
 * returned by CreateRequestData. After the yield they parse the JSON reply and check its "success"
 * flag before reading "objetoGenerico". On success they either fill DataManager lists and single
 * results and raise a matching event, or show the server's "mensaje". Failures go to Modal or a
 * response event, and most paths raise OffCargaScreen and dispose the request.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using System;
using System.IO;
using ZXing;
using UnityEngine.UI;
using ZXing.Common;
using SFB;

public partial class ApiController : MonoBehaviour
{

    /// <summary>
    /// Returns immediately. The services arrive later in DataManager.Instance.servicios and are
    /// announced by ServiciosRecibidos.
    /// </summary>
    public void ObtenerServicios(int idSucursal)
    {
        StartCoroutine(ObtenerServiciosAPI(idSucursal));
    }

    /// <summary>
    /// Public, so a caller may also yield on this coroutine directly instead of going through
    /// ObtenerServicios.
    /// </summary>
    public IEnumerator ObtenerServiciosAPI(int idSucursal)
    {
        string URI = DEFAULT_API + OBTENER_SERVICIOS;

        TraerServiciosViewModel model = new TraerServiciosViewModel()
        {
            IdSucursal = idSucursal
        };

        // The branch id travels in the POST body through TraerServiciosViewModel, not in the URI.
        UnityWebRequest request = CreateRequestData(URI, RequestType.POST, model);
        // request.result is never checked here. A network or HTTP failure is handled only through
        // how its body text parses below, ending in the success check or the catch.
        yield return request.SendWebRequest();

        string responseText = request.downloadHandler.text;

        try
        {
            // The cast throws when the reply's top level is not a JSON object. Control then goes
            // to the catch, which still switches the loading screen off.
            JSONObject response = (JSONObject)JSON.Parse(responseText);
            if (!response["success"].AsBool)
            {
                Modal.Raise(response["error"]);
            }
            else
            {
                // The list is cleared only after the server reports success, so a rejected request
                // keeps the previous services. An exception inside the loop leaves the list partly
                // filled and skips ServiciosRecibidos.
                DataManager.Instance.servicios.Clear();
                foreach (JSONNode item in response["objetoGenerico"].AsArray)
                {
                    // Optional numbers are tested against both null and IsNull, so a missing key
                    // and an explicit JSON null both become a C# null rather than a default
                    // number. For example, "minutos": null gives Minutos == null, while "minutos":
                    // 30 gives 30.
                    Servicio servicio =
                            new Servicio()
                            {
                                Id = item["id"].AsInt,
                                Nombre = item["nombre"],
                                Descripcion = item["descripcion"],
                                Precio = item["precio"].AsDecimal,
                                IdSucursal = item["idSucursal"],
                                Minutos = item["minutos"] != null && !item["minutos"].IsNull ? item["minutos"].AsInt : (int?)null,
                                IdTipoServicio = item["idTipoServicio"],
                                BonificacionPorcentaje = item["bonificacionPorcentaje"] != null && !item["bonificacionPorcentaje"].IsNull ? (float)item["bonificacionPorcentaje"].AsDouble : (float?)null,
                                BonificacionValor = item["bonificacionValor"] != null && !item["bonificacionValor"].IsNull ? item["bonificacionValor"].AsDecimal : (decimal?)null,
                                BonificacionTotal = item["bonificacionTotal"] != null && !item["bonificacionTotal"].IsNull ? item["bonificacionTotal"].AsDecimal : (decimal?)null
                            };

                    DataManager.Instance.servicios.Add(servicio);
                }
                // Raised only after the whole list has been rebuilt, so listeners see the complete
                // set.
                ServiciosRecibidos.Raise();
            }
            // Reached after both success and a server-reported failure. The catch repeats the call
            // because an exception skips this line.
            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }
        // The dispose sits after the try/catch rather than in a finally. It is still reached on
        // parse errors because the catch takes every exception.
        request.Dispose();
    }

    public void AltaTipoServicio(AltaModificarTipoServicioViewModel model)
    {
        StartCoroutine(AltaTipoServicioAPI(model));
    }

    /// <summary>
    /// On success this shows the server's "mensaje" and raises
    /// TipoServicioModificacionOAltaExitoso. No DataManager list is touched, so the cached types
    /// stay as they were until ObtenerTiposServicio runs again.
    /// </summary>
    public IEnumerator AltaTipoServicioAPI(AltaModificarTipoServicioViewModel model)
    {
        string URI = DEFAULT_API + ALTA_TIPOSERVICIO;

        UnityWebRequest tipoServicioRequest = CreateRequestData(URI, RequestType.POST, model);

        yield return tipoServicioRequest.SendWebRequest();
        string responseText = tipoServicioRequest.downloadHandler.text;

        try
        {
            JSONObject response = (JSONObject)JSON.Parse(responseText);
            if (!response["success"].AsBool)
            {
                Modal.Raise(response["error"]);
            }
            else
            {
                Modal.Raise(response["mensaje"]);
                TipoServicioModificacionOAltaExitoso.Raise();
            }
            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }
        tipoServicioRequest.Dispose();

    }

    public void ObtenerTiposServicio()
    {
        StartCoroutine(ObtenerTiposServicioAPI());
    }

    /// <summary>
    /// A GET with no body. It rebuilds DataManager.Instance.tiposServicios and raises
    /// TiposServiciosRecibidos.
    /// </summary>
    public IEnumerator ObtenerTiposServicioAPI()
    {
        string URI = DEFAULT_API + TRAER_TIPOSERVICIO;

        UnityWebRequest Request = CreateRequestData(URI, RequestType.GET, null);

        yield return Request.SendWebRequest();
        string responseText = Request.downloadHandler.text;

        try
        {
            JSONObject response = (JSONObject)JSON.Parse(responseText);

            if (!response["success"].AsBool)
            {
                Modal.Raise(response["error"]);
            }
            else
            {
                // Cleared only inside the success branch, the same way as the services list above.
                DataManager.Instance.tiposServicios.Clear();
                foreach (JSONNode item in response["objetoGenerico"].AsArray)
                {
                    TipoServicio tipoServicio =
                        new TipoServicio()
                        {
                            Id = item["id"].AsInt,
                            TipoServicioNombre = item["tipoServicioNombre"]
                        };
                    DataManager.Instance.tiposServicios.Add(tipoServicio);
                }
                TiposServiciosRecibidos.Raise();
            }
            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }
        finally
        {
            // Runs once per call whatever happens in the try, including parse exceptions. It is
            // skipped only if the coroutine is stopped before the reply arrives, because the try
            // has not been entered yet.
            DataManager.Instance.CompletarTarea();
        }
        Request.Dispose();
    }

    //Servicios Plantilla


    public void DescargarPlantillaServicios()
    {
        StartCoroutine(DescargarPlantillaServiciosAPI());
    }

    /// <summary>
    /// Downloads the bulk-load template as raw bytes and writes it to a file the user picks.
    /// </summary>
    private IEnumerator DescargarPlantillaServiciosAPI()
    {
        string URI = DEFAULT_API + GET_PLANILLA_SERVICIOS;
        UnityWebRequest request = CreateRequestData(URI, RequestType.GET, null);

        yield return request.SendWebRequest();

        try
        {
            // Unlike the JSON calls, this checks the transport result first. The body is binary
            // file data, not a success/error object.
            if (request.result == UnityWebRequest.Result.Success)
            {
                // Abrir un diálogo para que el usuario seleccione la carpeta de descarga
                string path = "";
                // An empty or null path from this dialog sends control to the fallback location
                // below instead of aborting the download.
                path = StandaloneFileBrowser.SaveFilePanel(
                    "Seleccionar carpeta de descarga",
                    "",
                    "PlantillaCargaMasivaServicios",  
                    "xlsx"
                );
                
                string finalPath;
                if (!string.IsNullOrEmpty(path))
                {
                    finalPath = path; 
                }
                else
                {
                    // The fallback uses a fixed file name inside Application.persistentDataPath.
                    // File.WriteAllBytes replaces any earlier copy there, so repeated fallback
                    // downloads overwrite each other.
                    finalPath = Path.Combine(Application.persistentDataPath, "PlantillaCargaMasivaServicios.xlsx");
                    Debug.LogWarning("Carpeta seleccionada no válida, usando ruta predeterminada: " + finalPath);
                    Modal.Raise("Carpeta no válida. Archivo guardado en la ruta predeterminada.");
                }

                // Obtener los datos del archivo desde la respuesta
                byte[] fileData = request.downloadHandler.data;

                // A separate try, so a disk error such as a locked file or a denied folder gets
                // its own message instead of the outer generic one.
                try
                {
                    // Guardar el archivo en la carpeta seleccionada
                    File.WriteAllBytes(finalPath, fileData);
                    Debug.Log("Archivo guardado en: " + finalPath);
                    Modal.Raise("Plantilla descargada exitosamente en: " + finalPath);
                }
                catch (Exception ex)
                {
                    Debug.LogError("Error al guardar el archivo: " + ex.Message);
                    Modal.Raise("Error al guardar el archivo: " + ex.Message);
                }

                
            }
            else
            {
                Modal.Raise("Error al descargar la plantilla: " + request.error);
            }
        }
        catch (Exception e)
        {
            Modal.Raise("DescargarPlantillaServiciosAPI: " + e.Message);
        }
        finally
        {
            // In the finally so the loading screen is cleared and the request freed on every path,
            // including a failed download or write.
            OffCargaScreen.Raise();
            request.Dispose();
        }
    }

    public void CargaMasivaServicios(List<Servicio> servicios)
    {
        StartCoroutine(CargaMasivaServiciosAPI(servicios));
    }

    /// <summary>
    /// The whole list is handed to CreateRequestData as the POST body in a single request.
    /// </summary>
    private IEnumerator CargaMasivaServiciosAPI(List<Servicio> servicios)
    {
        string URI = DEFAULT_API + POST_CARGA_MASIVA_SERVICIOS;
        UnityWebRequest request = CreateRequestData(URI, RequestType.POST, servicios);
        yield return request.SendWebRequest();
        try
        {
            // The reply body is never read. The message shown depends only on request.result, that
            // is, on the transport and the HTTP status.
            if (request.result == UnityWebRequest.Result.Success)
            {
                Debug.Log("Carga masiva de servicios exitosa.");
                Modal.Raise("Carga masiva de servicios exitosa.");
            }
            else
            {
                Debug.LogError("Error en la carga masiva de servicios: " + request.error);
                Modal.Raise("Error en la carga masiva de servicios: " + request.error);
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Excepción durante la carga masiva de servicios: " + e.Message);
            Modal.Raise("Excepción durante la carga masiva de servicios: " + e.Message);
        }
        finally
        {
            OffCargaScreen.Raise();
            request.Dispose();
        }
    }

    public void ListarCategorias()
    {
        StartCoroutine(ListarCategoriasAPI());
    }

    /// <summary>
    /// Rebuilds DataManager.Instance.categorias together with their subcategories, then raises
    /// ListaCategoriasRecibida.
    /// </summary>
    public IEnumerator ListarCategoriasAPI()
    {
        string URI = DEFAULT_API + GET_CATEGORIAS;

        UnityWebRequest categoriaRequest = CreateRequestData(URI, RequestType.GET, null);

        yield return categoriaRequest.SendWebRequest();
        // Parsed outside the try. An exception here would end the coroutine before CompletarTarea
        // or Dispose run.
        JSONNode Respuesta = JSON.Parse(categoriaRequest.downloadHandler.text);

        // LimpiarCategorias runs before the success flag is read, so it runs whatever the server
        // answers.
        DataManager.Instance.LimpiarCategorias();
        try
        {
            // Read before the flag check but iterated only in the success branch below.
            JSONArray jsonArray = Respuesta["objetoGenerico"].AsArray;
            if (!Respuesta["success"].AsBool)
            {
                OffCargaScreen.Raise();
                Modal.Raise(Respuesta["error"]);
                
            }
            else
            {
                try
                {
                    // A category is added only after all its subcategories are built. An exception
                    // partway drops that category but keeps the ones already added, and
                    // ListaCategoriasRecibida is not raised.
                    foreach (JSONNode categoriaData in jsonArray)
                    { 
                        Categoria categoria = new Categoria
                        {
                            Id = categoriaData["id"].AsInt,
                            Nombre = categoriaData["nombre"]
                        };

                        // Subcategories come nested inside each category object. Their idCategoria
                        // is copied as sent, without being compared to the parent's Id.
                        foreach (JSONNode subcategoriaData in categoriaData["subcategorias"].AsArray)
                        { 
                            Subcategoria subcategoria = new Subcategoria
                            {
                                Id = subcategoriaData["id"].AsInt,
                                Nombre = subcategoriaData["nombre"],
                                IdCategoria = subcategoriaData["idCategoria"].AsInt,
                            };

                            categoria.Subcategorias.Add(subcategoria);
                        } 
                        DataManager.Instance.categorias.Add(categoria);
                    }
                    // OffCargaScreen is raised separately in each branch because nothing runs
                    // after the if/else for both outcomes.
                    OffCargaScreen.Raise();
                    ListaCategoriasRecibida.Raise();
                }
                catch (Exception e)
                {
                    Debug.Log("Error " + e);
                    OffCargaScreen.Raise();
                    Modal.Raise(  "Error " + e);
                }
            }
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }
        finally
        {
            // Called on every path that enters the try, as in ObtenerTiposServicioAPI and
            // ListarCargosAPI.
            DataManager.Instance.CompletarTarea();
        }
        categoriaRequest.Dispose();
    }

    public void AltaOModificarCategoria(AltaOModificacionCategoriaViewModel model)
    {
        StartCoroutine(AltaOModificacionCategoriaAPI(model));
    }

    /// <summary>
    /// Both new and changed categories are posted to ALTA_CATEGORIA. On success the "mensaje" is
    /// shown and CategoriaModificacionOAltaExitoso fires.
    /// </summary>
    public IEnumerator AltaOModificacionCategoriaAPI(AltaOModificacionCategoriaViewModel model)
    {
        string URI = DEFAULT_API + ALTA_CATEGORIA;
         
        UnityWebRequest categoriaRequest = CreateRequestData(URI, RequestType.POST, model);

        yield return categoriaRequest.SendWebRequest();
        string responseText = categoriaRequest.downloadHandler.text;

        try
        {
            JSONObject response = (JSONObject)JSON.Parse(responseText);
            if (!response["success"].AsBool)
            {
                Modal.Raise(response["error"]);
            }
            else
            {
                Modal.Raise(response["mensaje"]);
                CategoriaModificacionOAltaExitoso.Raise();
            }
            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }
        finally
        {
            // Unlike the subcategory coroutine below, this one also calls CompletarTarea.
            DataManager.Instance.CompletarTarea();
        }
        categoriaRequest.Dispose();
    }

    public void AltaOModificarSubcategoria(AltaOModificacionSubcategoriaViewModel model)
    {
        StartCoroutine(AltaOModificacionSubcategoriaAPI(model));
    }

    public IEnumerator AltaOModificacionSubcategoriaAPI(AltaOModificacionSubcategoriaViewModel model)
    {
        string URI = DEFAULT_API + ALTA_SUBCATEGORIA;

        UnityWebRequest subcategoriaRequest = CreateRequestData(URI, RequestType.POST, model);

        yield return subcategoriaRequest.SendWebRequest();
        string responseText = subcategoriaRequest.downloadHandler.text;

        try
        {
            JSONObject response = (JSONObject)JSON.Parse(responseText);
            if (!response["success"].AsBool)
            {
                Modal.Raise(response["error"]);
            }
            else
            {
                Modal.Raise(response["mensaje"]);
                SubcategoriaModificacionOAltaExitoso.Raise();
            }
            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }
        subcategoriaRequest.Dispose();
    }

    //CLIENTES

    public void ListarClientes()
    {
        // Calls the overload below with the fixed GET_CLIENTES route. The overload accepts any
        // route that returns the same client array shape.
        StartCoroutine(ListarClientes(GET_CLIENTES));
    }

    public IEnumerator ListarClientes(string route)
    {
        string URI = DEFAULT_API + route;

        UnityWebRequest ClientesRequest = CreateRequestData(URI, RequestType.GET, null);

        yield return ClientesRequest.SendWebRequest();
        // Parsed outside the try, as in ListarCategoriasAPI. DataManager.LimpiarClientes likewise
        // runs before the success flag is read.
        JSONNode Respuesta = JSON.Parse(ClientesRequest.downloadHandler.text);

        DataManager.LimpiarClientes();
        try
        {
            JSONArray jsonArray = Respuesta["objetoGenerico"].AsArray;
            // A rejected request is reported through RespuestaConsultaClientes with the server
            // text, not through Modal.
            if (!Respuesta["success"].AsBool)
            {
                OffCargaScreen.Raise();
                RespuestaConsultaClientes.Raise(Respuesta["error"]); 
            }
            else
            {
                // This try guards only the loop. After it, whether or not it caught anything,
                // OffCargaScreen and ListaClientesRecibida fire with the clients added so far. A
                // mid-list failure therefore raises the error event first and then the list event.
                try
                {
                    foreach (JSONNode item in jsonArray)
                    {
                        // Fields are copied straight from the reply keys. estado and posee_credito
                        // go through AsBool; the rest rely on SimpleJSON's implicit conversions.
                        Cliente cliente = new Cliente
                        {
                            id = item["id"],
                            id_rut = item["id_rut"],
                            nombre = item["nombre"],
                            fecha_alta = item["fecha_alta"],
                            fecha_baja = item["fecha_baja"],
                            estado = item["estado"].AsBool,
                            posee_credito = item["posee_credito"].AsBool,
                            id_credito = item["id_credito"],
                            id_tipoCliente = item["id_tipoCliente"],
                            email = item["email"],
                            telefono_principal = item["telefono_principal"],
                            id_direccion = item["id_direccion"],
                            id_contacto = item["id_contacto"]
                        };

                        DataManager.clientes.Add(cliente);
                    }
                }
                catch (Exception e)
                {
                    Debug.Log("Error " + e);
                    OffCargaScreen.Raise();
                    RespuestaConsultaClientes.Raise("Error " + e);
                }
                OffCargaScreen.Raise(); 
                ListaClientesRecibida.Raise();
            }
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }
        ClientesRequest.Dispose();
    }

    public void ConsultarCliente(string rut)
    {
        StartCoroutine(ConsultarClienteAPI(rut));
    }

    /// <summary>
    /// Looks up one client by RUT, posted in a CredencialesCliente body, and stores the result in
    /// DataManager.clienteConsultado.
    /// </summary>
    public IEnumerator ConsultarClienteAPI(string _rut)
    { 
        string URI = DEFAULT_API + CONSULTA_CLIENTE;
        CredencialesCliente c = new CredencialesCliente()
        {
            rut = _rut
        };

        UnityWebRequest ClientesRequest = CreateRequestData(URI, RequestType.POST, c);

        yield return ClientesRequest.SendWebRequest();
        string responseText = ClientesRequest.downloadHandler.text;

        // Reset before parsing, so a failed lookup never leaves a previous client in place.
        DataManager.clienteConsultado = null;
        try
        {
            JSONObject Respuesta = (JSONObject)JSON.Parse(responseText);

            if (!Respuesta["success"].AsBool)
            {
                OffCargaScreen.Raise();
                // Both outcomes go through RespuestaConsultaCliente: the server's "error" here, or
                // its "mensaje" after a success.
                RespuestaConsultaCliente.Raise(Respuesta["error"]);
            }
            else
            {
                try
                {
                    Cliente cliente = new Cliente
                    {
                        id = Respuesta["objetoGenerico"]["id"],
                        id_rut = Respuesta["objetoGenerico"]["id_rut"],
                        nombre = Respuesta["objetoGenerico"]["nombre"],
                        fecha_alta = Respuesta["objetoGenerico"]["fecha_alta"],
                        fecha_baja = Respuesta["objetoGenerico"]["fecha_baja"],
                        estado = Respuesta["objetoGenerico"]["estado"].AsBool,
                        posee_credito = Respuesta["objetoGenerico"]["posee_credito"].AsBool,
                        id_credito = Respuesta["objetoGenerico"]["id_credito"],
                        id_tipoCliente = Respuesta["objetoGenerico"]["id_tipoCliente"],
                        email = Respuesta["objetoGenerico"]["email"],
                        telefono_principal = Respuesta["objetoGenerico"]["telefono_principal"],
                        id_direccion = Respuesta["objetoGenerico"]["id_direccion"],
                        id_contacto = Respuesta["objetoGenerico"]["id_contacto"],
                    };
                    DataManager.clienteConsultado = cliente;
                    OffCargaScreen.Raise();
                    RespuestaConsultaCliente.Raise(Respuesta["mensaje"]);

                }
                catch (Exception e)
                {
                    // An exception while building the Cliente is only logged. On this path neither
                    // OffCargaScreen nor RespuestaConsultaCliente fires, and clienteConsultado
                    // stays null.
                    Debug.Log("Error " + e);
                }
            }
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }
        ClientesRequest.Dispose();
    }

    public void ConsultarDatosPersona(string rut)
    {
        StartCoroutine(ConsultarDataPersonaAPI(rut));
    }

    public void ConsultarDatosEmpresa(string rut)
    {
        Debug.Log("ConsultarDatosEmpresa");

        StartCoroutine(ConsultarDataEmpresaAPI(rut));
    }

    /// <summary>
    /// The reply is flat. Its direccion, comuna, ciudad, phone and email keys are regrouped into
    /// nested Direccion and Contacto objects, and id_rut is stored as rut_empresa.
    /// </summary>
    public IEnumerator ConsultarDataEmpresaAPI(string _rut)
    {
        string URI = DEFAULT_API + DATA_EMPRESA;
        CredencialesCliente c = new CredencialesCliente()
        {
            rut = _rut
        };

        UnityWebRequest ClientesRequest = CreateRequestData(URI, RequestType.POST, c);

        yield return ClientesRequest.SendWebRequest();
        string responseText = ClientesRequest.downloadHandler.text;

        // Reset before parsing, so any failure leaves EmpresaConsultada null. This result lives on
        // DataManager.Instance, while the client results are reached through DataManager directly.
        DataManager.Instance.EmpresaConsultada = null;
        try
        {
            JSONObject Respuesta = (JSONObject)JSON.Parse(responseText);

            if (!Respuesta["success"].AsBool)
            {
                OffCargaScreen.Raise();
                RespuestaConsultaCliente.Raise(Respuesta["error"]);
            }
            else
            {
                try
                {
                    Empresa cliente = new Empresa
                    {
                        rut_empresa = Respuesta["objetoGenerico"]["id_rut"],
                        razon_social = Respuesta["objetoGenerico"]["razon_social"],
                        giro = Respuesta["objetoGenerico"]["giro"],
                        direccion = new Direccion()
                        {
                            direccion = Respuesta["objetoGenerico"]["direccion"],
                            comuna = Respuesta["objetoGenerico"]["comuna"],
                            ciudad = Respuesta["objetoGenerico"]["ciudad"]
                        },
                        contacto = new Contacto()
                        {
                            telefono_principal = Respuesta["objetoGenerico"]["telefono_principal"],
                            telefono_secundario = Respuesta["objetoGenerico"]["telefono_secundario"],
                            email = Respuesta["objetoGenerico"]["email"],
                        }
                    };
                    DataManager.Instance.EmpresaConsultada = cliente;
                    OffCargaScreen.Raise();
                    // Two events fire on success: the shared RespuestaConsultaCliente with the
                    // message, then RespuestaDatosEmpresa once EmpresaConsultada is already set.
                    RespuestaConsultaCliente.Raise(Respuesta["mensaje"]);
                    RespuestaDatosEmpresa.Raise();
                }
                catch (Exception e)
                {
                    // As in ConsultarClienteAPI, a build error here is only logged.
                    Debug.Log("Error " + e);
                }
            }
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }
        ClientesRequest.Dispose();
    }

    /// <summary>
    /// Both client-creation entry points raise AltaClientesExitosa on success, so the event alone
    /// does not tell which kind was created.
    /// </summary>
    public void AltaClienteParticular(ClienteParticular cp)
    {
        StartCoroutine(AltaOModificacionClienteParticularAPI(cp));
    }
    public void AltaClienteEmpresa(ClienteEmpresa ce)
    {
        StartCoroutine(AltaOModificacionClienteEmpresaAPI(ce));
    }

    public IEnumerator AltaOModificacionClienteEmpresaAPI(ClienteEmpresa ce)
    {
        string URI = DEFAULT_API + ALTA_CLIENTE_EMPRESA;

        UnityWebRequest ClientesRequest = CreateRequestData(URI, RequestType.POST, ce);

        yield return ClientesRequest.SendWebRequest();
        string responseText = ClientesRequest.downloadHandler.text;

        try
        {
            JSONObject Respuesta = (JSONObject)JSON.Parse(responseText);

            if (!Respuesta["success"].AsBool)
            {
                Modal.Raise(Respuesta["error"]);
            }
            else
            {
                Modal.Raise(Respuesta["mensaje"]);
                AltaClientesExitosa.Raise();
            }
            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }
        ClientesRequest.Dispose();
    }

    public IEnumerator AltaOModificacionClienteParticularAPI(ClienteParticular cp)
    {
        string URI = DEFAULT_API + ALTA_CLIENTE_PERSONA;
        UnityWebRequest ClientesRequest = CreateRequestData(URI, RequestType.POST, cp);

        yield return ClientesRequest.SendWebRequest();
        string responseText = ClientesRequest.downloadHandler.text;

        try
        {
            JSONObject Respuesta = (JSONObject)JSON.Parse(responseText);

            if (!Respuesta["success"].AsBool)
            {
                Modal.Raise(Respuesta["error"]);
            }
            else
            {
                Modal.Raise(Respuesta["mensaje"]);

                AltaClientesExitosa.Raise();
            }
            OffCargaScreen.Raise();
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }
        ClientesRequest.Dispose();
    }

    /// <summary>
    /// The cast outside the try requires the reply's top level to be a JSON array. The parsed
    /// result is only logged and nothing is stored.
    /// </summary>
    public IEnumerator TestURI(string route)
    {
        string URI = DEFAULT_API + route;

        UnityWebRequest ClientesRequest = CreateRequestData(URI, RequestType.GET, null);

        yield return ClientesRequest.SendWebRequest();
        JSONArray Respuesta = (JSONArray)JSON.Parse(ClientesRequest.downloadHandler.text);
        try
        {
            Debug.Log(Respuesta);
        }
        catch (Exception e)
        {
            Debug.Log("Error " + e);
        }
        ClientesRequest.Dispose();
    }

    /// <summary>
    /// Same request shape as the company lookup, but posted to DATA_PERSONA. The flat reply becomes
    /// a DatosParticular stored in DataManager.ParticularConsultado.
    /// </summary>
    public IEnumerator ConsultarDataPersonaAPI(string _rut)
    {
        string URI = DEFAULT_API + DATA_PERSONA;
        CredencialesCliente c = new CredencialesCliente()
        {
            rut = _rut
        };

        UnityWebRequest ClientesRequest = CreateRequestData(URI, RequestType.POST, c);

        yield return ClientesRequest.SendWebRequest();
        string responseText = ClientesRequest.downloadHandler.text;

        DataManager.ParticularConsultado = null;
        try
        {
            JSONObject Respuesta = (JSONObject)JSON.Parse(responseText);

            if (!Respuesta["success"].AsBool)
            {
                OffCargaScreen.Raise();
                RespuestaConsultaCliente.Raise(Respuesta["error"]);
            }
            else
            {
                try
                {
                    DatosParticular cliente = new DatosParticular
                    {
                        id_rut = Respuesta["objetoGenerico"]["id_rut"],
                        nombre = Respuesta["objetoGenerico"]["nombre"],
                        fecha_nacimiento = Respuesta["objetoGenerico"]["fecha_nacimiento"],
                        direccion = Respuesta["objetoGenerico"]["direccion"],
                        comuna = Respuesta["objetoGenerico"]["comuna"],
                        ciudad = Respuesta["objetoGenerico"]["ciudad"],
                        telefono_principal = Respuesta["objetoGenerico"]["telefono_principal"],
                        telefono_secundario = Respuesta["objetoGenerico"]["telefono_secundario"],
                        email = Respuesta["objetoGenerico"]["email"],
                    };
                    DataManager.ParticularConsultado = cliente;
                    OffCargaScreen.Raise();
                    RespuestaConsultaCliente.Raise(Respuesta["mensaje"]);
                    // RespuestaDatosPersona follows RespuestaConsultaCliente, mirroring the
                    // company lookup.
                    RespuestaDatosPersona.Raise();
                }
                catch (Exception e)
                {
                    // Unlike the client and company lookups, a build error here is also shown
                    // through Modal.
                    Debug.Log("Error " + e);
                    Modal.Raise("Error " + e);
                }
            }
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise("Error " + e);
        }
        ClientesRequest.Dispose();
    }


    public void ConsultarRutPersona(string rut)
    {
        StartCoroutine(ConsultarPersonaRoutine(rut));
    }

    /// <summary>
    /// Uses a literal route instead of a route constant. It expects nested "direccion" and
    /// "contacto" objects in the reply, unlike the flat DATA_PERSONA reply.
    /// </summary>
    private IEnumerator ConsultarPersonaRoutine(string _rut)
    {
        string url = DEFAULT_API + "/api/Persona/ConsultaPersona";
        var consultapersonaViewModel = new ConsultaPersonaViewModel()
        {
            rut = _rut
        };

        UnityWebRequest personaRequest = CreateRequestData(url, RequestType.POST, consultapersonaViewModel);

        yield return personaRequest.SendWebRequest();

        JSONNode response = JSON.Parse(personaRequest.downloadHandler.text);

        // Reset before any check, so every failure path leaves PersonaConsultada null.
        DataManager.Instance.PersonaConsultada = null;

        // yield break is allowed inside a try that has a catch, and the finally below still runs
        // on it, so each early exit disposes the request.
        try
        {
            if (!response["success"].AsBool)
            {
                OffCargaScreen.Raise();
                // Any server-side failure is shown as "not found" whatever the "error" text says,
                // and RespuestaConsultaPersona receives the "not registered" text.
                Modal.Raise("Persona no encontrada");
                RespuestaConsultaPersona.Raise("Persona no registrada");
                yield break;
            }

            var data = response["objetoGenerico"];

            // SimpleJSON's node for a missing key compares equal to null, so this also catches a
            // reply without "objetoGenerico". This path does not raise RespuestaConsultaPersona.
            if (data == null)
            {
                OffCargaScreen.Raise();
                Modal.Raise("Persona no encontrada");
                yield break;
            }

            Persona persona = new Persona
            {
                rut_persona = data["rut_persona"],
                nombre_completo = data["nombre_completo"],
                fecha_nacimiento = data["fecha_nacimiento"],
                Direccion = new Direccion()
                {
                    direccion = data["direccion"]["direccion"],
                    comuna = data["direccion"]["comuna"],
                    ciudad = data["direccion"]["ciudad"]
                },
                Contacto = new Contacto()
                {
                    telefono_principal = data["contacto"]["telefono_principal"],
                    telefono_secundario = data["contacto"]["telefono_secundario"],
                    email = data["contacto"]["email"]
                }
            };

            DataManager.Instance.PersonaConsultada = persona;
            OffCargaScreen.Raise();
            // PersonaConsultadaRecibida fires before the text response, and PersonaConsultada is
            // already stored when it does.
            PersonaConsultadaRecibida.Raise();

            RespuestaConsultaPersona.Raise("Persona encontrada");
        }
        catch (Exception e)
        {
            Debug.Log("Error " + e);
            OffCargaScreen.Raise();
            Modal.Raise("Error " + e);
        }
        finally
        {
            personaRequest.Dispose();
        }
    }

    public void ListarCargos()
    {
        StartCoroutine(ListarCargosAPI());
    }

    /// <summary>
    /// Same flow as ListarCategoriasAPI. LimpiarCargos runs before the flag check, errors go to
    /// RespuestaConsultaCargos, and CompletarTarea runs in the finally.
    /// </summary>
    public IEnumerator ListarCargosAPI()
    {
        string URI = DEFAULT_API + GET_CARGOS;

        UnityWebRequest cargosRequest = CreateRequestData(URI, RequestType.GET, null);

        yield return cargosRequest.SendWebRequest();
        JSONNode Respuesta = JSON.Parse(cargosRequest.downloadHandler.text);

        DataManager.Instance.LimpiarCargos();
        try
        {
            JSONArray jsonArray = Respuesta["objetoGenerico"].AsArray;
            if (!Respuesta["success"].AsBool)
            {
                OffCargaScreen.Raise();
                RespuestaConsultaCargos.Raise(Respuesta["error"]);
            }
            else
            {
                try
                {
                    // Positions are appended one at a time to DataManager.Instance.Cargos, so a
                    // failure mid-loop keeps the entries added before it.
                    foreach (JSONNode cargosData in jsonArray)
                    {
                        Cargo cargo = new Cargo
                        {
                            id = cargosData["id"].AsInt,
                            cargo = cargosData["cargo"]
                        };

                        DataManager.Instance.Cargos.Add(cargo);
                    }
                    OffCargaScreen.Raise();
                    ListaCargosRecibida.Raise();
                }
                catch (Exception e)
                {
                    Debug.Log("Error " + e);
                    OffCargaScreen.Raise();
                    RespuestaConsultaCargos.Raise("Error " + e);
                }
            }
        }
        catch (Exception e)
        {
            OffCargaScreen.Raise();
            Modal.Raise(" Error : " + e.Message);
        }
        finally
        {
            DataManager.Instance.CompletarTarea();
        }
        cargosRequest.Dispose();
    }

    public void TraerRetirosPorMesYCaja(int idSucursal, int idCaja, int mes, int anio)
    {
        StartCoroutine(TraerRetirosPorMesYCajaAPI( idSucursal,  idCaja,  mes,  anio));
    }

    public void AltaServicio(AltaModificarServicioViewModel servicio)
    {
        // Delegates to the shared ConfirmarOperacionAPI coroutine. The last argument is true here
        // and for DarBajaDescuento, and false for the list requests in this file.
        StartCoroutine(ConfirmarOperacionAPI(ALTA_SERVICIO, RequestType.POST, servicio, ServicioModificacionOAltaExitoso, true));
    }

    //DESCUENTOS

    public void ObtenerDescuentosProductosPorSucursal(int idSucursal)
    {
        // Nadie guarda esta lista todavía: solo se avisa que llegó
        StartCoroutine(ConfirmarOperacionAPI(LISTA_DESCUENTOS_PRODUCTOS_ACTIVOS, RequestType.POST, new IdSucursalViewModel { IdSucursal = idSucursal }, DescuentosProductosRecibidos, false));
    }

    /// <summary>
    /// Same call as the product version above, with the services route and
    /// DescuentosServiciosRecibidos as the event.
    /// </summary>
    public void ObtenerDescuentosServiciosPorSucursal(int idSucursal)
    {
        StartCoroutine(ConfirmarOperacionAPI(LISTA_DESCUENTOS_SERVICIOS_ACTIVOS, RequestType.POST, new IdSucursalViewModel { IdSucursal = idSucursal }, DescuentosServiciosRecibidos, false));
    }

    public void ObtenerDescuentosActivosPorServicioYSucursal(int idServicio, int idSucursal)
    {
        StartCoroutine(ObtenerDescuentosActivosPorServicioYSucursalAPI(idServicio, idSucursal));
    }

    /// <summary>
    /// The body is an anonymous object, so its keys come from the property names IdServicio and
    /// IdSucursal.
    /// </summary>
    private IEnumerator ObtenerDescuentosActivosPorServicioYSucursalAPI(int idServicio, int idSucursal)
    {
        var model = new { IdServicio = idServicio, IdSucursal = idSucursal };
        UnityWebRequest descuentosRequest = CreateRequestData(DEFAULT_API + LISTA_DESCUENTOS_SERVICIOS_ACTIVOS_PARTICULAR, RequestType.POST, model);

        yield return descuentosRequest.SendWebRequest();

        try
        {
            JSONObject response = (JSONObject)JSON.Parse(descuentosRequest.downloadHandler.text);
            if (!response["success"].AsBool)
            {
                Modal.Raise(response["error"]);
                // yield break jumps to the finally, so a rejected request still disposes the
                // request and clears the loading screen.
                yield break;
            }

            // The field is assigned only after ConvertirLista returns. Any item that fails to
            // convert leaves the previous list in place, for example a fechaModificacion that
            // DateTime.Parse cannot read under the current culture.
            DataManager.Instance.descuentosServiciosParticular = ConvertirLista(response["objetoGenerico"], item => new DescuentoActivoServicioViewModel
            {
                IdDescuento = item["idDescuento"].AsInt,
                NombreDescuento = item["nombreDescuento"],
                PorcentajeDescuento = item["porcentajeDescuento"].AsFloat,
                FechaModificacion = DateTime.Parse(item["fechaModificacion"])
            });
            DescuentosServiciosParticularRecibidos.Raise();
        }
        catch (Exception e)
        {
            Modal.Raise("Error en ObtenerDescuentosActivosPorServicioYSucursalAPI: " + e.Message);
        }
        finally
        {
            descuentosRequest.Dispose();
            OffCargaScreen.Raise();
        }
    }

    public void DarBajaDescuento(int idDescuento)
    {
        // The body carries only IdDescuento. Success is announced through DescuentoBajaExitosa.
        StartCoroutine(ConfirmarOperacionAPI(BAJA_DESCUENTO, RequestType.POST, new { IdDescuento = idDescuento }, DescuentoBajaExitosa, true));
    }

    //CLASIFICACIONES Y PROVEEDORES

    public void ListarMarcas()
    {
        StartCoroutine(ListarMarcasAPI());
    }

    /// <summary>
    /// Assigns a new list to DataManager.Instance.marcas rather than clearing the old one, so code
    /// still holding the old list does not see the change.
    /// </summary>
    private IEnumerator ListarMarcasAPI()
    {
        UnityWebRequest marcasRequest = CreateRequestData(DEFAULT_API + GET_MARCAS, RequestType.GET, null);

        yield return marcasRequest.SendWebRequest();

        try
        {
            JSONObject response = (JSONObject)JSON.Parse(marcasRequest.downloadHandler.text);
            if (!response["success"].AsBool)
            {
                Modal.Raise(response["error"]);
                yield break;
            }

            DataManager.Instance.marcas = ConvertirLista(response["objetoGenerico"], item => new Marca { Id = item["id"].AsInt, Nombre = item["nombre"] });
            ListaMarcasRecibida.Raise();
        }
        catch (Exception e)
        {
            Modal.Raise("Error en ListarMarcasAPI: " + e.Message);
        }
        finally
        {
            marcasRequest.Dispose();
            OffCargaScreen.Raise();
        }
    }

    public void ListarOrigenes()
    {
        StartCoroutine(ListarOrigenesAPI());
    }

    private IEnumerator ListarOrigenesAPI()
    {
        UnityWebRequest origenesRequest = CreateRequestData(DEFAULT_API + GET_ORIGENES, RequestType.GET, null);

        yield return origenesRequest.SendWebRequest();

        try
        {
            JSONObject response = (JSONObject)JSON.Parse(origenesRequest.downloadHandler.text);
            if (!response["success"].AsBool)
            {
                Modal.Raise(response["error"]);
                yield break;
            }

            // Replaced as a whole, as with marcas.
            DataManager.Instance.origenes = ConvertirLista(response["objetoGenerico"], item => new Origen { Id = item["id"].AsInt, Nombre = item["nombre"] });
            ListaOrigenesRecibida.Raise();
        }
        catch (Exception e)
        {
            Modal.Raise("Error en ListarOrigenesAPI: " + e.Message);
        }
        finally
        {
            origenesRequest.Dispose();
            OffCargaScreen.Raise();
        }
    }

    public void ListarMedidas()
    {
        // Ninguna pantalla lee las medidas: solo se avisa que llegaron
        StartCoroutine(ConfirmarOperacionAPI(GET_MEDIDAS, RequestType.GET, null, ListaMedidasRecibida, false));
    }

    public void ListarProveedores()
    {
        StartCoroutine(ListarProveedoresAPI());
    }

    /// <summary>
    /// Each supplier's company is read from a nested "empresa" object with its own "direccion" and
    /// "contacto". Its product ids come from an inner ConvertirLista over "idProductosProveedor".
    /// </summary>
    private IEnumerator ListarProveedoresAPI()
    {
        UnityWebRequest proveedoresRequest = CreateRequestData(DEFAULT_API + GET_PROVEEDORES, RequestType.GET, null);

        yield return proveedoresRequest.SendWebRequest();

        try
        {
            JSONObject response = (JSONObject)JSON.Parse(proveedoresRequest.downloadHandler.text);
            if (!response["success"].AsBool)
            {
                Modal.Raise(response["error"]);
                yield break;
            }

            DataManager.Instance.proveedores = ConvertirLista(response["objetoGenerico"], item => new Proveedor
            {
                Id = item["id"].AsInt,
                Empresa = new Empresa
                {
                    rut_empresa = item["empresa"]["id_rut"],
                    razon_social = item["empresa"]["razon_social"],
                    giro = item["empresa"]["giro"],
                    direccion = ConvertirJSONADireccion(item["empresa"]["direccion"]),
                    contacto = ConvertirJSONAContacto(item["empresa"]["contacto"])
                },
                IdProductosProveedor = ConvertirLista(item["idProductosProveedor"], id => id.AsInt),
                Estado = item["estado"].AsBool
            });
            ListaProveedoresRecibida.Raise();
        }
        catch (Exception e)
        {
            Modal.Raise("Error en ListarProveedoresAPI: " + e.Message);
        }
        finally
        {
            proveedoresRequest.Dispose();
            OffCargaScreen.Raise();
        }
    }

    //SUCURSALES, CAJAS Y COLABORADORES

    public void ListarSucursales()
    {
        StartCoroutine(ListarSucursalesAPI());
    }

    private IEnumerator ListarSucursalesAPI()
    {
        UnityWebRequest sucursalesRequest = CreateRequestData(DEFAULT_API + GET_SUCURSALES, RequestType.GET, null);

        yield return sucursalesRequest.SendWebRequest();

        try
        {
            JSONObject response = (JSONObject)JSON.Parse(sucursalesRequest.downloadHandler.text);
            if (!response["success"].AsBool)
            {
                Modal.Raise(response["error"]);
                yield break;
            }

            // If converting any branch throws, Plazas keeps its old contents, because it is
            // rebuilt only after this assignment succeeds.
            DataManager.Instance.sucursales = ConvertirLista(response["objetoGenerico"], ConvertirJSONASucursal);
            // Las plazas son las distintas plazas de las sucursales
            DataManager.Instance.Plazas = new List<Plaza>();
            // Collects each distinct plaza by Id, keeping the first object seen. For example,
            // branches with plazas 1, 2, 1 and none give Plazas [1, 2]. The entries are the same
            // Plaza objects the branches hold.
            foreach (Sucursal sucursal in DataManager.Instance.sucursales)
            {
                if (sucursal.Plaza != null && !DataManager.Instance.Plazas.Exists(p => p.Id == sucursal.Plaza.Id))
                {
                    DataManager.Instance.Plazas.Add(sucursal.Plaza);
                }
            }
            ListaSucursalesRecibida.Raise();
        }
        catch (Exception e)
        {
            Modal.Raise("Error en ListarSucursalesAPI: " + e.Message);
        }
        finally
        {
            sucursalesRequest.Dispose();
            OffCargaScreen.Raise();
        }
    }

    public void TraerCajasPorSucursal(int idSucursal)
    {
        StartCoroutine(TraerCajasPorSucursalAPI(idSucursal));
    }

    private IEnumerator TraerCajasPorSucursalAPI(int idSucursal)
    {
        // The branch id is sent in an IdSucursalViewModel body, as in the discount list requests.
        var model = new IdSucursalViewModel { IdSucursal = idSucursal };
        UnityWebRequest cajasRequest = CreateRequestData(DEFAULT_API + TRAER_CAJAS, RequestType.POST, model);

        yield return cajasRequest.SendWebRequest();

        try
        {
            JSONObject response = (JSONObject)JSON.Parse(cajasRequest.downloadHandler.text);
            if (!response["success"].AsBool)
            {
                Modal.Raise(response["error"]);
                yield break;
            }

            // Replaces cajasConsultadas, so only the cash registers of the last queried branch are
            // kept.
            DataManager.Instance.cajasConsultadas = ConvertirLista(response["objetoGenerico"], item => new Caja
            {
                Id = item["id"].AsInt,
                IdSucursal = item["idSucursal"].AsInt,
                NombreCaja = item["nombreCaja"]
            });
            ListaCajasRecibida.Raise();
        }
        catch (Exception e)
        {
            Modal.Raise("Error en TraerCajasPorSucursalAPI: " + e.Message);
        }
        finally
        {
            cajasRequest.Dispose();
            OffCargaScreen.Raise();
        }
    }

    public void ListarColaboradores()
    {
        StartCoroutine(ListarColaboradoresAPI());
    }

    private IEnumerator ListarColaboradoresAPI()
    {
        UnityWebRequest colaboradoresRequest = CreateRequestData(DEFAULT_API + GET_COLABORADORES, RequestType.GET, null);

        yield return colaboradoresRequest.SendWebRequest();

        try
        {
            JSONObject response = (JSONObject)JSON.Parse(colaboradoresRequest.downloadHandler.text);
            if (!response["success"].AsBool)
            {
                Modal.Raise(response["error"]);
                yield break;
            }

            // One collaborator that fails to convert aborts the whole list and leaves the previous
            // colaboradores in place.
            DataManager.Instance.colaboradores = ConvertirLista(response["objetoGenerico"], ConvertirJSONAColaborador);
            ListaColaboradoresRecibida.Raise();
        }
        catch (Exception e)
        {
            Modal.Raise("Error en ListarColaboradoresAPI: " + e.Message);
        }
        finally
        {
            colaboradoresRequest.Dispose();
            OffCargaScreen.Raise();
        }
    }

    /// <summary>
    /// Builds a Colaborador from one reply item, including nested persona, permisos, cargo and
    /// sucursal objects. Top-level ids such as id_cargo and id_sucursal are kept next to the nested
    /// objects without being compared to them.
    /// </summary>
    private Colaborador ConvertirJSONAColaborador(JSONNode item)
    {
        JSONNode persona = item["persona"];
        JSONNode permisos = item["permisos"];
        // fecha_alta must hold a date that DateTime.Parse accepts, or the whole conversion throws.
        // fecha_baja goes through FechaONula instead.
        return new Colaborador
        {
            id = item["id"].AsInt,
            rut_persona = item["rut_persona"],
            fecha_alta = DateTime.Parse(item["fecha_alta"]),
            fecha_baja = FechaONula(item["fecha_baja"]),
            password = item["password"],
            id_cargo = item["id_cargo"].AsInt,
            id_permisos = item["id_permisos"].AsInt,
            estado = item["estado"].AsBool,
            id_sucursal = item["id_sucursal"].AsInt,
            Persona = new Persona
            {
                rut_persona = persona["rut_persona"],
                nombre_completo = persona["nombre_completo"],
                fecha_nacimiento = persona["fecha_nacimiento"],
                id_direccion = persona["id_direccion"].AsInt,
                id_contacto = persona["id_contacto"].AsInt,
                Contacto = ConvertirJSONAContacto(persona["contacto"]),
                Direccion = ConvertirJSONADireccion(persona["direccion"])
            },
            Permisos = new Permisos
            {
                id = permisos["id"].AsInt,
                permiso_1 = permisos["permiso_1"].AsBool,
                permiso_2 = permisos["permiso_2"].AsBool,
                permiso_3 = permisos["permiso_3"].AsBool,
                permiso_4 = permisos["permiso_4"].AsBool,
                permiso_5 = permisos["permiso_5"].AsBool
            },
            Cargo = new Cargo { id = item["cargo"]["id"].AsInt, cargo = item["cargo"]["cargo"] },
            Sucursal = ConvertirJSONASucursal(item["sucursal"])
        };
    }

    /// <summary>
    /// A missing or JSON-null "plaza" gives a null Plaza. ListarSucursalesAPI relies on this to
    /// skip branches without a plaza.
    /// </summary>
    private Sucursal ConvertirJSONASucursal(JSONNode item)
    {
        return new Sucursal
        {
            id = item["id"].AsInt,
            Nombre = item["nombre"],
            Direccion = ConvertirJSONADireccion(item["direccion"]),
            Contacto = ConvertirJSONAContacto(item["contacto"]),
            Plaza = item["plaza"] == null || item["plaza"].IsNull
                ? null
                : new Plaza { Id = item["plaza"]["id"].AsInt, NombrePlaza = item["plaza"]["nombrePlaza"] }
        };
    }

    /// <summary>
    /// Shared by the supplier, collaborator and branch converters to read a nested direccion
    /// object.
    /// </summary>
    private Direccion ConvertirJSONADireccion(JSONNode item)
    {
        return new Direccion { direccion = item["direccion"], comuna = item["comuna"], ciudad = item["ciudad"] };
    }

    /// <summary>
    /// Shared the same way to read nested contacto objects.
    /// </summary>
    private Contacto ConvertirJSONAContacto(JSONNode item)
    {
        return new Contacto
        {
            telefono_principal = item["telefono_principal"],
            telefono_secundario = item["telefono_secundario"],
            email = item["email"]
        };
    }
}

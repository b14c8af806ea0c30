/*
 * Drives the client screens of the scene that Prueba provides through EngineHost as a user would,
 * then checks row texts, labels, the loading screen and the shared Datos. Each test opens views,
 * types into inputs, clicks buttons and advances frames. Together the tests cover paging and name
 * search in the client list, RUT entry and lookup, the details view, creating clients through
 * escena.Api, copying a client into ClienteOT, and the company lookup and field checks used for
 * vouchers. EngineHost.Frame follows actions whose effects may finish on a later frame, such as
 * Start of new rows or queued Destroy calls. An EngineHost.Click that returns false is how a test
 * checks that a button cannot be pressed.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ClientesTests : Prueba
{
    /// <summary>
    /// Single fails the test when no row, or more than one row, shows that name, so it also checks
    /// that the name is not duplicated in the list.
    /// </summary>
    FilaCliente Fila(string nombre) => Filas<FilaCliente>(escena.Clientes).Single(f => f.Nombre.text == nombre);

    [Fact]
    public void ListaClientes_PaginaYBuscaPorNombre()
    {
        // Two rows per page, as the count below confirms; with this setting the second page holds
        // a single company row.
        PorPagina(escena.Clientes, 2);
        escena.Abrir(escena.Clientes);
        Assert.Equal(2, Filas<FilaCliente>(escena.Clientes).Count);
        Assert.Equal("Particular", Fila("Juan Pérez Soto").Tipo.text);
        // EngineHost.Click returns false without invoking onClick when the button is null,
        // inactive in the hierarchy or not interactable, so this checks that the previous-page
        // button is unusable on page 1.
        Assert.False(EngineHost.Click(Campo<UnityEngine.UI.Button>(escena.Clientes, "botonPaginaAnterior")));

        Click(escena.Clientes, "botonPaginaSiguiente");
        // Frame runs Start of any new rows, Update and any Destroy queued by the page change
        // before the rows are counted.
        EngineHost.Frame();
        FilaCliente empresa = Filas<FilaCliente>(escena.Clientes).Single();
        Assert.Equal("Empresa", empresa.Tipo.text);
        Assert.Equal("Si", empresa.Credito.text);
        Assert.Equal("2", Texto(escena.Clientes, "paginaActualText"));

        // A lowercase query still matches exactly one client, so the search ignores case; the
        // match is identified by its RUT.
        Escribir(escena.Clientes, "searchInputField", "maría");
        EngineHost.Frame();
        Assert.Equal("15678432-K", Filas<FilaCliente>(escena.Clientes).Single().Rut.text);

        // A query with no match leaves the list empty and sets the count label to 0.
        Escribir(escena.Clientes, "searchInputField", "zzz");
        EngineHost.Frame();
        Assert.Empty(Filas<FilaCliente>(escena.Clientes));
        Assert.Equal("0 Clientes encontrados.", Texto(escena.Clientes, "OutConsultaText"));
    }

    [Fact]
    public void ConsultaPorRut_RutMalEscritoYLuegoUnCliente()
    {
        escena.Abrir(escena.Clientes);
        // 12345678 with check digit 9 fails the modulo-11 check (the right digit is 5), so the
        // input is refused and the lookup button stays unusable.
        Escribir(escena.ConsultaRut, "Contenido", "123456789");
        Assert.Equal("Rut inválido", Texto(escena.ConsultaRut, "OutText"));
        Assert.False(EngineHost.Click(escena.ConsultaRut.BotonConsulta));

        TMPro.TMP_InputField rut = Campo<TMPro.TMP_InputField>(escena.ConsultaRut, "Contenido");
        rut.text = "";
        // The RUT is appended one character at a time, as typing does, and the field inserts the
        // dash before the last digit. 12345678 weighted 2,3,4,5,6,7,2,3 from the right sums to
        // 138; 138 mod 11 = 6 and 11 − 6 = 5, so 5 is the valid check digit.
        foreach (char c in "123456785") rut.text += c;
        Assert.Equal("12345678-5", rut.text);
        Click(escena.ConsultaRut, "BotonConsulta");
        EngineHost.Frame();
        Assert.Equal("Cliente encontrado", Texto(escena.ConsultaRut, "OutConsultaText"));
        Assert.Equal("Juan Pérez Soto", Filas<FilaCliente>(escena.Clientes).Single().Nombre.text);
    }

    [Fact]
    public void ConsultaPorRut_RutDesconocidoMuestraError()
    {
        escena.Abrir(escena.Clientes);
        // 11111111-1 has a valid check digit, so the lookup runs and reports the client as missing
        // instead of rejecting the input.
        Escribir(escena.ConsultaRut, "Contenido", "111111111");
        Click(escena.ConsultaRut, "BotonConsulta");
        EngineHost.Frame();
        Assert.Equal("Cliente no encontrado", Texto(escena.ConsultaRut, "OutConsultaText"));
        // A failed lookup leaves no client in Datos and still closes the loading screen.
        Assert.Null(Datos.clienteConsultado);
        Assert.False(escena.Carga.activeSelf);
    }

    [Fact]
    public void Rut_DigitoKYSoloCeros()
    {
        escena.Abrir(escena.Clientes);
        // 15678432 weighs to 166; 166 mod 11 = 1 and 11 − 1 = 10, written K. The lowercase k is
        // kept as typed and accepted.
        Escribir(escena.ConsultaRut, "Contenido", "15678432k");
        Assert.Equal("15678432-k", Campo<TMPro.TMP_InputField>(escena.ConsultaRut, "Contenido").text);
        Assert.True(escena.ConsultaRut.BotonConsulta.interactable);

        // An all-zero RUT passes the modulo-11 check (sum 0 gives digit 0), yet it is still
        // refused with its own message.
        Escribir(escena.ConsultaRut, "Contenido", "000000000");
        Assert.Equal("Rut inválido - solo contiene ceros", Texto(escena.ConsultaRut, "OutText"));
        Assert.False(escena.ConsultaRut.BotonConsulta.interactable);
    }

    [Fact]
    public void VerMas_LlenaDatosDeEmpresaYDeParticular()
    {
        escena.Abrir(escena.Clientes);
        FilaCliente empresa = Fila("Transportes del Sur Ltda.");
        FilaCliente particular = Fila("Juan Pérez Soto");

        int filas = Filas<FilaCliente>(escena.Clientes).Count;
        VistaDatosCliente datos = escena.DatosCliente;

        // The company's details are in place right after the call, with the loading screen closed
        // and no Frame needed.
        empresa.VerMas();
        Assert.False(escena.Carga.activeSelf);
        Assert.Equal(("Transporte de carga", "Camino a Labranza 1200"), (datos.GiroText.text, datos.DireccionText.text));

        particular.VerMas();
        EngineHost.Frame();
        Assert.Equal(("Juan Pérez Soto", "Los Aromos 123", "+56452998877"), (datos.NombreRazonSocialText.text, datos.DireccionText.text, datos.TelefonoSecundarioText.text));
        // Showing details must neither add nor remove rows in the client list.
        Assert.Equal(filas, Filas<FilaCliente>(escena.Clientes).Count);
    }

    [Fact]
    public void AltaCliente_ParticularYEmpresaAparecenEnLaLista()
    {
        // La pantalla de carga que abre quien da de alta se cierra con la respuesta, con o sin éxito
        escena.Carga.SetActive(true);
        escena.Api.AltaClienteParticular(new ClienteParticular { id_rut = "", nombre = "Sin Rut" });
        Assert.Equal("Rut requerido", escena.UltimoMensaje);
        Assert.False(escena.Carga.activeSelf);

        escena.Carga.SetActive(true);
        escena.Api.AltaClienteParticular(new ClienteParticular { id_rut = "11111111-1", nombre = "Rosa Vidal", email = "rosa@correo.cl", telefono_principal = "+56977778888" });
        Assert.Equal("Cliente guardado con éxito", escena.UltimoMensaje);
        Assert.False(escena.Carga.activeSelf);
        escena.Carga.SetActive(true);
        escena.Api.AltaClienteEmpresa(new ClienteEmpresa
        {
            rut_empresa = "76543210-3", razon_social = "Frenos Araucanía SpA", giro = "Taller",
            direccion = new Direccion { direccion = "Prat 100", comuna = "Temuco", ciudad = "Temuco" },
            contacto = new Contacto { telefono_principal = "+56452000000", email = "frenos@correo.cl" }
        });
        Assert.False(escena.Carga.activeSelf);
        // Un cliente sin nombre ni contacto también se lista, con su fila completa
        escena.Api.AltaClienteParticular(new ClienteParticular { id_rut = "22222222-2", nombre = null });

        escena.Abrir(escena.Clientes);
        Assert.Equal("Particular", Fila("Rosa Vidal").Tipo.text);
        Assert.Equal("76543210-3", Fila("Frenos Araucanía SpA").Rut.text);
        Assert.Equal("Empresa", Fila("Frenos Araucanía SpA").Tipo.text);
        Assert.Equal("No", Filas<FilaCliente>(escena.Clientes).Single(f => f.Rut.text == "22222222-2").Credito.text);
    }

    [Fact]
    public void CopiarCliente_PegaEnClienteDeLaOT()
    {
        escena.Abrir(escena.ClienteOT);
        // While nothing has been copied, the paste button stays hidden.
        Assert.False(Campo<GameObject>(escena.ClienteOT, "PegarDatosDelClienteButton").activeSelf);

        escena.Abrir(escena.Clientes);
        // Copiar on a list row makes the ClienteOT view show its paste button when it is opened
        // again.
        Fila("Transportes del Sur Ltda.").Copiar();
        escena.Abrir(escena.ClienteOT);
        Assert.True(Campo<GameObject>(escena.ClienteOT, "PegarDatosDelClienteButton").activeSelf);
        // Pasting fills the RUT, name and main phone fields from the copied company and leaves
        // Extranjero off.
        escena.ClienteOT.PopulateClienteGuardadoData();
        Assert.Equal("77234567-4", Campo<Campo>(escena.ClienteOT, "Rut_field").GetInput());
        Assert.Equal("Transportes del Sur Ltda.", Campo<Campo>(escena.ClienteOT, "NombreRazonSocial_field").GetInput());
        Assert.Equal("+56452456789", Campo<Campo>(escena.ClienteOT, "telefono_principal_field").GetInput());
        Assert.False(escena.ClienteOT.Extranjero.isOn);
    }

    [Fact]
    public void ConsultaEmpresaEnVoucher_LlenaReceptorYAvisaSiNoExiste()
    {
        escena.Abrir(escena.Vouchers);
        // Index 1 is the option under which the lookup searches companies, as the 'Empresa no
        // encontrada' message below shows.
        escena.Vouchers.TipoCliente.value = 1;
        Escribir(escena.VoucherConsulta, "Contenido", "111111111");
        Click(escena.VoucherConsulta, "BotonConsulta");
        Assert.Equal("Empresa no encontrada", escena.UltimoMensaje);
        Assert.Null(Datos.EmpresaConsultada);

        // Typed without the dash, 772345674 is the RUT 77234567-4 of the company shown in the
        // client list; its data is read right after the click, with no Frame.
        Escribir(escena.VoucherConsulta, "Contenido", "772345674");
        Click(escena.VoucherConsulta, "BotonConsulta");
        Assert.Equal("Transportes del Sur Ltda.", Campo<Campo>(escena.Vouchers, "NombreRazonSocial_field").GetInput());
        Assert.Equal("Camino a Labranza 1200", Campo<Campo>(escena.Vouchers, "calle_field").GetInput());
        Assert.Equal("compras@transsur.cl", Campo<Campo>(escena.Vouchers, "Email_field").GetInput());
    }

    [Fact]
    public void GenerarVoucher_ValidaTelefonoYEmail()
    {
        escena.Abrir(escena.Documento);
        escena.Documento.FormularioAltaVoucher();
        Campo<Campo>(escena.Documento, "Rut_field").SetInput("12345678-5");
        Campo<Campo>(escena.Documento, "NombreRazonSocial_field").SetInput("Juan Pérez Soto");
        var email = Campo<Campo>(escena.Documento, "Email_field");
        email.SetInput("juan@correo.cl");
        var telefono = Campo<Campo>(escena.Documento, "telefono_principal_field");

        // At this point the phone's missing '+' is the only fault, so the message names it alone.
        telefono.SetInput("56955556666");
        escena.Documento.GenerarVoucher();
        Assert.Equal("Revisar los siguientes valores :  Telefono principal debe incluir simbolo '+'.", escena.UltimoMensaje);

        telefono.SetInput("+569-5555-666");
        escena.Documento.GenerarVoucher();
        // A dash after the '+' is refused as well.
        Assert.Contains("solo debe tener números despues del '+'", escena.UltimoMensaje);

        telefono.SetInput("+56955556666");
        // An address with no domain ending after the '@' is refused.
        email.SetInput("juan@correo");
        escena.Documento.GenerarVoucher();
        Assert.Equal("Revisar los siguientes valores :  Email no válido.", escena.UltimoMensaje);

        // An empty email is accepted: the voucher goes to Datos.documentoConsultado with the phone
        // and no email.
        email.SetInput("");
        escena.Documento.GenerarVoucher();
        Assert.Equal("+56955556666", Datos.documentoConsultado.TelefonoReceptor);
        Assert.True(string.IsNullOrEmpty(Datos.documentoConsultado.EmailReceptor));
    }
}

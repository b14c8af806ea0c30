/*
 * Tests of screens around the session: the administration button that depends on the role, the
 * confirmation modal, the saved screen resolution, the collaborator list, supervisor assignment
 * through a searchable dropdown, and the roles request that raises its event.
 */
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

public class SesionTests : Prueba
{
    // LoginSuccessful verifica el cargo de la sesión: el botón queda solo para el Administrador
    [Fact]
    public void BotonAdministracion_VisibleParaAdministradorYOcultoParaVendedor()
    {
        // The session built in the base class belongs to collaborator 1, who holds the
        // administrator role.
        Assert.Equal("Administrador", Datos.Credenciales.cargo);
        Assert.True(escena.BotonAdministracion.gameObject.activeInHierarchy);

        // After the credentials are replaced, raising the event makes the screen check the role
        // again.
        Datos.Credenciales = new CredencialesColaborador { id = 2, cargo = "Vendedor" };
        escena.Evento<GameEventSO>("LoginSuccessful").Raise();
        // activeSelf is checked because only the button's own flag is expected to change.
        Assert.False(escena.BotonAdministracion.gameObject.activeSelf);
    }

    [Fact]
    public void ModalDeConfirmacion_ConfirmaOCancela()
    {
        GameObject panel = Campo<GameObject>(escena.Confirmacion, "modalPanel");
        Assert.False(panel.activeSelf);
        string elegido = null;
        // With both callbacks supplied, cancelling must run only the second one and close the
        // panel.
        escena.Confirmacion.ShowModal("¿Anular el voucher?", () => elegido = "si", () => elegido = "no");
        Assert.True(panel.activeSelf);
        Assert.Equal("¿Anular el voucher?", Texto(escena.Confirmacion, "messageText"));
        Click(escena.Confirmacion, "cancelButton");
        Assert.Equal("no", elegido);
        Assert.False(panel.activeSelf);

        // Only the confirm callback is supplied here; confirming runs it and closes the panel
        // again.
        escena.Confirmacion.ShowModal("¿Quitar el descuento?", () => elegido = "si");
        Click(escena.Confirmacion, "confirmButton");
        Assert.Equal("si", elegido);
        Assert.False(panel.activeSelf);
    }

    [Fact]
    public void Configuracion_RecuerdaLaResolucionElegida()
    {
        // The environment variable points the persistent data path at a fresh temporary directory;
        // the finally block clears the variable and deletes the directory.
        string dir = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid());
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dir);
        try
        {
            // A stored index of 9 is not what the screen shows; opening it is expected to select
            // entry 3, with a width of 3840.
            PlayerPrefs.SetInt("ResolucionIndex", 9);
            escena.Abrir(escena.Config);
            TMP_Dropdown dropdown = escena.Config.resolucionDropdown;
            Assert.Equal(3, dropdown.value);
            Assert.Equal(3840, Screen.width);

            // Changing the dropdown value saves index 0 and applies a 720-pixel high windowed
            // mode.
            dropdown.value = 0;
            Assert.Equal(0, PlayerPrefs.GetInt("ResolucionIndex"));
            Assert.Equal(720, Screen.height);
            Assert.False(Screen.fullScreen);
        }
        finally
        {
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", null);
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void ListaColaboradores_MuestraCargoYSucursal()
    {
        escena.Abrir(escena.Colaboradores);
        var filas = Filas<FilaColaborador>(escena.Colaboradores);
        // Four rows are shown, and the next-page click returning false shows that they all fit on
        // one page.
        Assert.Equal(4, filas.Count);
        FilaColaborador ana = filas.Single(f => f.Nombre.text == "Ana Torres Fuentes");
        Assert.Equal("Vendedor", ana.Cargo.text);
        Assert.Equal("Temuco Centro", ana.Sucursal.text);
        Assert.Equal("atorres@ralretro.cl", ana.Email.text);
        Assert.Equal("Santiago Ñuñoa", filas.Single(f => f.Nombre.text == "Luisa Díaz Paredes").Sucursal.text);
        Assert.False(EngineHost.Click(Campo<UnityEngine.UI.Button>(escena.Colaboradores, "botonPaginaSiguiente")));
    }

    [Fact]
    public void AsignarSupervisor_SinElegirAvisaYLuegoEnviaElId()
    {
        // Order 1 is loaded first, because the assignment is checked against the current order.
        escena.Api.ObtenerOTPorId(1);
        escena.Abrir(escena.Supervisor);
        escena.Supervisor.AsignarColaborador();
        // Assigning with nothing selected is rejected; the expected message contains a double
        // space.
        Assert.Equal("Revisar los siguientes valores :  Debe seleccionar un Colaborador.", escena.UltimoMensaje);

        DropdownControllerWithSearch dropdown = Campo<DropdownControllerWithSearch>(escena.Supervisor, "ColaboradoresDropdown");
        // The dropdown has five options, while the collaborator list has four rows.
        Assert.Equal(5, dropdown.lista.options.Count);
        dropdown.searchInput.text = "ana";
        Assert.Equal("Ana Torres Fuentes", dropdown.lista.options[1].text);
        // Option 1 after filtering by "ana" corresponds to collaborator id 2, which becomes the
        // order's supervisor.
        dropdown.lista.value = 1;
        escena.Supervisor.AsignarColaborador();
        Assert.Equal(2, Datos.ordenConsultada.IdSupervisor);
    }

    [Fact]
    public void ListarCargos_LlenaCargosYAvisa()
    {
        int avisos = 0;
        // The listener is registered before the request so the count covers exactly the raises
        // that the request causes.
        Oyente<GameEventListener>(escena.Evento<GameEventSO>("ListaCargosRecibida")).Response.AddListener(() => avisos++);

        escena.Api.ListarCargos();
        Assert.Equal(1, avisos);
        Assert.Equal(new[] { "Administrador", "Vendedor", "Mecánico" }, Datos.Cargos.Select(c => c.cargo));
    }
}

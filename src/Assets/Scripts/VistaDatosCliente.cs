/*
 * Fills a client detail panel from whichever client DataManager holds: one method reads
 * EmpresaConsultada, the other reads ParticularConsultado. Each method writes all ten text fields,
 * so switching between client kinds leaves no stale value behind.
 */
using TMPro;
using UnityEngine;

// Panel de la pantalla de clientes: datos recibidos con "ver más" (empresa o particular)
public class VistaDatosCliente : MonoBehaviour
{
    public TMP_Text RutText;
    public TMP_Text NombreRazonSocialText;
    public TMP_Text GiroText;
    public TMP_Text FechaNacimientoText;
    public TMP_Text DireccionText;
    public TMP_Text ComunaText;
    public TMP_Text CiudadText;
    public TMP_Text TelefonoPrincipalText;
    public TMP_Text TelefonoSecundarioText;
    public TMP_Text EmailText;

    public void PopulateEmpresaData()
    {
        // Company address and contact come from the nested direccion and contacto objects, so both
        // must be present.
        Empresa empresa = DataManager.Instance.EmpresaConsultada;
        RutText.text = empresa.rut_empresa;
        NombreRazonSocialText.text = empresa.razon_social;
        GiroText.text = empresa.giro;
        // A company has no birth date, so this field is blanked.
        FechaNacimientoText.text = "";
        DireccionText.text = empresa.direccion.direccion;
        ComunaText.text = empresa.direccion.comuna;
        CiudadText.text = empresa.direccion.ciudad;
        TelefonoPrincipalText.text = empresa.contacto.telefono_principal;
        TelefonoSecundarioText.text = empresa.contacto.telefono_secundario;
        EmailText.text = empresa.contacto.email;
    }

    public void PopulateParticularData()
    {
        DatosParticular particular = DataManager.Instance.ParticularConsultado;
        RutText.text = particular.id_rut;
        NombreRazonSocialText.text = particular.nombre;
        // A particular client has no giro, and its address and contact fields sit directly on the
        // object.
        GiroText.text = "";
        FechaNacimientoText.text = particular.fecha_nacimiento;
        DireccionText.text = particular.direccion;
        ComunaText.text = particular.comuna;
        CiudadText.text = particular.ciudad;
        TelefonoPrincipalText.text = particular.telefono_principal;
        TelefonoSecundarioText.text = particular.telefono_secundario;
        EmailText.text = particular.email;
    }
}

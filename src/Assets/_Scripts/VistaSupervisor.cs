/*
 * Lets the user pick a colaborador from a searchable dropdown, filled from DataManager, and raises
 * ActualizarSupervisor with that id, or raises Modal with a warning when nothing is chosen.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public class VistaSupervisor : MonoBehaviour
{

    [Header("Dropdown")]
    [SpaceAttribute]
    [SerializeField] DropdownControllerWithSearch ColaboradoresDropdown;
    [Header("Eventos")]
    [SpaceAttribute]
    public GameEventStringSO Modal;
    [SerializeField] TMP_InputField NombreOperador;
    
    
    private int IdColaborador;
    private string warning;
    //Eventos
    public GameEventIntSO ActualizarSupervisor;

    // Listados 
    public List<Colaborador> colaboradores = new List<Colaborador>();


    //  Inicio del Panel
    private void OnEnable(){
        NombreOperador.text = "";
        ColaboradoresDropdown.CerrarDropdown();
        // Rebuilds the list on every enable, so the dropdown reflects DataManager's current
        // colaboradores.
        ColaboradoresHabilitados();
    }

    // Listar Colaboradores
    public void ColaboradoresHabilitados(){
        // A new list is made each time, so the copy is not the same list object as DataManager's.
        colaboradores = new List<Colaborador>();


        foreach (var col  in DataManager.Instance.colaboradores)
        {
            colaboradores.Add(col);
        }

        PopulateDropdownOperadores();
    }



    // Poblar el Dropdown de operadores.
    public void PopulateDropdownOperadores(){
            // Each option shows the person's full name and carries the colaborador id that
            // AsignarColaborador raises.
            List<DropdownOption> options = colaboradores.Select(col => new DropdownOption(col.Persona.nombre_completo, col.id)).ToList();
            ColaboradoresDropdown.SetOptions(options);
    }

    public void FormularioAsignarColaborador(){
    }



    // Valida el Dropdown
    public bool ValidarColaborador(){
        bool valido = true;
        warning = "Revisar los siguientes valores : ";

        // Null and -1 both mean no selection.
        if(ColaboradoresDropdown.SelectedId == null || ColaboradoresDropdown.SelectedId == -1){
            warning += " Debe seleccionar un Colaborador.";
            valido = false;
        }else{
            IdColaborador = (int)ColaboradoresDropdown.SelectedId;
        }


        return valido;
    }


    // Asignar Supervisor
    public void AsignarColaborador(){

        if(ValidarColaborador()){
            ActualizarSupervisor.Raise(IdColaborador);
        }else{
            // The warning already ends with ".", so cutting one character and appending "." leaves
            // the text as it was.
            warning = warning.Substring(0, warning.Length -1) + ".";
            Modal.Raise(warning);
        }
    }

}

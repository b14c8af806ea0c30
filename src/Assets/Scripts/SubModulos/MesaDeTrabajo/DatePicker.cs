/*
 * Lets the user pick a date either through three dropdowns or through three text inputs, chosen by
 * usarInputFields; every public method branches on that flag. In dropdown mode, OnEnable fills the
 * year, month and day lists and preselects a day, and OnMonthOrYearChanged rebuilds the day list
 * to fit the chosen month. GetSelectedDate turns the current choice into a DateTime and throws on
 * an invalid or future date. SetDate and SetDatePickerEnabled act only on the controls of the
 * active mode.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DatePicker : MonoBehaviour
{
    [Header("Modo de selección")]
    public bool usarInputFields = false;

    [Header("Dropdowns")]
    public TMP_Dropdown dayDropdown;
    public TMP_Dropdown monthDropdown;
    public TMP_Dropdown yearDropdown;

    [Header("InputFields")]
    public TMP_InputField dayInput;
    public TMP_InputField monthInput;
    public TMP_InputField yearInput;

    /// <summary>
    /// These three fields are captured when the component instance is created, so a scene left open
    /// past midnight keeps the earlier date.
    /// </summary>
    private int currentYear = DateTime.Now.Year;
    private int currentMonth = DateTime.Now.Month;
    private int currentDay = DateTime.Now.Day;

    /// <summary>
    /// Only the previous and current year are offered. Dropdown index 0 maps to last year and index
    /// 1 to this year, and every year lookup indexes this list with the dropdown value.
    /// </summary>
    private List<int> years = new List<int> { DateTime.Now.Year - 1, DateTime.Now.Year };

    /// <summary>
    /// If both preselect flags are true, OnEnable runs both methods in order, so the first day of
    /// the month is what stays selected.
    /// </summary>
    public bool preselectCurrentDay = true;
    public bool preselectFirstDayCurrentMonth = false;

    /// <summary>
    /// Runs on every enable, so the options are rebuilt and the selection is reset each time the
    /// object is shown.
    /// </summary>
    void OnEnable()
    {
        if (usarInputFields)
        {
            PreloadInputFields();
        }
        else
        {
            if (preselectCurrentDay)
            {
                PreloadCurrentDate();
            }
            if (preselectFirstDayCurrentMonth)
            {
                PreloadFirstDayOfCurrentMonth();
            }
        }
    }

    public void PreloadCurrentDate()
    {
        PopulateYearDropdown();
        PopulateMonthDropdown();
        PopulateDayDropdown(currentYear, currentMonth);

        // The current year is always the last list entry, so this is index 1.
        yearDropdown.value = years.IndexOf(currentYear);
        monthDropdown.value = currentMonth - 1;
        // Option indexes are zero-based, so for example the 15th maps to index 14.
        dayDropdown.value = currentDay - 1;
    }

    public void PreloadFirstDayOfCurrentMonth()
    {
        PopulateYearDropdown();
        PopulateMonthDropdown();
        PopulateDayDropdown(currentYear, currentMonth);

        yearDropdown.value = years.IndexOf(currentYear);
        monthDropdown.value = currentMonth - 1;
        dayDropdown.value = 0;
    }

    private void PopulateYearDropdown()
    {
        yearDropdown.ClearOptions();
        var yearOptions = years.ConvertAll(y => y.ToString());
        yearDropdown.AddOptions(yearOptions);
    }

    private void PopulateMonthDropdown()
    {
        monthDropdown.ClearOptions();
        var monthOptions = new List<string>();
        for (int m = 1; m <= 12; m++)
        {
            monthOptions.Add(m.ToString("D2"));
        }
        monthDropdown.AddOptions(monthOptions);
    }

    /// <summary>
    /// Clears the options and rebuilds them from 01 up to the month length; for example, 2024 and 2
    /// give 29 options.
    /// </summary>
    private void PopulateDayDropdown(int selectedYear, int selectedMonth)
    {
        dayDropdown.ClearOptions();
        int daysInMonth = DateTime.DaysInMonth(selectedYear, selectedMonth);
        var dayOptions = new List<string>();
        for (int d = 1; d <= daysInMonth; d++)
        {
            dayOptions.Add(d.ToString("D2"));
        }
        dayDropdown.AddOptions(dayOptions);
    }

    /// <summary>
    /// Meant to be wired to the month and year dropdown change events. It keeps the previously
    /// selected day index across the rebuild.
    /// </summary>
    public void OnMonthOrYearChanged()
    {
        int selectedYear = years[yearDropdown.value];
        int selectedMonth = monthDropdown.value + 1;
        int selectedDayIndex = dayDropdown.value;
        PopulateDayDropdown(selectedYear, selectedMonth);
        // The index is reapplied because clearing and re-adding options does not keep the
        // selection.
        dayDropdown.value = selectedDayIndex;

        // For example, day 31 (index 30) followed by a switch to April leaves 30 options, and the
        // selection ends no later than the last one, index 29 (day 30).
        if (dayDropdown.value >= dayDropdown.options.Count)
        {
            dayDropdown.value = dayDropdown.options.Count - 1;
        }
    }

    // --------------------------------
    // INPUTFIELDS MODE
    // --------------------------------
    private void PreloadInputFields()
    {
        dayInput.text = currentDay.ToString("D2");
        monthInput.text = currentMonth.ToString("D2");
        yearInput.text = currentYear.ToString();
    }

    // Función para validar y parsear los inputs
    private bool TryParseInput(out int day, out int month, out int year)
    {
        bool dayValid = int.TryParse(dayInput.text, out day);
        bool monthValid = int.TryParse(monthInput.text, out month);
        bool yearValid = int.TryParse(yearInput.text, out year);

        return  dayValid && monthValid && yearValid;
    }

    /// <summary>
    /// Checks run in order: numeric parse, calendar validity, then a future check. Each failure
    /// throws a plain Exception with a message.
    /// </summary>
    private DateTime GetDateFromInputs()
    {
        if (!TryParseInput(out int day, out int month, out int year))
        {
            throw new Exception("Fecha inválida: valores no numéricos.");
        }

        if (!IsValidDate(year, month, day))
        {
            throw new Exception("Fecha inválida: combinación de día, mes y año no válida.");
        }

        var date = new DateTime(year, month, day);

        // Validar que no sea fecha futura
        if (date > DateTime.Now)
        {
            throw new Exception("La fecha no puede ser futura.");
        }

        return date;
    }

    /// <summary>
    /// In input mode, any parseable integer is returned without a range check. In dropdown mode,
    /// the value is read through the years list.
    /// </summary>
    public int GetSelectedYear()
    {
        if (usarInputFields)
        {
            if (int.TryParse(yearInput.text, out int y))
                return y;
            throw new Exception("Año inválido en input.");
        }
        return years[yearDropdown.value];
    }

    public int GetSelectedMonth()
    {
        if (usarInputFields)
        {
            if (int.TryParse(monthInput.text, out int m))
                return m;
            throw new Exception("Mes inválido en input.");
        }
        return monthDropdown.value + 1;
    }

    /// <summary>
    /// Dropdown mode turns the three indexes into numbers: the year comes from the list, and the
    /// month and day add 1 to their index.
    /// </summary>
    public DateTime GetSelectedDate()
    {
        if (usarInputFields)
        {
            return GetDateFromInputs();
        }

        int year = years[yearDropdown.value];
        int month = monthDropdown.value + 1;
        int day = dayDropdown.value + 1;

        DateTime selectedDate;
        try
        {
            selectedDate = new DateTime(year, month, day);
        }
        catch
        {
            throw new Exception("Fecha seleccionada no válida.");
        }

        if (selectedDate > DateTime.Now)
        {
            throw new Exception("La fecha no puede ser futura.");
        }

        return selectedDate;
    }

    // Método para validar fecha con rango seguro
    private bool IsValidDate(int year, int month, int day)
    {
        try
        {
            var test = new DateTime(year, month, day);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Dropdown mode expects the options to be populated already. It sets the month before
    /// rebuilding the day list so the day index fits that month's length.
    /// </summary>
    public void SetDate(DateTime date)
    {
        if (usarInputFields)
        {
            dayInput.text = date.Day.ToString("D2");
            monthInput.text = date.Month.ToString("D2");
            yearInput.text = date.Year.ToString();
            return;
        }

        if (years.Contains(date.Year))
        {
            yearDropdown.value = years.IndexOf(date.Year);
            monthDropdown.value = date.Month - 1;
            PopulateDayDropdown(date.Year, date.Month);
            dayDropdown.value = date.Day - 1;
        }
        else
        {
            Debug.LogWarning($"Year {date.Year} is not in the list of years.");
        }
    }

    /// <summary>
    /// Only the active mode's controls are toggled; the other set keeps its current state.
    /// </summary>
    public void SetDatePickerEnabled(bool isEnabled)
    {
        if (usarInputFields)
        {
            dayInput.interactable = isEnabled;
            monthInput.interactable = isEnabled;
            yearInput.interactable = isEnabled;
            return;
        }

        dayDropdown.interactable = isEnabled;
        monthDropdown.interactable = isEnabled;
        yearDropdown.interactable = isEnabled;
    }
}

// Valida RUT chileno con digito verificador modulo 11
public static class Rut
{
    /// <summary>
    /// The body digits are multiplied by weights that cycle from 2 up to 7, starting from the
    /// right, and the sum gives the expected check digit.
    /// </summary>
    public static bool ValidaRut(string rut)
    {
        if (string.IsNullOrWhiteSpace(rut)) return false;
        // Dots and hyphens are removed and the text is upper-cased, so 'k' matches 'K'. Between 2
        // and 10 characters must remain.
        rut = rut.Replace(".", "").Replace("-", "").Trim().ToUpper();
        if (rut.Length < 2 || rut.Length > 10) return false;

        string cuerpo = rut.Substring(0, rut.Length - 1);
        int suma = 0, factor = 2;
        for (int i = cuerpo.Length - 1; i >= 0; i--)
        {
            if (!char.IsDigit(cuerpo[i])) return false;
            suma += (cuerpo[i] - '0') * factor;
            factor = factor == 7 ? 2 : factor + 1;
        }
        if (int.Parse(cuerpo) == 0) return false;

        int resto = 11 - suma % 11;
        // A result of 11 maps to '0' and 10 maps to 'K'.
        char dv = resto == 11 ? '0' : resto == 10 ? 'K' : (char)('0' + resto);
        return rut[rut.Length - 1] == dv;
    }
}

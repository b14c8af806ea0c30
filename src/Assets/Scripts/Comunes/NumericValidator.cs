// Solo digitos (se usa con lo que va despues del '+')
public static class NumericValidator
{
    public static bool IsNumeric(string value)
    {
        if (string.IsNullOrEmpty(value)) return false;
        foreach (char c in value)
        {
            if (c < '0' || c > '9') return false;
        }
        return true;
    }
}

namespace Obrabex.Libraries.Registrar.Converter
{
    /// <summary>
    /// Turns registry text into numbers; text that does not parse gives the default (0) or null.
    /// </summary>
    public static class ValueConverter
    {
        public static int ToInt32(string value) => ToInt32OrDefault(value, 0);

        public static int ToInt32OrDefault(string value, int defaultValue) => int.TryParse(value, out var result) ? result : defaultValue;

        public static int? ToNullableInt32(this string value) => int.TryParse(value, out var result) ? result : (int?)null;

        public static uint? ToNullableUInt32(this string value) => uint.TryParse(value, out var result) ? result : (uint?)null;
    }
}

/*
 * Converts float temperatures between Celsius and Fahrenheit, each method inverting the other.
 */
namespace Evbetro.Converter
{
    /// <summary>
    /// Conversioni di temperatura
    /// </summary>
    public static class TemperatureConverter
    {
        public static float CelsiusToFahrenheit(float celsius)
        {
            // Example: 20 °C gives 20 * 9 / 5 + 32 = 68 °F.
            return celsius * 9f / 5f + 32f;
        }

        public static float FahrenheitToCelsius(float fahrenheit)
        {
            return (fahrenheit - 32f) * 5f / 9f;
        }
    }
}

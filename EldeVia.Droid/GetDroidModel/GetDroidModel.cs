/*
 * Builds a display name for the device from Android's reported manufacturer and model, returning
 * the caller's placeholder when no model is reported.
 */
using Android.OS;

namespace EldeVia.Droid.GetDroidModel
{
    /// <summary>The device's model name as reported by the system.</summary>
    public static class DeviceHardware
    {
        public static string GetModel(string unknownModel)
        {
            var manufacturer = Build.Manufacturer?.Trim() ?? string.Empty;
            var model = Build.Model?.Trim() ?? string.Empty;
            // A null or whitespace-only model gives the placeholder even when the manufacturer is
            // known.
            if (model.Length == 0)
                return unknownModel;
            // The prefix is skipped when the model already starts with the manufacturer, ignoring
            // case: maker "Maker" with model "maker M1" stays "maker M1", and with model "M1"
            // gives "Maker M1".
            if (manufacturer.Length == 0 || model.StartsWith(manufacturer, System.StringComparison.OrdinalIgnoreCase))
                return model;
            return manufacturer + " " + model;
        }
    }
}

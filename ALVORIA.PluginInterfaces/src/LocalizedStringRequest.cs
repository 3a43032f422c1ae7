/*
 * Callback returning a localized string for an item name, given a default value.
 */
namespace ALVORIA.PluginInterfaces.Interfaces
{
    public delegate string LocalizedStringRequest(string itemName, string defaultValue);
}

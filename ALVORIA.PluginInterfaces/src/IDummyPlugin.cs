/*
 * Interface with a single parameterless void method and no other members.
 */
namespace ALVORIA.PluginInterfaces.Interfaces
{
    public interface IDummyPlugin
    {
        void DummyMethod();
    }
}

namespace ALVORIA.Controller {
    public class RessourceController{
        internal static global::System.Resources.ResourceManager rm = new global::System.Resources.ResourceManager("CrossBrowserLauncher.Type", global::System.Reflection.Assembly.GetExecutingAssembly());
        public static string GetString(string strName) { return rm.GetString(strName); }
    }
}

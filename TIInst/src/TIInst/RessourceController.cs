/*
 * Serves strings, images and icons to the installer from the assembly's compiled resource table,
 * and icons also from raw manifest resources.
 */
using System.Drawing;
using System.Resources;
using System.Runtime;
using System.Reflection;

namespace TIInst
{
    public class RessourceController
    {
        /// <summary>
        /// Shared manager for the TIInst.Resources.Resources table. The typed getters cast what it
        /// returns, so a resource of another type throws InvalidCastException.
        /// </summary>
        internal static ResourceManager ResourceStore = new ResourceManager(@"TIInst.Resources.Resources", Assembly.GetExecutingAssembly());

        static public string GetRessourceString(string strName)
        {
            return ResourceStore.GetString(strName);
        }

        static public Image GetRessourceImage(string strName)
        {
            return (Image)ResourceStore.GetObject(strName);
        }

        static public Icon GetRessourceIcon(string strName)
        {
            return (Icon)ResourceStore.GetObject(strName);
        }

        /// <summary>
        /// Finds the name case-insensitively under the TIInst.Resources. prefix, so "app.ico"
        /// matches "TIInst.Resources.App.ico". Returns null when nothing matches; otherwise the
        /// stream is read as a 16x16 icon.
        /// </summary>
        static public Icon GetEmbeddedIcon(string inName)
        {
            var _manifestRessources = Assembly.GetExecutingAssembly().GetManifestResourceNames();
            var _found = false;
            var _ressourcetrue = inName;
            for (var _r = 0; _r < _manifestRessources.Length; _r++)
            {
                if (_manifestRessources[_r].ToUpper() == (@"TIInst.Resources.".ToUpper() + inName).ToUpper())
                {
                    _found = true;
                    _ressourcetrue = _manifestRessources[_r];
                    break;
                }
            }

            if (!_found)
            {
                return null;
            }
            return new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream(_ressourcetrue), 16, 16);
        }
    }
}

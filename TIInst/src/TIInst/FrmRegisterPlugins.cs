using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;
using ALVORIA.CrmDataProvider.DPController;
using ALVORIA.PluginInterfaces.Interfaces;
using Microsoft.Win32;

namespace TIInst
{
    /// <summary>
    /// The plug-in dialog of the install: the line plug-ins on offer, each with its setup page. The
    /// checked ones are what the program loads: PluginsToLoad lists their names, and Plugins holds
    /// each name's configuration (dll|type|disabled|default) for the installer to store.
    /// </summary>
    public class FrmRegisterPlugins : Form
    {
        private readonly CheckedListBox lstPlugins = new CheckedListBox { Dock = DockStyle.Left, Width = 180, CheckOnClick = true };
        private readonly Panel pnlSetup = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
        private readonly Button btnOk = new Button { Text = "OK", Dock = DockStyle.Bottom };

        public FrmRegisterPlugins()
        {
            Text = "Plug-ins";
            ClientSize = new Size(600, 400);
            Controls.Add(pnlSetup);
            Controls.Add(lstPlugins);
            Controls.Add(btnOk);
            lstPlugins.SelectedIndexChanged += (s, e) => ShowSetup();
            btnOk.Click += (s, e) =>
            {
                StorePlugins();
                DialogResult = DialogResult.OK;
            };
        }

        public NameValueCollection Plugins { get; } = new NameValueCollection();

        /// <summary>
        /// Offers a plug-in: its caption, its dll, the registry name it is stored under and its
        /// setup page.
        /// </summary>
        public void AddPlugin(string caption, string dllPath, string name, ISetupPlugin selector)
        {
            lstPlugins.Items.Add(new CheckedListBoxItem(caption, name) { Tag = selector, Tag1 = dllPath });
        }

        public void SelectLine(int index)
        {
            if (index < lstPlugins.Items.Count)
                lstPlugins.SelectedIndex = index;
        }

        private void ShowSetup()
        {
            pnlSetup.Controls.Clear();
            if (lstPlugins.SelectedItem is CheckedListBoxItem item)
            {
                // The page keeps its size, so the panel scrolls to a page larger than itself.
                var page = ((ISetupPlugin)item.Tag).UserCtrl();
                page.Dock = DockStyle.None;
                page.Location = Point.Empty;
                pnlSetup.Controls.Add(page);
            }
        }

        /// <summary>
        /// Takes the checked plug-ins into Plugins and writes their names, joined by '|', as
        /// PluginsToLoad below the application key.
        /// </summary>
        public void StorePlugins()
        {
            Plugins.Clear();
            foreach (CheckedListBoxItem item in lstPlugins.CheckedItems)
            {
                var selector = (ISetupPlugin)item.Tag;
                selector.StoreSelection(DPRegistryController.ApplicationRegistryRoot);
                Plugins.Add(item.DataValue, selector.GetConfigString());
            }
            using (var key = Registry.LocalMachine.CreateSubKey(DPRegistryController.ApplicationRegistryRoot))
                key.SetValue("PluginsToLoad", string.Join("|", Plugins.AllKeys));
        }
    }
}

using System.Collections.Generic;
using System.Windows.Forms;
using ALVORIA.DorroNoWrapper;
using ALVORIA.PluginInterfaces.Interfaces;

namespace ALVORIA.DorroNoWrapper2
{
    /// <summary>
    /// The second DorroNo line plug-in: the same control and call handling as DorroNoCtrl, on the
    /// line the host keeps as its second TAPI line (line_name2), with this assembly's setup and
    /// config pages. Its calls reach the host with handles of its own range, above DorroNoCtrl's,
    /// so the host gives them to this plug-in.
    /// </summary>
    public class DorroNoCtrl2 : DorroNoCtrl, ILinePlugin
    {
        private readonly IKDTeleHandler teleHandler;
        private bool? pluginReady;

        public DorroNoCtrl2(IKDTeleHandler inCallController, string inLocalAreaCode)
            : base(inCallController, inLocalAreaCode)
        {
            teleHandler = inCallController;
            MinimumCallHandleValue = MaximumCallHandleValue + 1;
            MaximumCallHandleValue = 2 * MinimumCallHandleValue - 1;
            base.AppNewCall += id => AppNewCall?.Invoke(OwnHandle(id));
            base.OnCallStateEvent += (id, state) => OnCallStateEvent?.Invoke(OwnHandle(id), state);
            base.OnCallStateInfoEvent += (id, caller, callerName, called, calledName, connected, redirected) =>
                OnCallStateInfoEvent?.Invoke(OwnHandle(id), caller, callerName, called, calledName, connected, redirected);
        }

        public new event NewCallEventHandler AppNewCall;
        public new event CallStateEventHandler OnCallStateEvent;
        public new event CallStateInfoEventHandler OnCallStateInfoEvent;

        public new int CallHandle => OwnHandle(base.CallHandle);

        /// <summary>
        /// The control's handle moved into this plug-in's range (a negative one, a parallel call,
        /// stays negative); 0 stays "no call".
        /// </summary>
        private int OwnHandle(int handle)
        {
            if (handle < 0)
                return -OwnHandle(-handle);
            return handle == 0 ? 0 : MinimumCallHandleValue + handle % MinimumCallHandleValue;
        }

        /// <summary>
        /// On "re-initialize" the plug-in reconnects to the host's second line.
        /// </summary>
        protected override string RetrieveTapiLine()
        {
            return teleHandler.RetrieveTapiLine2();
        }

        public new string PluginName => "KD Tele 2";
        public new string DisplayName => PluginName;
        public new string PluginShortName => PluginName;

        /// <summary>
        /// Activates the host's second line; while that fails the line dialog is offered until the
        /// user cancels or picks no line. The result is kept.
        /// </summary>
        public override bool PluginReady
        {
            get
            {
                if (pluginReady != null)
                    return pluginReady.Value;
                if (teleHandler == null)
                    return true;
                bool activated = ActivateLine(teleHandler.RetrieveTapiLine2());
                while (!activated)
                {
                    TAPILinesForm linesForm = new TAPILinesForm(new List<string>(GetLines(1000)), teleHandler, "Please select the TAPI line");
                    if (linesForm.ShowDialog() != DialogResult.OK || string.IsNullOrEmpty(linesForm.ChoosenLineName))
                        break;
                    teleHandler.SetTapiLine2(linesForm.ChoosenLineName);
                    activated = ActivateLine(linesForm.ChoosenLineName);
                }
                pluginReady = activated;
                return activated;
            }
        }

        public new IPluginConfiguration GetConfigControl()
        {
            return new Controls.ucConfiguration(this, teleHandler.ApplicationRegistryRoot());
        }

        public new ISetupPlugin GetSetupPlugin()
        {
            return new SetupControl.ucTapiSelector(PluginLocation, PluginTypeName, teleHandler.ApplicationRegistryRoot());
        }
    }
}

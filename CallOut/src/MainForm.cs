/*
 * Runs a five-page Portuguese line-test wizard: start, line selection, incoming-call test,
 * outgoing-call test and summary. If the telephony ActiveX control is not registered, the
 * constructor registers it with regsvr32, and closing the form unregisters it. One DorroNoCtrl
 * instance is created, and recreated on every line reload. Its log and error events are written
 * into whichever page log box tbLog points at. The four call-outcome flags and bWizzardDone drive
 * both the forward checks and the summary indicators, while progCtrl steps are added and removed
 * as pages change. On close, the three page logs can be uploaded through CallLogger.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using ALVORIA.PluginInterfaces.Interfaces;
using ALVORIA.DorroNoWrapper;

public sealed class MainForm : Form
{
    #region class members

    /// <summary>
    /// The only telephony control. It stays null until the line list is first loaded, and
    /// checkAvailableLinesAsync shuts it down and replaces it on each reload. Line activation and
    /// the outgoing call both go through whatever instance is current.
    /// </summary>
    private DorroNoCtrl dorroNoCall = null;

    /// <summary>
    /// -1 means no line has been picked. bSelectLine_Click sets it from the chosen item's Tag, and
    /// sWzState3NextLineAccess tests it to decide whether to offer the jump to the summary.
    /// </summary>
    private int nSelectedLine = -1;

    /// <summary>
    /// Text of the chosen list item. It is passed to ActivateLine, shown in the summary and
    /// compared on reload to re-check the item. It is null before any selection, and concatenation
    /// then yields an empty name.
    /// </summary>
    private string SelectedLine;

    /// <summary>
    /// Target of every wrapper message. Each page change repoints it at the log box of the page
    /// being shown.
    /// </summary>
    private TextBox tbLog = null;

    /// <summary>
    /// Set only after MakeCall returns true. It lets the outgoing page move forward without a
    /// prompt.
    /// </summary>
    private bool outConnected = false;
    /// <summary>
    /// Set when the user confirms skipping the outgoing call. The summary then shows that call as
    /// skipped.
    /// </summary>
    private bool outDisConnected = false;
    /// <summary>
    /// Set when the line reports the Offering state. It lets the incoming page move forward.
    /// </summary>
    private bool connected = false;
    /// <summary>
    /// Set when the user confirms skipping the incoming call. Like the other three flags, it is
    /// cleared whenever a different line is selected.
    /// </summary>
    private bool disConnected = false;

    /// <summary>
    /// True only if this run registered the control, so only that registration is undone on close.
    /// </summary>
    private bool linkOCX = false;

    /// <summary>
    /// Holds wzState2 only between the jump from line selection to the summary and the next return
    /// from the summary.
    /// </summary>
    WizardControl wzStateCurrent;

    /// <summary>
    /// Set once ActivateLine succeeds. It decides whether the summary's first indicator is done or
    /// undone.
    /// </summary>
    bool bWizzardDone = false;

    /// <summary>
    /// Step bar shown in the bottom panel. It is created with the form and filled by number as
    /// pages change.
    /// </summary>
    ucProgressControl progCtrl = new ucProgressControl();

    /// <summary>
    /// Last non-empty caller number reported by the line. It starts empty.
    /// </summary>
    string phNumber = string.Empty;

    #endregion

    #region designer members

    /// <summary>
    /// Owns the image list and both gradient panels, which Dispose releases through it.
    /// </summary>
    private System.ComponentModel.IContainer components;
    private GradientPanel pnlHeader;
    private System.Windows.Forms.Panel bottomPanel_perm;
    private System.Windows.Forms.Panel pnlSeparatorWhite;
    private System.Windows.Forms.Panel pnlSeparatorBlue;
    private System.Windows.Forms.Panel pnlContent;
    private System.Windows.Forms.Panel pnlBorder;
    private System.Windows.Forms.Panel pnlWizard;
    /// <summary>
    /// Page order comes from the SetBackPage and SetNextPage calls in InitializeComponent, not from
    /// declaration order.
    /// </summary>
    private WizardControl wzState1;
    private System.Windows.Forms.Panel wzState1_pnlBody;
    private System.Windows.Forms.TextBox wzState1_tbIntro;
    private System.Windows.Forms.Panel pnlFinish;
    private WizardControl wzState3;
    private System.Windows.Forms.Panel wzState3_pnlBody;
    private System.Windows.Forms.GroupBox wzState3_gbLog;
    private System.Windows.Forms.TextBox wzState3_tbLog;
    private System.Windows.Forms.GroupBox wzState3_gbInfo;
    private System.Windows.Forms.TextBox wzState3_tbInfo;
    private WizardControl wzState4;
    private WizardControl wzState2;
    private WizardControl wzState5;
    private System.Windows.Forms.Panel wzState2_pnlBody;
    private System.Windows.Forms.GroupBox wzState2_gbInfo;
    private System.Windows.Forms.TextBox wzState2_tbInfo;
    private System.Windows.Forms.Panel wzState2_pnlLines;
    private System.Windows.Forms.GroupBox wzState2_gbLog;
    private System.Windows.Forms.TextBox wzState2_tbLog;
    private System.Windows.Forms.GroupBox wzState2_gbLines;
    private System.Windows.Forms.CheckedListBox lvLines;
    private System.Windows.Forms.Panel wzState2_pnlButtons;
    private System.Windows.Forms.Button bRstLineRefresh;
    private System.Windows.Forms.Panel wzState4_pnlBody;
    private System.Windows.Forms.GroupBox wzState4_gbLog;
    private System.Windows.Forms.TextBox wzState4_tbLog;
    private System.Windows.Forms.GroupBox wzState4_gbInfo;
    private System.Windows.Forms.TextBox wzState4_tbInfo;
    private System.Windows.Forms.Panel wzState4_pnlCall;
    private System.Windows.Forms.Button bRstOutCallGo;
    private System.Windows.Forms.TextBox tbOutCallNumber;
    private System.Windows.Forms.Label lblOutCallNumber;
    private System.Windows.Forms.ImageList imlsIcons;
    private System.Windows.Forms.Panel wzState5_pnlBody;
    private System.Windows.Forms.Button bWzFinish;
    private System.Windows.Forms.CheckBox cbSaveTele;
    private System.Windows.Forms.Panel wzState5_pnlHelp;
    private System.Windows.Forms.Label lblHelp;
    private System.Windows.Forms.Panel wzState5_pnlHelpButton;
    private System.Windows.Forms.Button bHelp_Next;
    private System.Windows.Forms.Panel connWzSummary;
    private System.Windows.Forms.TextBox tbCopyText;
    private System.Windows.Forms.Panel pnlLogo;
    private System.Windows.Forms.PictureBox pbLogo;
    private GradientPanel pnlTitle;
    private System.Windows.Forms.Label lblTitle;

    #endregion

    #region constructors

    /// <summary>
    /// Builds the five-page wizard. Each page's back page is the next step (wzState1 to wzState2 to
    /// wzState3 to wzState4 to wzState5), so the back handlers wired here move the user forward,
    /// and the next handlers move back.
    /// </summary>
    public MainForm()
    {
        // Has to run first, because every control used below is created in it.
        InitializeComponent();

        // With the pt-BR language resource, the logo and window icon are swapped. A missing
        // localized logo is ignored, so the designer image stays.
        if (Resources2.GetString("Language") == "pt-BR")
        {
            try
            {
                pbLogo.Image = Resources2.GetImage("CASPortugues");
            }
            catch
            { }

            // Index 5 is the second "app.ico" entry in imlsIcons. Changing the image list order
            // changes which icon is used.
            this.Icon = Bitmap2Icon(imlsIcons.Images[5], 16, true);
        }

        // The progress control fills the bottom panel. Its step numbers run from 1 (Início)
        // through 2 (line), 3 (incoming call) and 4 (outgoing call) to 5 (Resumo). Handlers below
        // add and remove steps by these numbers.
        progCtrl.Dock = DockStyle.Fill;
        // Added after InitializeComponent, so it sits in the bottom panel next to pnlFinish and
        // fills the space left over.
        bottomPanel_perm.Controls.Add(progCtrl);

        // No handler in this form removes step 1, so it stays for the whole session.
        progCtrl.AddStep("Início", 1);

        // Forward from the start page: fills the line list and adds progress step 2.
        wzState1.AddBackValidating(new WizardControl.CanNavigateHandler(sTCLState1StartState));
        // Forward from line selection: activates the chosen line. If it returns false, the user
        // stays on the page.
        wzState2.AddBackValidating(new WizardControl.CanNavigateHandler(sWzState2NextLineAccess));
        // After moving from line selection to the incoming page, the log target switches to that
        // page's box.
        wzState2.AddBackNavigated(new WizardControl.NavigatedHandler(sWzFormState2AdvanceState));
        // The incoming page moves forward by its back button only once a call was received. That
        // button is hidden until the Offering state shows it.
        wzState3.AddBackValidating(new WizardControl.CanNavigateHandler(sWzState3PreviousValidation));
        // Runs after reaching the outgoing page by the back button and points the log at that
        // page.
        wzState3.AddBackNavigated(new WizardControl.NavigatedHandler(sWzFormState3AdvanceState));
        // The outgoing page moves forward by its back button only after a successful call, which
        // also adds step 5.
        wzState4.AddBackValidating(new WizardControl.CanNavigateHandler(sWzState4PreviousValidation));
        wzState4.AddBackNavigated(new WizardControl.NavigatedHandler(sWzFormState4AdvanceState));

        // The selecting handlers run as a page is left forward. They may redirect through ret_next
        // or cancel by returning false.
        wzState2.AddSelecting(new WizardControl.NavigatingHandler(sWzState3NextLineAccess));
        // The handler names do not follow their pages. wzState2 gets the line check, wzState3 the
        // incoming-call check and wzState4 the outgoing-call check. The delegate type picks the
        // two-parameter overload of sWzState2NextLineAccess here, not the activation overload
        // wired above.
        wzState3.AddSelecting(new WizardControl.NavigatingHandler(sWzState2NextLineAccess));
        wzState4.AddSelecting(new WizardControl.NavigatingHandler(sWzState1NextLineAccess));

        // The next-navigated handlers run when going back to the previous page. Each one removes
        // the progress step that the forward move added.
        wzState2.AddNextNavigated(new WizardControl.NavigatedHandler(sWzFormState2ChangeState));
        wzState3.AddNextNavigated(new WizardControl.NavigatedHandler(sWzFormState3ChangeState));
        wzState4.AddNextNavigated(new WizardControl.NavigatedHandler(sWzFormState4ChangeState));
        wzState5.AddNextNavigated(new WizardControl.NavigatedHandler(sWzFormState5ChangeState));

        // The next-validating handlers always allow going back.
        wzState2.AddNextValidating(new WizardControl.CanNavigateHandler(sWzState2NextValidation));
        wzState3.AddNextValidating(new WizardControl.CanNavigateHandler(sWzState3NextValidation));
        wzState4.AddNextValidating(new WizardControl.CanNavigateHandler(sWzState4NextValidation));
        wzState5.AddNextValidating(new WizardControl.CanNavigateHandler(sWzState5NextValidation));

        // Runs last, after every handler is wired, so the control can be registered before any
        // DorroNoCtrl is created.
        checkInstallation();
    }

    /// <summary>
    /// Draws img centered on a dim x dim bitmap and turns it into an Icon. With keepAspectRatio
    /// set, the longer side fills dim. For example, a 32x16 image at dim 16 gives w=16, h=8, y=4.
    /// The Graphics object and bitmap are not disposed here.
    /// </summary>
    private Icon Bitmap2Icon(System.Drawing.Image img, int dim, bool keepAspectRatio)
    {
        // The square target is always dim by dim pixels, whatever the source's shape. Any space
        // the image does not cover stays transparent.
        Bitmap bmp = new Bitmap(dim, dim);

        Graphics gfx = Graphics.FromImage(bmp);

        int h, w, x, y;

        // Square sources, or callers that do not ask for the aspect ratio, stretch the image over
        // the whole square.
        if (!keepAspectRatio || img.Height == img.Width)
        {
            x = y = 0;

            h = w = dim;
        }
        else
        {
            // ratio is above 1 for wide images and at most 1 for tall ones. The square case was
            // already handled above, so the height is never zero here.
            float ratio = (float)img.Width / (float)img.Height;

            // Wide images pin the width and centre vertically. Tall images pin the height and
            // centre horizontally.
            if (ratio > 1)
            {
                w = dim;
                // The cast truncates. A 3:1 image at dim 16 gives h=5 and y=(16-5)/2=5.
                h = (int)(dim / ratio);

                x = 0;
                y = (dim - h) / 2;
            }
            else
            {
                // A 16x32 image at dim 16 gives ratio 0.5, so w=8, h=16 and x=4.
                w = (int)(dim * ratio);
                h = dim;

                y = 0;
                x = (dim - w) / 2;
            }

        }

        // Bicubic interpolation keeps a large image readable when it is shrunk to 16 pixels.
        gfx.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

        gfx.DrawImage(img, x, y, w, h);

        // Flush makes sure the drawing is in the bitmap before its icon handle is taken.
        gfx.Flush();

        // GetHicon creates an unmanaged handle that Icon.FromHandle does not take ownership of.
        return Icon.FromHandle(bmp.GetHicon());
    }

    #endregion

    #region WZARD FORM METHODS
    /// <summary>
    /// Verificar se o componente esta registado no windows
    /// </summary>
    private void checkInstallation()
    {
        // If the control is not registered, it is registered from the executable's folder. linkOCX
        // records this so checkUnInstallation undoes it on close.
        if (DorroNoCtrl.CheckOCXRegistered() == false)
        {
            // The flag is set before regsvr32 runs and does not depend on its result.
            linkOCX = true;

            // The path is lowercased before the "callout.exe" replacement, so the match works
            // whatever the case of the executable's file name.
            string ocxPath = System.Windows.Forms.Application.ExecutablePath.ToLower();

            // The control is looked for beside the executable. Only the file name part of the path
            // is swapped.
            ocxPath = ocxPath.Replace("callout.exe", "ALVORIA.DorroNoWrp.ocx");

            Process proc = new Process();

            // regsvr32 is the Windows tool that registers COM servers. With no /u switch it
            // registers.
            proc.StartInfo.FileName = "regsvr32.exe";

            proc.StartInfo.Arguments = "\"" + ocxPath;

            proc.StartInfo.CreateNoWindow = false;

            // Shell execution lets the launch go through the Windows shell, so no separate console
            // process is set up here.
            proc.StartInfo.UseShellExecute = true;

            proc.Start();

            // Blocks the UI thread until regsvr32 exits, so the control is registered before the
            // constructor returns.
            proc.WaitForExit();
        }
    }

    /// <summary>
    /// Mirrors checkInstallation, with the same path rule and the /u switch added.
    /// </summary>
    private void checkUnInstallation()
    {
        // Only unregisters what checkInstallation registered in this run.
        if (linkOCX)
        {
            string ocxPath = System.Windows.Forms.Application.ExecutablePath.ToLower();
            ocxPath = ocxPath.Replace("callout.exe", "ALVORIA.DorroNoWrp.ocx");

            Process proc = new Process();

            proc.StartInfo.FileName = "regsvr32.exe";
            // The /u switch makes regsvr32 unregister the control instead of registering it.
            proc.StartInfo.Arguments = "/u \"" + ocxPath;

            proc.StartInfo.CreateNoWindow = false;
            proc.StartInfo.UseShellExecute = true;
            proc.Start();

            proc.WaitForExit();
        }
    }
    #endregion

    #region WIZZARD CHANGE STATE

    /// <summary>
    /// Going back from any page is never blocked. All four next-validation handlers just return
    /// true.
    /// </summary>
    private Boolean sWzState2NextValidation(WizardControl current)
    {
        return true;
    }

    private Boolean sWzState3NextValidation(WizardControl current)
    {
        return true;
    }

    private Boolean sWzState4NextValidation(WizardControl current)
    {
        return true;
    }

    private Boolean sWzState5NextValidation(WizardControl current)
    {
        return true;
    }

    /// <summary>
    /// Leaving the outgoing-call page forward. If no call was made, the user may skip it: step 4 is
    /// re-added as ignored and step 5 (Resumo) is added. Answering No keeps the user on the page.
    /// </summary>
    private Boolean sWzState1NextLineAccess(WizardControl current, out WizardControl ret_next)
    {
        // No redirection is asked for here, so only the true or false result matters.
        ret_next = null;

        if (outConnected == false)
        {
            if (MessageBox.Show("A chamada de saída não foi efectuada. Pretende continuar?", "Confirmação", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                outDisConnected = true;

                // Removing and re-adding step 4 replaces its label with the skipped one.
                progCtrl.RemoveStep(4);

                progCtrl.AddStep("Chamada de saída (ignorada)", 4);

                progCtrl.AddStep("Resumo", 5);

                return true;
            }
         }
        else
        {
            // The call already succeeded, so the only progress change is the summary step.
            progCtrl.AddStep("Resumo", 5);

            return true;
        }
        // Reached only when the user answered No, which keeps the outgoing page shown.
        return false;
    }

    /// <summary>
    /// Leaving the incoming-call page forward. This follows the same pattern as the outgoing check:
    /// skip only with confirmation, which marks disConnected and relabels step 3.
    /// </summary>
    private Boolean sWzState2NextLineAccess(WizardControl current, out WizardControl ret_next)
    {
        // No redirection is asked for on the incoming page either.
        ret_next = null;

        if (connected == false)
        {
            if (MessageBox.Show("A chamada de entrada não foi recebida. Pretende continuar?", "Confirmação", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                disConnected = true;

                // Replaces the step 3 label with the skipped one while keeping its number.
                progCtrl.RemoveStep(3);

                progCtrl.AddStep("Chamada de entrada (ignorada)", 3);

                progCtrl.AddStep("Chamada de saída", 4);

                return true;
            }
         }
        else
        {
            // A call was received, so step 3 keeps its label and only step 4 is added.
            progCtrl.AddStep("Chamada de saída", 4);

            return true;
        }
        return false;
    }

    /// <summary>
    /// Leaving line selection. With no line chosen, the user may jump straight to the summary.
    /// ret_next redirects to wzState5, and wzStateCurrent remembers wzState2 so going back from the
    /// summary returns to line selection.
    /// </summary>
    private Boolean sWzState3NextLineAccess(WizardControl current, out WizardControl ret_next)
    {
        ret_next = null;
        // -1 is the value before any line is selected. It is also the value again after the form
        // starts over.
        if (nSelectedLine == -1)
        {
            if (MessageBox.Show("Não foi seleccionada nenhuma linha. Pretende avançar para o resumo?", "Selecção de linha", MessageBoxButtons.YesNo, MessageBoxIcon.Hand) == DialogResult.Yes)
            {
                ret_next = wzState5;

                // Step 2 is removed and added again before step 3 is added, which keeps the step
                // list in order.
                progCtrl.RemoveStep(2);

                progCtrl.AddStep("Linha", 2);

                // The summary takes number 3 here, not 5, because steps 3 and 4 are skipped.
                // sWzFormState5ChangeState removes step 3 again on the way back.
                progCtrl.AddStep("Resumo", 3);

                wzStateCurrent = wzState2;

                // The summary is built here because the wzState4 handler that normally builds it
                // is bypassed by the jump.
                actualizeWzSummary();

                return true;
            }
        }
        else
        {
            // Re-adding step 2 swaps the "Selecção da linha" label added by sTCLState1StartState
            // for the shorter "Linha".
            progCtrl.RemoveStep(2);

            progCtrl.AddStep("Linha", 2);

            progCtrl.AddStep("Chamada de entrada", 3);

            return true;
        }
        return false;
    }

    /// <summary>
    /// Builds the summary as the outgoing page is left for it, so the indicators reflect the final
    /// flags.
    /// </summary>
    private void sWzFormState4AdvanceState(WizardControl wzNewState, WizardControl wzOldState)
    {
        actualizeWzSummary();
    }

    /// <summary>
    /// Rebuilds the summary as four indicators: line, incoming call, outgoing call and overall
    /// result. Each one is inserted at child index 0, so the last added docks first. The overall
    /// result counts as done only when neither call was skipped or left untested.
    /// </summary>
    private void actualizeWzSummary()
    {
        // Clear also drops tbCopyText from the panel, so a later fallback in bHelp_Next_Click sets
        // text on a control that is no longer shown.
        connWzSummary.Controls.Clear();

        // Starts true, and any skipped or untested call clears it. For example, with connected
        // true and outDisConnected true the result reads "Teste não concluído".
        bool bShowInfo = true;

        StateIndicator lUserCnx = null;

        if (bWizzardDone)
        {
            lUserCnx = new StateIndicator(StateIndicator.IndicatorState.DONE, SelectedLine + " - linha activada");
        }
        else
        {
            lUserCnx = new StateIndicator(StateIndicator.IndicatorState.UNDONE, SelectedLine + " - linha não activada");
        }

        connWzSummary.Controls.Add(lUserCnx);
        connWzSummary.Controls.SetChildIndex(lUserCnx, 0);

        // The skip flag is checked before the success flag, so a confirmed skip is shown as
        // skipped.
        if (disConnected)
        {
            lUserCnx = new StateIndicator(StateIndicator.IndicatorState.SKIPPED, "Chamada de entrada ignorada");
            bShowInfo = false;
        }
        else if (connected)
        {
            lUserCnx = new StateIndicator(StateIndicator.IndicatorState.DONE, "Chamada de entrada recebida");
        }
        else
        {
            lUserCnx = new StateIndicator(StateIndicator.IndicatorState.UNDONE, "Chamada de entrada não testada");
            bShowInfo = false;
        }

        connWzSummary.Controls.Add(lUserCnx);
        connWzSummary.Controls.SetChildIndex(lUserCnx, 0);

        // The outgoing-call indicator uses the same three-way choice, skipped first, then done,
        // then not tested.
        if (outDisConnected)
        {
            lUserCnx = new StateIndicator(StateIndicator.IndicatorState.SKIPPED, "Chamada de saída ignorada");
            bShowInfo = false;
        }
        else if (outConnected)
        {
            lUserCnx = new StateIndicator(StateIndicator.IndicatorState.DONE, "Chamada de saída efectuada");
        }
        else
        {
            lUserCnx = new StateIndicator(StateIndicator.IndicatorState.UNDONE, "Chamada de saída não testada");
            bShowInfo = false;
        }

        connWzSummary.Controls.Add(lUserCnx);
        connWzSummary.Controls.SetChildIndex(lUserCnx, 0);

        // Only the two call checks affect this result. The line activation indicator does not.
        if (bShowInfo)
        {
            lUserCnx = new StateIndicator(StateIndicator.IndicatorState.DONE, "Teste concluído com sucesso");
        }
        else
        {
            lUserCnx = new StateIndicator(StateIndicator.IndicatorState.UNDONE, "Teste não concluído");
        }

        connWzSummary.Controls.Add(lUserCnx);
        connWzSummary.Controls.SetChildIndex(lUserCnx, 0);
    }

    /// <summary>
    /// Going back from the summary. After a jump from line selection, it shows wzState2 by hand
    /// instead of the page's own previous page, and clears the marker so this happens only once.
    /// </summary>
    private void sWzFormState5ChangeState(WizardControl wzNewState, WizardControl wzOldState)
    {
        // This marker is set only by the jump from line selection, so a normal return from the
        // outgoing page takes the other path.
        if (wzStateCurrent == wzState2)
        {
            wzStateCurrent = null;

            // Step 3 is the summary step that the jump added.
            progCtrl.RemoveStep(3);

            // Hides wzState4, the designer's previous page for the summary.
            wzState5.GetNextPage().Visible = false;

            wzState2.Dock = this.Dock;
            wzState2.Visible = true;
            wzState2.BringToFront();

            // Back on line selection, so messages go to that page's log.
            tbLog = wzState2_tbLog;

            return;
        }

        // On a normal return, step 5 is the summary step added when the outgoing page was left.
        progCtrl.RemoveStep(5);

        tbLog = wzState4_tbLog;
    }

    private void sWzFormState4ChangeState(WizardControl wzNewState, WizardControl wzOldState)
    {
        // Drops the outgoing-call step when returning to the incoming page.
        progCtrl.RemoveStep(4);

        tbLog = wzState3_tbLog;
    }

    private void sWzFormState3ChangeState(WizardControl wzNewState, WizardControl wzOldState)
    {
        // Back to line selection. The line list is reloaded, which recreates dorroNoCall.
        progCtrl.RemoveStep(3);

        tbLog = wzState2_tbLog;

        checkAvailableLinesAsync();
    }

    /// <summary>
    /// Back on the start page, the line selection step goes away. It is added again the next time
    /// the start page is left.
    /// </summary>
    private void sWzFormState2ChangeState(WizardControl wzNewState, WizardControl wzOldState)
    {
        progCtrl.RemoveStep(2);
    }

    /// <summary>
    /// Gates leaving the outgoing page by its back button. Without a successful call the user
    /// stays, and no step is added.
    /// </summary>
    private Boolean sWzState4PreviousValidation(WizardControl current)
    {
        if (outConnected)
        {
            progCtrl.AddStep("Resumo", 5);

            return true;
        }
        return false;
    }

    /// <summary>
    /// Step 4 is added, and the log is switched, only when the move is allowed.
    /// </summary>
    private Boolean sWzState3PreviousValidation(WizardControl current)
    {
        if (connected)
        {
            progCtrl.AddStep("Chamada de saída", 4);

            tbLog = wzState4_tbLog;

            return true;
        }
        return false;
    }

    private void sWzFormState2AdvanceState(WizardControl wzNewState, WizardControl wzOldState)
    {
        // Switches the log target once the incoming page is shown.
        tbLog = wzState3_tbLog;
    }

    /// <summary>
    /// On to the outgoing-call page, by either forward button: its states go to that page's log.
    /// </summary>
    private void sWzFormState3AdvanceState(WizardControl wzNewState, WizardControl wzOldState)
    {
        tbLog = wzState4_tbLog;
    }
     #endregion

     #region LINE METHODS

    /// <summary>
    /// New log text goes on top of the current page's log box. Messages are dropped while tbLog is
    /// null, before the first page change.
    /// </summary>
    private void cllState1_OnError(ALVORIA.PluginInterfaces.Interfaces.ILinePlugin plugin, string strError)
    {
        // Each message is prepended, so the newest entry is always the first line of the box.
        if (tbLog != null)
        {
            tbLog.Text = strError + Environment.NewLine + tbLog.Text;
        }
    }

    /// <summary>
    /// The debug flag and exception are not used. Only the text reaches the log.
    /// </summary>
    private void cllState1_OnLog(ALVORIA.PluginInterfaces.Interfaces.ILinePlugin plugin, bool debug, string strError, Exception ex)
    {
        if (tbLog != null)
        {
            tbLog.Text = strError + Environment.NewLine + tbLog.Text;
        }
    }
    /// <summary>
    /// Validates and activates the selected line. Call-state handlers are attached only after
    /// activation succeeds. bWizzardDone marks the line as activated for the summary.
    /// </summary>
    private Boolean sWzState2NextLineAccess(WizardControl current)
    {
        // The name is checked rather than nSelectedLine, because ActivateLine takes the name.
        if (string.IsNullOrEmpty(SelectedLine))
        {
            MessageBox.Show("Seleccione uma linha.", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return false;
        }

        try
        {
            // If the line list never loaded, dorroNoCall is still null here. The resulting
            // exception lands in the catch below and keeps the user on the page.
            if (dorroNoCall.ActivateLine(SelectedLine) == false)
            {
                MessageBox.Show("Não foi possível activar a linha.", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }

            // Every successful pass attaches another pair of handlers to the same dorroNoCall
            // instance.
            dorroNoCall.OnCallStateEvent += new CallStateEventHandler(dorroNoCall_OnCallStateEvent);
            dorroNoCall.OnCallStateInfoEvent += new CallStateInfoEventHandler(DorroNoCtrl_OnCallStateChange);
            
            // The incoming page's log becomes the target before any call-state event can arrive.
            tbLog = wzState3_tbLog;
            progCtrl.AddStep("Chamada de entrada", 3);

            bWizzardDone = true;

            return true;
        }
        catch (Exception ex)
        {
            MessageBox.Show("Erro ao activar a linha: " + ex.Message, "Erro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return false;
        }
    }

    /// <summary>
    /// Logs the call-state details and keeps the last non-empty callingParty. The incoming-call
    /// message shows that number.
    /// </summary>
    private void DorroNoCtrl_OnCallStateChange(int lineIndex, string callingParty, string calledParty, string phoneReason, string reasonCode, string rttData, string reserved)
    {
        // Each parameter is written after its own label, in parameter order. reserved is left out.
        cllState1_OnError(null, "Estado da chamada alterado na linha " + lineIndex + ". PhoneRing: " + callingParty + " LineState: " + calledParty + " CallerID: " + phoneReason + " RedirectionCause: " + reasonCode + " RedirectionID: " + rttData);

        // An event without a number keeps the number from an earlier event.
        if (string.IsNullOrEmpty(callingParty) == false)
        {
            phNumber = callingParty;
        }
    }

    /// <summary>
    /// The incoming-call test counts as passed on this one state. Showing the back button then lets
    /// the user move forward.
    /// </summary>
    private void dorroNoCall_OnCallStateEvent(int indexLigne, LineCallState climsState)
    {
        cllState1_OnError(null, "Novo estado da linha: " + climsState.ToString());

        // Other states are logged but change nothing.
        if (climsState == LineCallState.Offering)
        {
            connected = true;

            // phNumber starts as string.Empty, so the message still forms if no number arrived.
            MessageBox.Show("Foi recebida uma chamada do número " + phNumber.ToString() + ".", "Chamada", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

            // Showing the incoming page's back button is what allows sWzState3PreviousValidation
            // to be reached.
            wzState3.SetBackButtonVisible(true);

        }
    }

    /// <summary>
    /// Runs as the start page is left forward. It returns true even if loading lines fails, because
    /// that error is only shown in a message box.
    /// </summary>
    private Boolean sTCLState1StartState(WizardControl current)
    {
        // Lines are loaded before tbLog is set, so on the first pass any wrapper messages raised
        // during loading find tbLog null and are dropped.
        this.checkAvailableLinesAsync();

        tbLog = wzState2_tbLog;

        progCtrl.AddStep("Selecção da linha", 2);

        return true;
    }

    /// <summary>
    /// Shuts down any previous instance before creating a new one, so only one DorroNoCtrl is live
    /// at a time. The list is filled only when empty, so a refresh has to clear it first.
    /// </summary>
    private void checkAvailableLinesAsync()
    {
        try
        {
            if (dorroNoCall != null)
            {
                // The old instance is shut down before it is replaced. Call-state handlers
                // attached to it are not moved to the new one, so a line must be activated again
                // after a reload.
                dorroNoCall.ShutDown();
            }

            // Both constructor arguments are null.
            dorroNoCall = new DorroNoCtrl(null, null);
            
            // The wrapper's OnError goes to cllState1_OnLog and OnLog goes to cllState1_OnError.
            // Both prepend the text in the same way, so the crossing does not change the output.
            dorroNoCall.OnError += new WrapperErrorEventHandler(cllState1_OnLog);
            dorroNoCall.OnLog += new LogEventHandler(cllState1_OnError);

            // A back-navigation reload with a filled list recreates the control but keeps the
            // existing items and their check marks.
            if (lvLines.Items.Count == 0)
            {
                string[] lineHandles = dorroNoCall.Lines;

                lvLines.DisplayMember = "lset_010_title";

                #region add lines to list

                ListViewItem item = null;

                // Counts items in Lines order, so each Tag matches the line's position in that
                // array.
                int nIndice = 0;

                foreach (string line in lineHandles)
                {
                    item = new ListViewItem(line);

                    item.SubItems.Add(line);

                    item.Checked = false;

                    // Tag holds the position in Lines; ActivateLine takes the chosen line by its
                    // name.
                    item.Tag = nIndice;

                    nIndice++;

                    // Re-checks the previously chosen line after a reload.
                    if (line == SelectedLine)
                    {
                        item.Checked = true;
                    }

                    // Items are added in the order the wrapper returns them.
                    lvLines.Items.Add(item);
                }

                #endregion
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show("Erro ao obter as linhas disponíveis." + Environment.NewLine + ex.Message, "Linhas", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }

    #endregion

    #region WIZARD EVENTOS
    /// <summary>
    /// Clearing first is what lets the loader's empty-list check pass and refill the list.
    /// </summary>
    private void bRstLineRefresh_Click(object sender, EventArgs e)
    {
       lvLines.Items.Clear();
       this.checkAvailableLinesAsync();
    }

    /// <summary>
    /// Runs on SelectedIndexChanged. It keeps exactly one item checked, records its text and index,
    /// and resets all call results, because the earlier tests no longer apply to the new line.
    /// </summary>
    private void bSelectLine_Click(object sender, EventArgs e)
    {
        // A selection change that leaves nothing selected changes nothing, including the flags.
        if (lvLines.SelectedItem != null)
        {
            for (int i = 0; i < lvLines.Items.Count; i++)
            {
                if (lvLines.Items[i] == lvLines.SelectedItem)
                {
                    // Checks the selected item and unchecks every other one, so exactly one item
                    // stays checked.
                    lvLines.SetItemChecked(i, true);

                    this.SelectedLine = ((ListViewItem)lvLines.SelectedItem).Text;

                    // Tag was set to the item's position in Lines by checkAvailableLinesAsync.
                    nSelectedLine = (int)((ListViewItem)lvLines.SelectedItem).Tag;
                }
                else
                {
                    lvLines.SetItemChecked(i, false);
                }
            }
            connected = false;
            connected = false;

            // A new line invalidates earlier call results and skips, so all four flags go back to
            // false.
            outConnected = false;

            disConnected = false;

            outDisConnected = false;
        }
    }

    /// <summary>
    /// A false return or an exception leaves outConnected unchanged, so the forward check on this
    /// page still asks for confirmation.
    /// </summary>
    private void bRstOutCallGo_Click(object sender, EventArgs e)
    {
        // Only an empty box is rejected. The number is passed to MakeCall as typed.
        if (string.IsNullOrEmpty(tbOutCallNumber.Text))
        {
            MessageBox.Show("Introduza o número a marcar.", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return;
        }

        try
        {
            // Goes through the current dorroNoCall. A null control throws, and the catch below
            // reports it.
            if (dorroNoCall.MakeCall(tbOutCallNumber.Text) == false)
            {
                MessageBox.Show("Não foi possível efectuar a chamada.", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            MessageBox.Show("Chamada efectuada.", "Chamada", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
           
            outConnected = true;
            
            // Showing this button lets sWzState4PreviousValidation be reached and pass.
            wzState4.SetBackButtonVisible(true);
        }
        catch (Exception ex)
        {
            MessageBox.Show("Erro ao efectuar a chamada: " + ex.Message, "Erro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }

    /// <summary>
    /// Close raises FormClosing, which handles saving and unregistering.
    /// </summary>
    private void bWzFinish_Click(object sender, EventArgs e)
    {
        this.Close();
    }

    /// <summary>
    /// Writes the three page logs into one file. The file name joins today's date with a GUID so it
    /// is unique per save. Characters that date formats or the GUID could introduce and that
    /// Windows rejects in file names are replaced with '_'. Any failure is swallowed, so closing
    /// the form is never blocked.
    /// </summary>
    private void saveTeleEnLog()
    {
        try
        {
            // The logger is connected before the upload and disconnected after it. An exception at
            // any point skips the remaining calls, including Disconnect.
            CallLogger logr = new CallLogger();

            logr.Connect();

            // The short date format follows the current culture, so its separators, such as '/',
            // are among the characters replaced below.
            string fName = "Tele_EN_" + System.DateTime.Today.ToShortDateString() + Guid.NewGuid() + ".log";

            fName = fName.Replace('/', '_');
            fName = fName.Replace('\\', '_');
            fName = fName.Replace(':', '_');
            fName = fName.Replace('?', '_');
            fName = fName.Replace('"', '_');
            fName = fName.Replace('<', '_');
            fName = fName.Replace('>', '_');

            // Collects the three page logs under Portuguese headings, in page order.
            // bHelp_Next_Click builds the same text.
            string szLogContent = string.Empty;

            szLogContent += "Linha: " + Environment.NewLine + wzState2_tbLog.Text + Environment.NewLine;

            szLogContent += "Chamada Entrada: " + Environment.NewLine + wzState3_tbLog.Text + Environment.NewLine;

            szLogContent += "Chamada Saída: " + Environment.NewLine + wzState4_tbLog.Text + Environment.NewLine;

            // The file name built above goes with the combined text.
            logr.UploadText(szLogContent, fName, false);

            logr.Disconnect();

            // Shown only if every call above succeeded. A failure shows nothing.
            MessageBox.Show("Registo guardado com sucesso.");

        }
        catch (Exception)
        {
        }
     }
    #endregion

    #region HELP EVENTOS
    /// <summary>
    /// The log is saved before the control is unregistered. Both run on every close, including the
    /// Terminar button.
    /// </summary>
    private void Form1_FormClosing(object sender, FormClosingEventArgs e)
    {
        // The box is checked by default in the designer, so saving happens unless the user clears
        // it.
        if (cbSaveTele.Checked)
        {
            saveTeleEnLog();
        }
        // Runs whether or not the log was saved.
        checkUnInstallation();
    }

    /// <summary>
    /// Opens the default mail client and puts the log on the clipboard, because a mailto link here
    /// carries only the subject. The clipboard is tried twice since it can be held briefly by
    /// another process. If both tries fail, the text is shown for manual copying.
    /// </summary>
    private void bHelp_Next_Click(object sender, EventArgs e)
    {
        // Same text and heading order as the saved log file.
        string szLogContent = string.Empty;

        szLogContent += "Linha: " + Environment.NewLine + wzState2_tbLog.Text + Environment.NewLine;

        szLogContent += "Chamada Entrada: " + Environment.NewLine + wzState3_tbLog.Text + Environment.NewLine;

        szLogContent += "Chamada Saída: " + Environment.NewLine + wzState4_tbLog.Text + Environment.NewLine;

        // Starting a mailto URI opens the system's default mail handler with the subject filled
        // in. The log is not sent by this call.
        Process.Start("mailto:suporte@helpdesk.example" + "?subject=Teste%20de%20linha");

        try
        {
            // The clipboard can fail if another process holds it, so a second try follows.
            Clipboard.SetText(szLogContent);
        } catch
        {
            try
            {
                Clipboard.SetText(szLogContent);
            } catch
            {
                // Last resort: the text goes into the hidden text box so the user can copy it by
                // hand.
                tbCopyText.Visible = true;
                tbCopyText.Text = szLogContent;
                tbCopyText.BringToFront();

                MessageBox.Show("Não foi possível copiar o texto para a área de transferência. Copie-o manualmente.", "Área de transferência", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }

        }
    }
    #endregion

    #region designer

    /// <summary>
    /// Releases the components container and everything it owns before the base form disposes its
    /// controls.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the control tree and links the wizard pages through SetBackPage and SetNextPage.
    /// Layout is suspended on each container while controls are created and docked, and resumed at
    /// the end so layout runs once. Pages added to pnlWizard later sit lower in the z-order, and
    /// only wzState1 starts visible.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
        this.bottomPanel_perm = new System.Windows.Forms.Panel();
        this.pnlFinish = new System.Windows.Forms.Panel();
        this.bWzFinish = new System.Windows.Forms.Button();
        this.pnlSeparatorWhite = new System.Windows.Forms.Panel();
        this.pnlSeparatorBlue = new System.Windows.Forms.Panel();
        this.pnlContent = new System.Windows.Forms.Panel();
        this.pnlBorder = new System.Windows.Forms.Panel();
        this.pnlWizard = new System.Windows.Forms.Panel();
        this.imlsIcons = new System.Windows.Forms.ImageList(this.components);
        this.wzState1 = new WizardControl();
        this.wzState1_pnlBody = new System.Windows.Forms.Panel();
        this.cbSaveTele = new System.Windows.Forms.CheckBox();
        this.wzState1_tbIntro = new System.Windows.Forms.TextBox();
        this.wzState2 = new WizardControl();
        this.wzState2_pnlBody = new System.Windows.Forms.Panel();
        this.wzState2_pnlLines = new System.Windows.Forms.Panel();
        this.wzState2_gbLog = new System.Windows.Forms.GroupBox();
        this.wzState2_tbLog = new System.Windows.Forms.TextBox();
        this.wzState2_gbLines = new System.Windows.Forms.GroupBox();
        this.lvLines = new System.Windows.Forms.CheckedListBox();
        this.wzState2_pnlButtons = new System.Windows.Forms.Panel();
        this.bRstLineRefresh = new System.Windows.Forms.Button();
        this.wzState2_gbInfo = new System.Windows.Forms.GroupBox();
        this.wzState2_tbInfo = new System.Windows.Forms.TextBox();
        this.wzState3 = new WizardControl();
        this.wzState3_pnlBody = new System.Windows.Forms.Panel();
        this.wzState3_gbLog = new System.Windows.Forms.GroupBox();
        this.wzState3_tbLog = new System.Windows.Forms.TextBox();
        this.wzState3_gbInfo = new System.Windows.Forms.GroupBox();
        this.wzState3_tbInfo = new System.Windows.Forms.TextBox();
        this.wzState4 = new WizardControl();
        this.wzState4_pnlBody = new System.Windows.Forms.Panel();
        this.wzState4_gbLog = new System.Windows.Forms.GroupBox();
        this.wzState4_tbLog = new System.Windows.Forms.TextBox();
        this.wzState4_gbInfo = new System.Windows.Forms.GroupBox();
        this.wzState4_tbInfo = new System.Windows.Forms.TextBox();
        this.wzState4_pnlCall = new System.Windows.Forms.Panel();
        this.bRstOutCallGo = new System.Windows.Forms.Button();
        this.tbOutCallNumber = new System.Windows.Forms.TextBox();
        this.lblOutCallNumber = new System.Windows.Forms.Label();
        this.wzState5 = new WizardControl();
        this.wzState5_pnlBody = new System.Windows.Forms.Panel();
        this.connWzSummary = new System.Windows.Forms.Panel();
        this.tbCopyText = new System.Windows.Forms.TextBox();
        this.wzState5_pnlHelp = new System.Windows.Forms.Panel();
        this.lblHelp = new System.Windows.Forms.Label();
        this.wzState5_pnlHelpButton = new System.Windows.Forms.Panel();
        this.bHelp_Next = new System.Windows.Forms.Button();
        this.pnlHeader = new GradientPanel(this.components);
        this.pnlTitle = new GradientPanel(this.components);
        this.lblTitle = new System.Windows.Forms.Label();
        this.pnlLogo = new System.Windows.Forms.Panel();
        this.pbLogo = new System.Windows.Forms.PictureBox();
        this.bottomPanel_perm.SuspendLayout();
        this.pnlFinish.SuspendLayout();
        this.pnlContent.SuspendLayout();
        this.pnlBorder.SuspendLayout();
        this.pnlWizard.SuspendLayout();
        this.wzState1.SuspendLayout();
        this.wzState1_pnlBody.SuspendLayout();
        this.wzState2.SuspendLayout();
        this.wzState2_pnlBody.SuspendLayout();
        this.wzState2_pnlLines.SuspendLayout();
        this.wzState2_gbLog.SuspendLayout();
        this.wzState2_gbLines.SuspendLayout();
        this.wzState2_pnlButtons.SuspendLayout();
        this.wzState2_gbInfo.SuspendLayout();
        this.wzState3.SuspendLayout();
        this.wzState3_pnlBody.SuspendLayout();
        this.wzState3_gbLog.SuspendLayout();
        this.wzState3_gbInfo.SuspendLayout();
        this.wzState4.SuspendLayout();
        this.wzState4_pnlBody.SuspendLayout();
        this.wzState4_gbLog.SuspendLayout();
        this.wzState4_gbInfo.SuspendLayout();
        this.wzState4_pnlCall.SuspendLayout();
        this.wzState5.SuspendLayout();
        this.wzState5_pnlBody.SuspendLayout();
        this.connWzSummary.SuspendLayout();
        this.wzState5_pnlHelp.SuspendLayout();
        this.wzState5_pnlHelpButton.SuspendLayout();
        this.pnlHeader.SuspendLayout();
        this.pnlTitle.SuspendLayout();
        this.pnlLogo.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.pbLogo)).BeginInit();
        this.SuspendLayout();
        // 
        // bottomPanel_perm
        // 
        this.bottomPanel_perm.BackColor = System.Drawing.Color.FromArgb(227, 239, 255);
        this.bottomPanel_perm.Controls.Add(this.pnlFinish);
        this.bottomPanel_perm.Dock = System.Windows.Forms.DockStyle.Bottom;
        this.bottomPanel_perm.Location = new System.Drawing.Point(0, 531);
        this.bottomPanel_perm.Name = "bottomPanel_perm";
        this.bottomPanel_perm.Size = new System.Drawing.Size(817, 43);
        this.bottomPanel_perm.TabIndex = 1;
        // 
        // pnlFinish
        // 
        this.pnlFinish.Controls.Add(this.bWzFinish);
        this.pnlFinish.Dock = System.Windows.Forms.DockStyle.Right;
        this.pnlFinish.Location = new System.Drawing.Point(725, 0);
        this.pnlFinish.Name = "pnlFinish";
        this.pnlFinish.Padding = new System.Windows.Forms.Padding(4, 10, 4, 9);
        this.pnlFinish.Size = new System.Drawing.Size(92, 43);
        this.pnlFinish.TabIndex = 0;
        // 
        // bWzFinish
        // 
        this.bWzFinish.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("bWzFinish.BackgroundImage")));
        this.bWzFinish.Dock = System.Windows.Forms.DockStyle.Left;
        this.bWzFinish.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        this.bWzFinish.Location = new System.Drawing.Point(4, 10);
        this.bWzFinish.Name = "bWzFinish";
        this.bWzFinish.Size = new System.Drawing.Size(84, 24);
        this.bWzFinish.TabIndex = 1;
        this.bWzFinish.Text = "Terminar";
        this.bWzFinish.UseVisualStyleBackColor = true;
        this.bWzFinish.Click += new System.EventHandler(this.bWzFinish_Click);
        // 
        // pnlSeparatorWhite
        // 
        this.pnlSeparatorWhite.BackColor = System.Drawing.Color.White;
        this.pnlSeparatorWhite.Dock = System.Windows.Forms.DockStyle.Bottom;
        this.pnlSeparatorWhite.Location = new System.Drawing.Point(0, 530);
        this.pnlSeparatorWhite.Name = "pnlSeparatorWhite";
        this.pnlSeparatorWhite.Size = new System.Drawing.Size(817, 1);
        this.pnlSeparatorWhite.TabIndex = 4;
        // 
        // pnlSeparatorBlue
        // 
        this.pnlSeparatorBlue.BackColor = System.Drawing.Color.FromArgb(167, 205, 240);
        this.pnlSeparatorBlue.Dock = System.Windows.Forms.DockStyle.Bottom;
        this.pnlSeparatorBlue.Location = new System.Drawing.Point(0, 529);
        this.pnlSeparatorBlue.Name = "pnlSeparatorBlue";
        this.pnlSeparatorBlue.Size = new System.Drawing.Size(817, 1);
        this.pnlSeparatorBlue.TabIndex = 5;
        // 
        // pnlContent
        // 
        this.pnlContent.BackColor = System.Drawing.Color.FromArgb(227, 239, 255);
        this.pnlContent.Controls.Add(this.pnlBorder);
        this.pnlContent.Dock = System.Windows.Forms.DockStyle.Fill;
        this.pnlContent.Location = new System.Drawing.Point(0, 51);
        this.pnlContent.Name = "pnlContent";
        this.pnlContent.Padding = new System.Windows.Forms.Padding(10);
        this.pnlContent.Size = new System.Drawing.Size(817, 478);
        this.pnlContent.TabIndex = 6;
        // 
        // pnlBorder
        // 
        this.pnlBorder.BackColor = System.Drawing.Color.FromArgb(137, 140, 149);
        this.pnlBorder.Controls.Add(this.pnlWizard);
        this.pnlBorder.Dock = System.Windows.Forms.DockStyle.Fill;
        this.pnlBorder.Location = new System.Drawing.Point(10, 10);
        this.pnlBorder.Name = "pnlBorder";
        this.pnlBorder.Padding = new System.Windows.Forms.Padding(1);
        this.pnlBorder.Size = new System.Drawing.Size(797, 458);
        this.pnlBorder.TabIndex = 0;
        // 
        // pnlWizard
        // 
        this.pnlWizard.AutoScroll = true;
        this.pnlWizard.BackColor = System.Drawing.Color.FromArgb(234, 243, 255);
        this.pnlWizard.Controls.Add(this.wzState1);
        this.pnlWizard.Controls.Add(this.wzState5);
        this.pnlWizard.Controls.Add(this.wzState2);
        this.pnlWizard.Controls.Add(this.wzState3);
        this.pnlWizard.Controls.Add(this.wzState4);
        this.pnlWizard.Dock = System.Windows.Forms.DockStyle.Fill;
        this.pnlWizard.Location = new System.Drawing.Point(1, 1);
        this.pnlWizard.Name = "pnlWizard";
        this.pnlWizard.Size = new System.Drawing.Size(795, 456);
        this.pnlWizard.TabIndex = 0;
        // 
        // imlsIcons
        // 
        this.imlsIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imlsIcons.ImageStream")));
        this.imlsIcons.TransparentColor = System.Drawing.Color.Transparent;
        this.imlsIcons.Images.SetKeyName(0, "step1.png");
        this.imlsIcons.Images.SetKeyName(1, "step2.png");
        this.imlsIcons.Images.SetKeyName(2, "step3.png");
        this.imlsIcons.Images.SetKeyName(3, "step4.png");
        this.imlsIcons.Images.SetKeyName(4, "app.ico");
        this.imlsIcons.Images.SetKeyName(5, "app.ico");
        // 
        // wzState1
        // 
        this.wzState1.BackColor = System.Drawing.Color.Transparent;
        this.wzState1.GetContentControls().Add(this.wzState1_pnlBody);
        this.wzState1.Dock = System.Windows.Forms.DockStyle.Fill;
        this.wzState1.SetBackButtonVisible(true);
        this.wzState1.SetNextButtonVisible(false);
        this.wzState1.SetSelectButtonVisible(false);
        this.wzState1.Location = new System.Drawing.Point(0, 0);
        this.wzState1.Name = "wzState1";
        this.wzState1.SetBackPage(this.wzState2);
        this.wzState1.Padding = new System.Windows.Forms.Padding(10);
        this.wzState1.SetNextPage(null);
        this.wzState1.Size = new System.Drawing.Size(795, 456);
        this.wzState1.TabIndex = 0;
        this.wzState1.SetTitle("Início");
        // 
        // wzState1_pnlBody
        // 
        this.wzState1_pnlBody.Controls.Add(this.cbSaveTele);
        this.wzState1_pnlBody.Controls.Add(this.wzState1_tbIntro);
        this.wzState1_pnlBody.Dock = System.Windows.Forms.DockStyle.Fill;
        this.wzState1_pnlBody.Location = new System.Drawing.Point(10, 49);
        this.wzState1_pnlBody.Name = "wzState1_pnlBody";
        this.wzState1_pnlBody.Padding = new System.Windows.Forms.Padding(20);
        this.wzState1_pnlBody.Size = new System.Drawing.Size(775, 371);
        this.wzState1_pnlBody.TabIndex = 3;
        // 
        // cbSaveTele
        // 
        this.cbSaveTele.Checked = true;
        this.cbSaveTele.CheckState = System.Windows.Forms.CheckState.Checked;
        this.cbSaveTele.Dock = System.Windows.Forms.DockStyle.Bottom;
        this.cbSaveTele.Location = new System.Drawing.Point(20, 335);
        this.cbSaveTele.Name = "cbSaveTele";
        this.cbSaveTele.Size = new System.Drawing.Size(735, 16);
        this.cbSaveTele.TabIndex = 8;
        this.cbSaveTele.Text = "Guardar o registo ao fechar";
        // 
        // wzState1_tbIntro
        // 
        this.wzState1_tbIntro.BackColor = System.Drawing.Color.FromArgb(234, 243, 255);
        this.wzState1_tbIntro.BorderStyle = System.Windows.Forms.BorderStyle.None;
        this.wzState1_tbIntro.Dock = System.Windows.Forms.DockStyle.Fill;
        this.wzState1_tbIntro.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.wzState1_tbIntro.Location = new System.Drawing.Point(20, 20);
        this.wzState1_tbIntro.Multiline = true;
        this.wzState1_tbIntro.Name = "wzState1_tbIntro";
        this.wzState1_tbIntro.Size = new System.Drawing.Size(735, 331);
        this.wzState1_tbIntro.TabIndex = 4;
        this.wzState1_tbIntro.Text = resources.GetString("wzState1_tbIntro.Text");
        this.wzState1_tbIntro.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        // 
        // wzState2
        // 
        this.wzState2.BackColor = System.Drawing.Color.Transparent;
        this.wzState2.GetContentControls().Add(this.wzState2_pnlBody);
        this.wzState2.Dock = System.Windows.Forms.DockStyle.Fill;
        this.wzState2.SetBackButtonVisible(true);
        this.wzState2.SetNextButtonVisible(true);
        this.wzState2.SetSelectButtonVisible(true);
        this.wzState2.Location = new System.Drawing.Point(0, 0);
        this.wzState2.Name = "wzState2";
        this.wzState2.SetBackPage(this.wzState3);
        this.wzState2.Padding = new System.Windows.Forms.Padding(10);
        this.wzState2.SetNextPage(this.wzState1);
        this.wzState2.Size = new System.Drawing.Size(795, 456);
        this.wzState2.TabIndex = 5;
        this.wzState2.SetTitle("Selecção da linha");
        this.wzState2.Visible = false;
        // 
        // wzState2_pnlBody
        // 
        this.wzState2_pnlBody.Controls.Add(this.wzState2_pnlLines);
        this.wzState2_pnlBody.Controls.Add(this.wzState2_gbInfo);
        this.wzState2_pnlBody.Dock = System.Windows.Forms.DockStyle.Fill;
        this.wzState2_pnlBody.Location = new System.Drawing.Point(10, 49);
        this.wzState2_pnlBody.Name = "wzState2_pnlBody";
        this.wzState2_pnlBody.Size = new System.Drawing.Size(775, 371);
        this.wzState2_pnlBody.TabIndex = 4;
        // 
        // wzState2_pnlLines
        // 
        this.wzState2_pnlLines.Controls.Add(this.wzState2_gbLog);
        this.wzState2_pnlLines.Controls.Add(this.wzState2_gbLines);
        this.wzState2_pnlLines.Dock = System.Windows.Forms.DockStyle.Fill;
        this.wzState2_pnlLines.Location = new System.Drawing.Point(0, 111);
        this.wzState2_pnlLines.Name = "wzState2_pnlLines";
        this.wzState2_pnlLines.Size = new System.Drawing.Size(775, 260);
        this.wzState2_pnlLines.TabIndex = 3;
        // 
        // wzState2_gbLog
        // 
        this.wzState2_gbLog.Controls.Add(this.wzState2_tbLog);
        this.wzState2_gbLog.Dock = System.Windows.Forms.DockStyle.Fill;
        this.wzState2_gbLog.Location = new System.Drawing.Point(200, 0);
        this.wzState2_gbLog.Name = "wzState2_gbLog";
        this.wzState2_gbLog.Size = new System.Drawing.Size(575, 260);
        this.wzState2_gbLog.TabIndex = 9;
        this.wzState2_gbLog.TabStop = false;
        this.wzState2_gbLog.Text = "Registo";
        // 
        // wzState2_tbLog
        // 
        this.wzState2_tbLog.BackColor = System.Drawing.Color.White;
        this.wzState2_tbLog.Dock = System.Windows.Forms.DockStyle.Fill;
        this.wzState2_tbLog.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.wzState2_tbLog.Location = new System.Drawing.Point(3, 16);
        this.wzState2_tbLog.Multiline = true;
        this.wzState2_tbLog.Name = "wzState2_tbLog";
        this.wzState2_tbLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
        this.wzState2_tbLog.Size = new System.Drawing.Size(569, 241);
        this.wzState2_tbLog.TabIndex = 6;
        // 
        // wzState2_gbLines
        // 
        this.wzState2_gbLines.Controls.Add(this.lvLines);
        this.wzState2_gbLines.Controls.Add(this.wzState2_pnlButtons);
        this.wzState2_gbLines.Dock = System.Windows.Forms.DockStyle.Left;
        this.wzState2_gbLines.Location = new System.Drawing.Point(0, 0);
        this.wzState2_gbLines.Name = "wzState2_gbLines";
        this.wzState2_gbLines.Size = new System.Drawing.Size(200, 260);
        this.wzState2_gbLines.TabIndex = 8;
        this.wzState2_gbLines.TabStop = false;
        this.wzState2_gbLines.Text = "Linhas disponíveis";
        // 
        // lvLines
        // 
        this.lvLines.CheckOnClick = true;
        this.lvLines.Dock = System.Windows.Forms.DockStyle.Fill;
        this.lvLines.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.lvLines.FormattingEnabled = true;
        this.lvLines.Location = new System.Drawing.Point(3, 16);
        this.lvLines.Name = "lvLines";
        this.lvLines.Size = new System.Drawing.Size(194, 208);
        this.lvLines.TabIndex = 2;
        this.lvLines.SelectedIndexChanged += new System.EventHandler(this.bSelectLine_Click);
        // 
        // wzState2_pnlButtons
        // 
        this.wzState2_pnlButtons.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
        this.wzState2_pnlButtons.Controls.Add(this.bRstLineRefresh);
        this.wzState2_pnlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
        this.wzState2_pnlButtons.Location = new System.Drawing.Point(3, 231);
        this.wzState2_pnlButtons.Name = "wzState2_pnlButtons";
        this.wzState2_pnlButtons.Padding = new System.Windows.Forms.Padding(3, 2, 6, 2);
        this.wzState2_pnlButtons.Size = new System.Drawing.Size(194, 26);
        this.wzState2_pnlButtons.TabIndex = 0;
        // 
        // bRstLineRefresh
        // 
        this.bRstLineRefresh.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("bRstLineRefresh.BackgroundImage")));
        this.bRstLineRefresh.Dock = System.Windows.Forms.DockStyle.Left;
        this.bRstLineRefresh.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        this.bRstLineRefresh.Location = new System.Drawing.Point(3, 2);
        this.bRstLineRefresh.Name = "bRstLineRefresh";
        this.bRstLineRefresh.Size = new System.Drawing.Size(84, 22);
        this.bRstLineRefresh.TabIndex = 2;
        this.bRstLineRefresh.Text = "Actualizar";
        this.bRstLineRefresh.UseVisualStyleBackColor = true;
        this.bRstLineRefresh.Click += new System.EventHandler(this.bRstLineRefresh_Click);
        // 
        // wzState2_gbInfo
        // 
        this.wzState2_gbInfo.Controls.Add(this.wzState2_tbInfo);
        this.wzState2_gbInfo.Dock = System.Windows.Forms.DockStyle.Top;
        this.wzState2_gbInfo.Location = new System.Drawing.Point(0, 0);
        this.wzState2_gbInfo.Name = "wzState2_gbInfo";
        this.wzState2_gbInfo.Size = new System.Drawing.Size(775, 111);
        this.wzState2_gbInfo.TabIndex = 2;
        this.wzState2_gbInfo.TabStop = false;
        this.wzState2_gbInfo.Text = "Informação";
        // 
        // wzState2_tbInfo
        // 
        this.wzState2_tbInfo.BackColor = System.Drawing.Color.FromArgb(234, 243, 255);
        this.wzState2_tbInfo.BorderStyle = System.Windows.Forms.BorderStyle.None;
        this.wzState2_tbInfo.Dock = System.Windows.Forms.DockStyle.Fill;
        this.wzState2_tbInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.wzState2_tbInfo.Location = new System.Drawing.Point(3, 16);
        this.wzState2_tbInfo.Multiline = true;
        this.wzState2_tbInfo.Name = "wzState2_tbInfo";
        this.wzState2_tbInfo.Size = new System.Drawing.Size(769, 92);
        this.wzState2_tbInfo.TabIndex = 5;
        this.wzState2_tbInfo.Text = resources.GetString("wzState2_tbInfo.Text");
        this.wzState2_tbInfo.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        // 
        // wzState3
        // 
        this.wzState3.BackColor = System.Drawing.Color.Transparent;
        this.wzState3.GetContentControls().Add(this.wzState3_pnlBody);
        this.wzState3.Dock = System.Windows.Forms.DockStyle.Fill;
        this.wzState3.SetBackButtonVisible(false);
        this.wzState3.SetNextButtonVisible(true);
        this.wzState3.SetSelectButtonVisible(true);
        this.wzState3.Location = new System.Drawing.Point(0, 0);
        this.wzState3.Name = "wzState3";
        this.wzState3.SetBackPage(this.wzState4);
        this.wzState3.Padding = new System.Windows.Forms.Padding(10);
        this.wzState3.SetNextPage(this.wzState2);
        this.wzState3.Size = new System.Drawing.Size(795, 456);
        this.wzState3.TabIndex = 3;
        this.wzState3.SetTitle("Chamada de entrada");
        this.wzState3.Visible = false;
        // 
        // wzState3_pnlBody
        // 
        this.wzState3_pnlBody.Controls.Add(this.wzState3_gbLog);
        this.wzState3_pnlBody.Controls.Add(this.wzState3_gbInfo);
        this.wzState3_pnlBody.Dock = System.Windows.Forms.DockStyle.Fill;
        this.wzState3_pnlBody.Location = new System.Drawing.Point(10, 49);
        this.wzState3_pnlBody.Name = "wzState3_pnlBody";
        this.wzState3_pnlBody.Size = new System.Drawing.Size(775, 371);
        this.wzState3_pnlBody.TabIndex = 3;
        // 
        // wzState3_gbLog
        // 
        this.wzState3_gbLog.Controls.Add(this.wzState3_tbLog);
        this.wzState3_gbLog.Dock = System.Windows.Forms.DockStyle.Fill;
        this.wzState3_gbLog.Location = new System.Drawing.Point(0, 87);
        this.wzState3_gbLog.Name = "wzState3_gbLog";
        this.wzState3_gbLog.Size = new System.Drawing.Size(775, 284);
        this.wzState3_gbLog.TabIndex = 3;
        this.wzState3_gbLog.TabStop = false;
        this.wzState3_gbLog.Text = "Registo";
        // 
        // wzState3_tbLog
        // 
        this.wzState3_tbLog.BackColor = System.Drawing.Color.White;
        this.wzState3_tbLog.Dock = System.Windows.Forms.DockStyle.Fill;
        this.wzState3_tbLog.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.wzState3_tbLog.Location = new System.Drawing.Point(3, 16);
        this.wzState3_tbLog.Multiline = true;
        this.wzState3_tbLog.Name = "wzState3_tbLog";
        this.wzState3_tbLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
        this.wzState3_tbLog.Size = new System.Drawing.Size(769, 265);
        this.wzState3_tbLog.TabIndex = 6;
        // 
        // wzState3_gbInfo
        // 
        this.wzState3_gbInfo.Controls.Add(this.wzState3_tbInfo);
        this.wzState3_gbInfo.Dock = System.Windows.Forms.DockStyle.Top;
        this.wzState3_gbInfo.Location = new System.Drawing.Point(0, 0);
        this.wzState3_gbInfo.Name = "wzState3_gbInfo";
        this.wzState3_gbInfo.Size = new System.Drawing.Size(775, 87);
        this.wzState3_gbInfo.TabIndex = 2;
        this.wzState3_gbInfo.TabStop = false;
        this.wzState3_gbInfo.Text = "Informação";
        // 
        // wzState3_tbInfo
        // 
        this.wzState3_tbInfo.BackColor = System.Drawing.Color.FromArgb(234, 243, 255);
        this.wzState3_tbInfo.BorderStyle = System.Windows.Forms.BorderStyle.None;
        this.wzState3_tbInfo.Dock = System.Windows.Forms.DockStyle.Fill;
        this.wzState3_tbInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.wzState3_tbInfo.Location = new System.Drawing.Point(3, 16);
        this.wzState3_tbInfo.Multiline = true;
        this.wzState3_tbInfo.Name = "wzState3_tbInfo";
        this.wzState3_tbInfo.Size = new System.Drawing.Size(769, 68);
        this.wzState3_tbInfo.TabIndex = 6;
        this.wzState3_tbInfo.Text = resources.GetString("wzState3_tbInfo.Text");
        this.wzState3_tbInfo.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        // 
        // wzState4
        // 
        this.wzState4.BackColor = System.Drawing.Color.Transparent;
        this.wzState4.GetContentControls().Add(this.wzState4_pnlBody);
        this.wzState4.Dock = System.Windows.Forms.DockStyle.Fill;
        this.wzState4.SetBackButtonVisible(false);
        this.wzState4.SetNextButtonVisible(true);
        this.wzState4.SetSelectButtonVisible(true);
        this.wzState4.Location = new System.Drawing.Point(0, 0);
        this.wzState4.Name = "wzState4";
        this.wzState4.SetBackPage(this.wzState5);
        this.wzState4.Padding = new System.Windows.Forms.Padding(10);
        this.wzState4.SetNextPage(this.wzState3);
        this.wzState4.Size = new System.Drawing.Size(795, 456);
        this.wzState4.TabIndex = 4;
        this.wzState4.SetTitle("Chamada de saída");
        this.wzState4.Visible = false;
        // 
        // wzState4_pnlBody
        // 
        this.wzState4_pnlBody.Controls.Add(this.wzState4_gbLog);
        this.wzState4_pnlBody.Controls.Add(this.wzState4_gbInfo);
        this.wzState4_pnlBody.Dock = System.Windows.Forms.DockStyle.Fill;
        this.wzState4_pnlBody.Location = new System.Drawing.Point(10, 49);
        this.wzState4_pnlBody.Name = "wzState4_pnlBody";
        this.wzState4_pnlBody.Padding = new System.Windows.Forms.Padding(0, 41, 0, 0);
        this.wzState4_pnlBody.Size = new System.Drawing.Size(775, 371);
        this.wzState4_pnlBody.TabIndex = 5;
        // 
        // wzState4_gbLog
        // 
        this.wzState4_gbLog.Controls.Add(this.wzState4_tbLog);
        this.wzState4_gbLog.Dock = System.Windows.Forms.DockStyle.Fill;
        this.wzState4_gbLog.Location = new System.Drawing.Point(0, 188);
        this.wzState4_gbLog.Name = "wzState4_gbLog";
        this.wzState4_gbLog.Size = new System.Drawing.Size(775, 183);
        this.wzState4_gbLog.TabIndex = 9;
        this.wzState4_gbLog.TabStop = false;
        this.wzState4_gbLog.Text = "Registo";
        // 
        // wzState4_tbLog
        // 
        this.wzState4_tbLog.BackColor = System.Drawing.Color.White;
        this.wzState4_tbLog.Dock = System.Windows.Forms.DockStyle.Fill;
        this.wzState4_tbLog.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.wzState4_tbLog.Location = new System.Drawing.Point(3, 16);
        this.wzState4_tbLog.Multiline = true;
        this.wzState4_tbLog.Name = "wzState4_tbLog";
        this.wzState4_tbLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
        this.wzState4_tbLog.Size = new System.Drawing.Size(769, 164);
        this.wzState4_tbLog.TabIndex = 7;
        // 
        // wzState4_gbInfo
        // 
        this.wzState4_gbInfo.Controls.Add(this.wzState4_tbInfo);
        this.wzState4_gbInfo.Controls.Add(this.wzState4_pnlCall);
        this.wzState4_gbInfo.Dock = System.Windows.Forms.DockStyle.Top;
        this.wzState4_gbInfo.Location = new System.Drawing.Point(0, 41);
        this.wzState4_gbInfo.Name = "wzState4_gbInfo";
        this.wzState4_gbInfo.Size = new System.Drawing.Size(775, 147);
        this.wzState4_gbInfo.TabIndex = 8;
        this.wzState4_gbInfo.TabStop = false;
        this.wzState4_gbInfo.Text = "Informação";
        // 
        // wzState4_tbInfo
        // 
        this.wzState4_tbInfo.BackColor = System.Drawing.Color.FromArgb(234, 243, 255);
        this.wzState4_tbInfo.BorderStyle = System.Windows.Forms.BorderStyle.None;
        this.wzState4_tbInfo.Dock = System.Windows.Forms.DockStyle.Fill;
        this.wzState4_tbInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.wzState4_tbInfo.Location = new System.Drawing.Point(3, 16);
        this.wzState4_tbInfo.Multiline = true;
        this.wzState4_tbInfo.Name = "wzState4_tbInfo";
        this.wzState4_tbInfo.Size = new System.Drawing.Size(769, 91);
        this.wzState4_tbInfo.TabIndex = 6;
        this.wzState4_tbInfo.Text = resources.GetString("wzState4_tbInfo.Text");
        this.wzState4_tbInfo.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
        // 
        // wzState4_pnlCall
        // 
        this.wzState4_pnlCall.Controls.Add(this.bRstOutCallGo);
        this.wzState4_pnlCall.Controls.Add(this.tbOutCallNumber);
        this.wzState4_pnlCall.Controls.Add(this.lblOutCallNumber);
        this.wzState4_pnlCall.Dock = System.Windows.Forms.DockStyle.Bottom;
        this.wzState4_pnlCall.Location = new System.Drawing.Point(3, 107);
        this.wzState4_pnlCall.Name = "wzState4_pnlCall";
        this.wzState4_pnlCall.Size = new System.Drawing.Size(769, 37);
        this.wzState4_pnlCall.TabIndex = 0;
        // 
        // bRstOutCallGo
        // 
        this.bRstOutCallGo.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("bRstOutCallGo.BackgroundImage")));
        this.bRstOutCallGo.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        this.bRstOutCallGo.Location = new System.Drawing.Point(614, 7);
        this.bRstOutCallGo.Name = "bRstOutCallGo";
        this.bRstOutCallGo.Size = new System.Drawing.Size(84, 22);
        this.bRstOutCallGo.TabIndex = 4;
        this.bRstOutCallGo.Text = "Ligar";
        this.bRstOutCallGo.UseVisualStyleBackColor = true;
        this.bRstOutCallGo.Click += new System.EventHandler(this.bRstOutCallGo_Click);
        // 
        // tbOutCallNumber
        // 
        this.tbOutCallNumber.Location = new System.Drawing.Point(194, 9);
        this.tbOutCallNumber.Name = "tbOutCallNumber";
        this.tbOutCallNumber.Size = new System.Drawing.Size(414, 20);
        this.tbOutCallNumber.TabIndex = 3;
        // 
        // lblOutCallNumber
        // 
        this.lblOutCallNumber.AutoSize = true;
        this.lblOutCallNumber.Location = new System.Drawing.Point(14, 12);
        this.lblOutCallNumber.Name = "lblOutCallNumber";
        this.lblOutCallNumber.Size = new System.Drawing.Size(174, 13);
        this.lblOutCallNumber.TabIndex = 2;
        this.lblOutCallNumber.Text = "Número de telefone a marcar:";
        // 
        // wzState5
        // 
        this.wzState5.BackColor = System.Drawing.Color.Transparent;
        this.wzState5.GetContentControls().Add(this.wzState5_pnlBody);
        this.wzState5.Dock = System.Windows.Forms.DockStyle.Fill;
        this.wzState5.SetBackButtonVisible(false);
        this.wzState5.SetNextButtonVisible(true);
        this.wzState5.SetSelectButtonVisible(false);
        this.wzState5.Location = new System.Drawing.Point(0, 0);
        this.wzState5.Name = "wzState5";
        this.wzState5.SetBackPage(null);
        this.wzState5.Padding = new System.Windows.Forms.Padding(10);
        this.wzState5.SetNextPage(this.wzState4);
        this.wzState5.Size = new System.Drawing.Size(795, 456);
        this.wzState5.TabIndex = 6;
        this.wzState5.SetTitle("Resumo");
        this.wzState5.Visible = false;
        // 
        // wzState5_pnlBody
        // 
        this.wzState5_pnlBody.Controls.Add(this.connWzSummary);
        this.wzState5_pnlBody.Controls.Add(this.wzState5_pnlHelp);
        this.wzState5_pnlBody.Dock = System.Windows.Forms.DockStyle.Fill;
        this.wzState5_pnlBody.Location = new System.Drawing.Point(10, 49);
        this.wzState5_pnlBody.Name = "wzState5_pnlBody";
        this.wzState5_pnlBody.Padding = new System.Windows.Forms.Padding(40, 80, 40, 40);
        this.wzState5_pnlBody.Size = new System.Drawing.Size(775, 371);
        this.wzState5_pnlBody.TabIndex = 4;
        // 
        // connWzSummary
        // 
        this.connWzSummary.BackColor = System.Drawing.Color.Transparent;
        this.connWzSummary.Controls.Add(this.tbCopyText);
        this.connWzSummary.Dock = System.Windows.Forms.DockStyle.Fill;
        this.connWzSummary.Location = new System.Drawing.Point(40, 80);
        this.connWzSummary.Name = "connWzSummary";
        this.connWzSummary.Size = new System.Drawing.Size(695, 208);
        this.connWzSummary.TabIndex = 4;
        // 
        // tbCopyText
        // 
        this.tbCopyText.Dock = System.Windows.Forms.DockStyle.Bottom;
        this.tbCopyText.Location = new System.Drawing.Point(0, 145);
        this.tbCopyText.Multiline = true;
        this.tbCopyText.Name = "tbCopyText";
        this.tbCopyText.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
        this.tbCopyText.Size = new System.Drawing.Size(695, 63);
        this.tbCopyText.TabIndex = 1;
        this.tbCopyText.Visible = false;
        // 
        // wzState5_pnlHelp
        // 
        this.wzState5_pnlHelp.Controls.Add(this.lblHelp);
        this.wzState5_pnlHelp.Controls.Add(this.wzState5_pnlHelpButton);
        this.wzState5_pnlHelp.Dock = System.Windows.Forms.DockStyle.Bottom;
        this.wzState5_pnlHelp.Location = new System.Drawing.Point(40, 288);
        this.wzState5_pnlHelp.Name = "wzState5_pnlHelp";
        this.wzState5_pnlHelp.Size = new System.Drawing.Size(695, 43);
        this.wzState5_pnlHelp.TabIndex = 3;
        // 
        // lblHelp
        // 
        this.lblHelp.Dock = System.Windows.Forms.DockStyle.Right;
        this.lblHelp.Location = new System.Drawing.Point(271, 0);
        this.lblHelp.Name = "lblHelp";
        this.lblHelp.Size = new System.Drawing.Size(332, 43);
        this.lblHelp.TabIndex = 3;
        this.lblHelp.Text = "Envie o relatório do teste para o suporte técnico:";
        this.lblHelp.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // wzState5_pnlHelpButton
        // 
        this.wzState5_pnlHelpButton.Controls.Add(this.bHelp_Next);
        this.wzState5_pnlHelpButton.Dock = System.Windows.Forms.DockStyle.Right;
        this.wzState5_pnlHelpButton.Location = new System.Drawing.Point(603, 0);
        this.wzState5_pnlHelpButton.Name = "wzState5_pnlHelpButton";
        this.wzState5_pnlHelpButton.Padding = new System.Windows.Forms.Padding(4, 10, 4, 9);
        this.wzState5_pnlHelpButton.Size = new System.Drawing.Size(92, 43);
        this.wzState5_pnlHelpButton.TabIndex = 2;
        // 
        // bHelp_Next
        // 
        this.bHelp_Next.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("bHelp_Next.BackgroundImage")));
        this.bHelp_Next.Dock = System.Windows.Forms.DockStyle.Left;
        this.bHelp_Next.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        this.bHelp_Next.Location = new System.Drawing.Point(4, 10);
        this.bHelp_Next.Name = "bHelp_Next";
        this.bHelp_Next.Size = new System.Drawing.Size(84, 24);
        this.bHelp_Next.TabIndex = 1;
        this.bHelp_Next.Text = "Enviar";
        this.bHelp_Next.UseVisualStyleBackColor = true;
        this.bHelp_Next.Click += new System.EventHandler(this.bHelp_Next_Click);
        // 
        // pnlHeader
        // 
        this.pnlHeader.BackColor = System.Drawing.Color.White;
        this.pnlHeader.Controls.Add(this.pnlTitle);
        this.pnlHeader.Controls.Add(this.pnlLogo);
        this.pnlHeader.Dock = System.Windows.Forms.DockStyle.Top;
        this.pnlHeader.SetEndColor(System.Drawing.Color.White);
        this.pnlHeader.SetStartColor(System.Drawing.Color.White);
        this.pnlHeader.Location = new System.Drawing.Point(0, 0);
        this.pnlHeader.Name = "pnlHeader";
        this.pnlHeader.Size = new System.Drawing.Size(817, 51);
        this.pnlHeader.TabIndex = 0;
        // 
        // pnlTitle
        // 
        this.pnlTitle.Controls.Add(this.lblTitle);
        this.pnlTitle.Dock = System.Windows.Forms.DockStyle.Fill;
        this.pnlTitle.SetEndColor(System.Drawing.Color.White);
        this.pnlTitle.SetStartColor(System.Drawing.Color.FromArgb(102, 147, 207));
        this.pnlTitle.Location = new System.Drawing.Point(0, 0);
        this.pnlTitle.Name = "pnlTitle";
        this.pnlTitle.Size = new System.Drawing.Size(588, 51);
        this.pnlTitle.TabIndex = 4;
        // 
        // lblTitle
        // 
        this.lblTitle.AutoSize = true;
        this.lblTitle.BackColor = System.Drawing.Color.Transparent;
        this.lblTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.lblTitle.ForeColor = System.Drawing.Color.White;
        this.lblTitle.Location = new System.Drawing.Point(15, 9);
        this.lblTitle.Name = "lblTitle";
        this.lblTitle.Size = new System.Drawing.Size(170, 29);
        this.lblTitle.TabIndex = 1;
        this.lblTitle.Text = "Teste de linha";
        // 
        // pnlLogo
        // 
        this.pnlLogo.Controls.Add(this.pbLogo);
        this.pnlLogo.Dock = System.Windows.Forms.DockStyle.Right;
        this.pnlLogo.Location = new System.Drawing.Point(588, 0);
        this.pnlLogo.Name = "pnlLogo";
        this.pnlLogo.Padding = new System.Windows.Forms.Padding(1);
        this.pnlLogo.Size = new System.Drawing.Size(229, 51);
        this.pnlLogo.TabIndex = 3;
        // 
        // pbLogo
        // 
        this.pbLogo.Dock = System.Windows.Forms.DockStyle.Fill;
        this.pbLogo.Image = ((System.Drawing.Image)(resources.GetObject("pbLogo.Image")));
        this.pbLogo.Location = new System.Drawing.Point(1, 1);
        this.pbLogo.Name = "pbLogo";
        this.pbLogo.Size = new System.Drawing.Size(227, 49);
        this.pbLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
        this.pbLogo.TabIndex = 2;
        this.pbLogo.TabStop = false;
        // 
        // MainForm
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(817, 574);
        this.Controls.Add(this.pnlContent);
        this.Controls.Add(this.pnlSeparatorBlue);
        this.Controls.Add(this.pnlSeparatorWhite);
        this.Controls.Add(this.bottomPanel_perm);
        this.Controls.Add(this.pnlHeader);
        this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
        this.Name = "MainForm";
        this.Text = "Teste de linha";
        this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
        this.bottomPanel_perm.ResumeLayout(false);
        this.pnlFinish.ResumeLayout(false);
        this.pnlContent.ResumeLayout(false);
        this.pnlBorder.ResumeLayout(false);
        this.pnlWizard.ResumeLayout(false);
        this.wzState1.ResumeLayout(false);
        this.wzState1_pnlBody.ResumeLayout(false);
        this.wzState1_pnlBody.PerformLayout();
        this.wzState2.ResumeLayout(false);
        this.wzState2_pnlBody.ResumeLayout(false);
        this.wzState2_pnlLines.ResumeLayout(false);
        this.wzState2_gbLog.ResumeLayout(false);
        this.wzState2_gbLog.PerformLayout();
        this.wzState2_gbLines.ResumeLayout(false);
        this.wzState2_pnlButtons.ResumeLayout(false);
        this.wzState2_gbInfo.ResumeLayout(false);
        this.wzState2_gbInfo.PerformLayout();
        this.wzState3.ResumeLayout(false);
        this.wzState3_pnlBody.ResumeLayout(false);
        this.wzState3_gbLog.ResumeLayout(false);
        this.wzState3_gbLog.PerformLayout();
        this.wzState3_gbInfo.ResumeLayout(false);
        this.wzState3_gbInfo.PerformLayout();
        this.wzState4.ResumeLayout(false);
        this.wzState4_pnlBody.ResumeLayout(false);
        this.wzState4_gbLog.ResumeLayout(false);
        this.wzState4_gbLog.PerformLayout();
        this.wzState4_gbInfo.ResumeLayout(false);
        this.wzState4_gbInfo.PerformLayout();
        this.wzState4_pnlCall.ResumeLayout(false);
        this.wzState4_pnlCall.PerformLayout();
        this.wzState5.ResumeLayout(false);
        this.wzState5_pnlBody.ResumeLayout(false);
        this.connWzSummary.ResumeLayout(false);
        this.connWzSummary.PerformLayout();
        this.wzState5_pnlHelp.ResumeLayout(false);
        this.wzState5_pnlHelpButton.ResumeLayout(false);
        this.pnlHeader.ResumeLayout(false);
        this.pnlTitle.ResumeLayout(false);
        this.pnlTitle.PerformLayout();
        this.pnlLogo.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.pbLogo)).EndInit();
        this.ResumeLayout(false);
    }

    #endregion
}

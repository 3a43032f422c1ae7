/*
 * Supplies a wizard page control and static helpers for reading the assembly's resources. Each
 * WizardControl is one page with a title bar, a content panel and a footer of three buttons. Pages
 * are linked through SetNextPage and SetBackPage. A button click first asks the validation
 * handlers, then hides the current page, shows the linked page in the same docked place, and
 * afterwards raises the navigated handlers. Handler lists live in delegate fields that are updated
 * with compare-and-swap loops. Resources2 reads strings, images and icons from a named resource
 * set and finds embedded icon streams by a case-insensitive name match.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;


/// <summary>
/// The ParentControlDesigner attribute lets the forms designer drop child controls straight onto a
/// page at design time.
/// </summary>
[DesignerAttribute("System.Windows.Forms.Design.ParentControlDesigner, System.Design", typeof(System.ComponentModel.Design.IDesigner))]
public sealed class WizardControl : System.Windows.Forms.UserControl
{
    /// <summary>
    /// A handler returns false to cancel the move, and sets page to choose the target; leaving page
    /// null makes setpButton_Click fall back to the back page.
    /// </summary>
    public delegate bool NavigatingHandler(WizardControl sender, out WizardControl page);
    /// <summary>
    /// A handler returns false to keep the wizard on the current page.
    /// </summary>
    public delegate bool CanNavigateHandler(WizardControl sender);
    public delegate void NavigatedHandler(WizardControl sender, WizardControl page);

    /// <summary>
    /// Stays true while InitializeComponent adds the built-in panels, so OnControlAdded leaves
    /// their z-order alone; it is cleared once the constructor finishes.
    /// </summary>
    private bool initializing = true;
    /// <summary>
    /// These flags hold the requested visibility, because a Button's Visible getter also reads
    /// false whenever its parent is hidden, as it is for every page not on screen.
    /// </summary>
    private bool nextButtonVisible = true;
    private bool backButtonVisible = true;
    private bool selectButtonVisible = true;

    public WizardControl()
    {
        this.InitializeComponent();
        this.initializing = false;
    }

    private WizardControl.CanNavigateHandler backValidating;
    /// <summary>
    /// The lock-free loop reads the field, builds a combined delegate and swaps it in only if the
    /// field still holds the value read. If another thread changed the field in between,
    /// CompareExchange returns the newer value and the loop retries from it.
    /// </summary>
    public void AddBackValidating(WizardControl.CanNavigateHandler handler)
    {
        WizardControl.CanNavigateHandler expected;
        WizardControl.CanNavigateHandler current = this.backValidating;
        do
        {
            expected = current;
            WizardControl.CanNavigateHandler combined = (WizardControl.CanNavigateHandler)System.Delegate.Combine(expected, handler);
            current = System.Threading.Interlocked.CompareExchange<WizardControl.CanNavigateHandler>(ref this.backValidating, combined, expected);
        }
        while ((object)current != expected);
    }
    /// <summary>
    /// Removing a handler that is not subscribed leaves the list unchanged, and removing the last
    /// one leaves the field null, which the click handlers test before invoking.
    /// </summary>
    public void RemoveBackValidating(WizardControl.CanNavigateHandler handler)
    {
        WizardControl.CanNavigateHandler expected;
        WizardControl.CanNavigateHandler current = this.backValidating;
        do
        {
            expected = current;
            WizardControl.CanNavigateHandler remaining = (WizardControl.CanNavigateHandler)System.Delegate.Remove(expected, handler);
            current = System.Threading.Interlocked.CompareExchange<WizardControl.CanNavigateHandler>(ref this.backValidating, remaining, expected);
        }
        while ((object)current != expected);
    }

    private WizardControl.CanNavigateHandler nextValidating;
    public void AddNextValidating(WizardControl.CanNavigateHandler handler)
    {
        WizardControl.CanNavigateHandler expected;
        WizardControl.CanNavigateHandler current = this.nextValidating;
        do
        {
            expected = current;
            WizardControl.CanNavigateHandler combined = (WizardControl.CanNavigateHandler)System.Delegate.Combine(expected, handler);
            current = System.Threading.Interlocked.CompareExchange<WizardControl.CanNavigateHandler>(ref this.nextValidating, combined, expected);
        }
        while ((object)current != expected);
    }
    public void RemoveNextValidating(WizardControl.CanNavigateHandler handler)
    {
        WizardControl.CanNavigateHandler expected;
        WizardControl.CanNavigateHandler current = this.nextValidating;
        do
        {
            expected = current;
            WizardControl.CanNavigateHandler remaining = (WizardControl.CanNavigateHandler)System.Delegate.Remove(expected, handler);
            current = System.Threading.Interlocked.CompareExchange<WizardControl.CanNavigateHandler>(ref this.nextValidating, remaining, expected);
        }
        while ((object)current != expected);
    }

    private WizardControl.NavigatingHandler selecting;
    public void AddSelecting(WizardControl.NavigatingHandler handler)
    {
        WizardControl.NavigatingHandler expected;
        WizardControl.NavigatingHandler current = this.selecting;
        do
        {
            expected = current;
            WizardControl.NavigatingHandler combined = (WizardControl.NavigatingHandler)System.Delegate.Combine(expected, handler);
            current = System.Threading.Interlocked.CompareExchange<WizardControl.NavigatingHandler>(ref this.selecting, combined, expected);
        }
        while ((object)current != expected);
    }
    public void RemoveSelecting(WizardControl.NavigatingHandler handler)
    {
        WizardControl.NavigatingHandler expected;
        WizardControl.NavigatingHandler current = this.selecting;
        do
        {
            expected = current;
            WizardControl.NavigatingHandler remaining = (WizardControl.NavigatingHandler)System.Delegate.Remove(expected, handler);
            current = System.Threading.Interlocked.CompareExchange<WizardControl.NavigatingHandler>(ref this.selecting, remaining, expected);
        }
        while ((object)current != expected);
    }

    private WizardControl.NavigatedHandler backNavigated;
    public void AddBackNavigated(WizardControl.NavigatedHandler handler)
    {
        WizardControl.NavigatedHandler expected;
        WizardControl.NavigatedHandler current = this.backNavigated;
        do
        {
            expected = current;
            WizardControl.NavigatedHandler combined = (WizardControl.NavigatedHandler)System.Delegate.Combine(expected, handler);
            current = System.Threading.Interlocked.CompareExchange<WizardControl.NavigatedHandler>(ref this.backNavigated, combined, expected);
        }
        while ((object)current != expected);
    }
    public void RemoveBackNavigated(WizardControl.NavigatedHandler handler)
    {
        WizardControl.NavigatedHandler expected;
        WizardControl.NavigatedHandler current = this.backNavigated;
        do
        {
            expected = current;
            WizardControl.NavigatedHandler remaining = (WizardControl.NavigatedHandler)System.Delegate.Remove(expected, handler);
            current = System.Threading.Interlocked.CompareExchange<WizardControl.NavigatedHandler>(ref this.backNavigated, remaining, expected);
        }
        while ((object)current != expected);
    }

    private WizardControl.NavigatedHandler nextNavigated;
    public void AddNextNavigated(WizardControl.NavigatedHandler handler)
    {
        WizardControl.NavigatedHandler expected;
        WizardControl.NavigatedHandler current = this.nextNavigated;
        do
        {
            expected = current;
            WizardControl.NavigatedHandler combined = (WizardControl.NavigatedHandler)System.Delegate.Combine(expected, handler);
            current = System.Threading.Interlocked.CompareExchange<WizardControl.NavigatedHandler>(ref this.nextNavigated, combined, expected);
        }
        while ((object)current != expected);
    }
    public void RemoveNextNavigated(WizardControl.NavigatedHandler handler)
    {
        WizardControl.NavigatedHandler expected;
        WizardControl.NavigatedHandler current = this.nextNavigated;
        do
        {
            expected = current;
            WizardControl.NavigatedHandler remaining = (WizardControl.NavigatedHandler)System.Delegate.Remove(expected, handler);
            current = System.Threading.Interlocked.CompareExchange<WizardControl.NavigatedHandler>(ref this.nextNavigated, remaining, expected);
        }
        while ((object)current != expected);
    }

    private WizardControl.NavigatedHandler pageChanged;
    public void AddPageChanged(WizardControl.NavigatedHandler handler)
    {
        WizardControl.NavigatedHandler expected;
        WizardControl.NavigatedHandler current = this.pageChanged;
        do
        {
            expected = current;
            WizardControl.NavigatedHandler combined = (WizardControl.NavigatedHandler)System.Delegate.Combine(expected, handler);
            current = System.Threading.Interlocked.CompareExchange<WizardControl.NavigatedHandler>(ref this.pageChanged, combined, expected);
        }
        while ((object)current != expected);
    }
    public void RemovePageChanged(WizardControl.NavigatedHandler handler)
    {
        WizardControl.NavigatedHandler expected;
        WizardControl.NavigatedHandler current = this.pageChanged;
        do
        {
            expected = current;
            WizardControl.NavigatedHandler remaining = (WizardControl.NavigatedHandler)System.Delegate.Remove(expected, handler);
            current = System.Threading.Interlocked.CompareExchange<WizardControl.NavigatedHandler>(ref this.pageChanged, remaining, expected);
        }
        while ((object)current != expected);
    }

    /// <summary>
    /// When nextPage is null, a prevStepButton click still runs the validation handlers but does
    /// not move.
    /// </summary>
    private WizardControl nextPage;
    public WizardControl GetNextPage()
    {
        return this.nextPage;
    }
    public void SetNextPage(WizardControl page)
    {
        this.nextPage = page;
    }
    private WizardControl backPage;
    public WizardControl GetBackPage()
    {
        return this.backPage;
    }
    public void SetBackPage(WizardControl page)
    {
        this.backPage = page;
    }

    protected override void OnControlRemoved(ControlEventArgs e)
    {
        base.OnControlRemoved(e);
    }
    /// <summary>
    /// Page content belongs in this panel, not on the page itself, so it sits between the title bar
    /// and the footer.
    /// </summary>
    public Control.ControlCollection GetContentControls()
    {
        return this.pageDataPanel.Controls;
    }
    /// <summary>
    /// A child added after construction is brought to the front, so it docks last and takes the space left by
    /// the top and bottom panels.
    /// </summary>
    protected override void OnControlAdded(ControlEventArgs e)
    {
        base.OnControlAdded(e);
        if (!this.initializing) e.Control.BringToFront();
    }

    public string GetTitle()
    {
        return this.pageNamelabel.Text;
    }
    public void SetTitle(string title)
    {
        this.pageNamelabel.Text = title;
    }

    public bool GetBackButtonVisible()
    {
        return this.backButtonVisible;
    }
    /// <summary>
    /// The flag is stored as well as applied, so the getter reports the requested value even while
    /// the page is hidden.
    /// </summary>
    public void SetBackButtonVisible(bool visible)
    {
        this.backButtonVisible = visible;
        this.setLastButton.Visible = this.backButtonVisible;
    }

    public bool GetSelectButtonVisible()
    {
        return this.selectButtonVisible;
    }
    public void SetSelectButtonVisible(bool visible)
    {
        this.selectButtonVisible = visible;
        this.setpButton.Visible = visible;
    }

    public bool GetNextButtonVisible()
    {
        return this.nextButtonVisible;
    }
    public void SetNextButtonVisible(bool visible)
    {
        this.nextButtonVisible = visible;
        this.prevStepButton.Visible = this.nextButtonVisible;
    }

    /// <summary>
    /// Moves to nextPage once every validation step allows it.
    /// </summary>
    private void prevStepButton_Click(object sender, System.EventArgs e)
    {
        // For a multicast delegate, Invoke returns only the last handler's result, so earlier
        // handlers cannot block the move alone.
        if ((this.nextValidating != null) && !this.nextValidating.Invoke(this)) return;
        if (this.nextPage != null)
        {
            this.Visible = false;
            // Copying Dock makes the target fill the same area, and BringToFront then puts it on
            // top of its siblings in the shared parent.
            this.nextPage.Dock = this.Dock;
            this.nextPage.Visible = true;
            this.nextPage.BringToFront();
            // Navigated handlers run after the switch, so the target page is already visible when
            // they are called.
            if (nextNavigated != null) nextNavigated(this, this.nextPage);
        }
    }

    /// <summary>
    /// Mirrors prevStepButton_Click, but uses backValidating, backPage and backNavigated.
    /// </summary>
    private void setLastButton_Click(object sender, System.EventArgs e)
    {
        if ((this.backValidating != null) && !this.backValidating.Invoke(this)) return;
        if (this.backPage != null)
        {
            this.Visible = false;
            this.backPage.Dock = this.Dock;
            this.backPage.Visible = true;
            this.backPage.BringToFront();
            if (backNavigated != null) backNavigated(this, this.backPage);
        }
    }

    /// <summary>
    /// Picks the target through the selecting handlers, with backPage as the default.
    /// </summary>
    private void setpButton_Click(object sender, System.EventArgs e)
    {
        WizardControl fp = this.backPage;
        // The out argument overwrites fp; with several handlers, the last one's value and return
        // decide. For example, a handler returning true with page set to null leaves fp null.
        if ((this.selecting != null) && (!this.selecting.Invoke(this, out fp))) return;
        // That null choice is then replaced by backPage, so the move goes to backPage, and nothing
        // happens only if backPage is also null.
        if (fp == null) fp = this.backPage;
        if (fp != null)
        {
            this.Visible = false;
            fp.Dock = this.Dock;
            fp.Visible = true;
            fp.BringToFront();
            // The page that was actually chosen is reported through the backNavigated handlers.
            if (backNavigated != null) backNavigated(this, fp);
        }
    }

    /// <summary>
    /// Disposes the components container when it is set, then lets the base class dispose the child
    /// controls.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (this.components != null))
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the fixed layout: topPanel docked to the top holds the title label and a one-pixel
    /// line, footPanel docked to the bottom holds the three buttons, and pageDataPanel fills the
    /// rest. Its bottom padding of 26 matches the footer height.
    /// </summary>
    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizardControl));
        this.topPanel = new System.Windows.Forms.Panel();
        this.topHLine = new System.Windows.Forms.Panel();
        this.pageNamelabel = new System.Windows.Forms.Label();
        this.footPanel = new System.Windows.Forms.Panel();
        this.setLastButton = new System.Windows.Forms.Button();
        this.setpButton = new System.Windows.Forms.Button();
        this.prevStepButton = new System.Windows.Forms.Button();
        this.pageDataPanel = new System.Windows.Forms.Panel();
        this.topPanel.SuspendLayout();
        this.footPanel.SuspendLayout();
        this.SuspendLayout();
        // 
        // topPanel
        // 
        this.topPanel.Controls.Add(this.topHLine);
        this.topPanel.Controls.Add(this.pageNamelabel);
        this.topPanel.Dock = System.Windows.Forms.DockStyle.Top;
        this.topPanel.Location = new System.Drawing.Point(10, 10);
        this.topPanel.Name = "topPanel";
        this.topPanel.Padding = new System.Windows.Forms.Padding(0, 8, 0, 0);
        this.topPanel.Size = new System.Drawing.Size(674, 39);
        this.topPanel.TabIndex = 0;
        // 
        // topHLine
        // 
        this.topHLine.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(102)))), ((int)(((byte)(153)))), ((int)(((byte)(204)))));
        this.topHLine.Dock = System.Windows.Forms.DockStyle.Bottom;
        this.topHLine.Location = new System.Drawing.Point(0, 38);
        this.topHLine.Name = "topHLine";
        this.topHLine.Size = new System.Drawing.Size(674, 1);
        this.topHLine.TabIndex = 1;
        // 
        // pageNamelabel
        // 
        this.pageNamelabel.Dock = System.Windows.Forms.DockStyle.Fill;
        this.pageNamelabel.Font = new System.Drawing.Font("Cambria", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.pageNamelabel.Location = new System.Drawing.Point(0, 8);
        this.pageNamelabel.Name = "pageNamelabel";
        this.pageNamelabel.Size = new System.Drawing.Size(674, 31);
        this.pageNamelabel.TabIndex = 0;
        this.pageNamelabel.Text = "PageText";
        // 
        // footPanel
        // 
        this.footPanel.Controls.Add(this.setLastButton);
        this.footPanel.Controls.Add(this.setpButton);
        this.footPanel.Controls.Add(this.prevStepButton);
        this.footPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
        this.footPanel.Location = new System.Drawing.Point(10, 511);
        this.footPanel.Name = "footPanel";
        this.footPanel.Padding = new System.Windows.Forms.Padding(6, 2, 6, 2);
        this.footPanel.Size = new System.Drawing.Size(674, 26);
        this.footPanel.TabIndex = 1;
        // 
        // setLastButton
        // 
        this.setLastButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("setLastButton.BackgroundImage")));
        this.setLastButton.Dock = System.Windows.Forms.DockStyle.Right;
        this.setLastButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        this.setLastButton.Location = new System.Drawing.Point(500, 2);
        this.setLastButton.Name = "setLastButton";
        this.setLastButton.Size = new System.Drawing.Size(84, 22);
        this.setLastButton.TabIndex = 1;
        this.setLastButton.Text = "完成(&E)";
        this.setLastButton.UseVisualStyleBackColor = true;
        this.setLastButton.Click += new System.EventHandler(this.setLastButton_Click);
        // 
        // setpButton
        // 
        this.setpButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("setpButton.BackgroundImage")));
        this.setpButton.Dock = System.Windows.Forms.DockStyle.Right;
        this.setpButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        this.setpButton.Location = new System.Drawing.Point(584, 2);
        this.setpButton.Name = "setpButton";
        this.setpButton.Size = new System.Drawing.Size(84, 22);
        this.setpButton.TabIndex = 2;
        this.setpButton.Text = "下一步(&N)";
        this.setpButton.UseVisualStyleBackColor = true;
        this.setpButton.Click += new System.EventHandler(this.setpButton_Click);
        // 
        // prevStepButton
        // 
        this.prevStepButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("prevStepButton.BackgroundImage")));
        this.prevStepButton.Dock = System.Windows.Forms.DockStyle.Left;
        this.prevStepButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        this.prevStepButton.Location = new System.Drawing.Point(6, 2);
        this.prevStepButton.Name = "prevStepButton";
        this.prevStepButton.Size = new System.Drawing.Size(84, 22);
        this.prevStepButton.TabIndex = 0;
        this.prevStepButton.Text = "上一步(&B)";
        this.prevStepButton.UseVisualStyleBackColor = true;
        this.prevStepButton.Click += new System.EventHandler(this.prevStepButton_Click);
        // 
        // pageDataPanel
        // 
        this.pageDataPanel.Dock = System.Windows.Forms.DockStyle.Fill;
        this.pageDataPanel.Location = new System.Drawing.Point(10, 49);
        this.pageDataPanel.Name = "pageDataPanel";
        this.pageDataPanel.Padding = new System.Windows.Forms.Padding(0, 0, 0, 26);
        this.pageDataPanel.Size = new System.Drawing.Size(674, 462);
        this.pageDataPanel.TabIndex = 3;
        // 
        // FormPage
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.BackColor = System.Drawing.Color.Transparent;
        this.Controls.Add(this.pageDataPanel);
        this.Controls.Add(this.footPanel);
        this.Controls.Add(this.topPanel);
        this.Name = "FormPage";
        this.Padding = new System.Windows.Forms.Padding(10);
        this.Size = new System.Drawing.Size(694, 547);
        this.topPanel.ResumeLayout(false);
        this.footPanel.ResumeLayout(false);
        this.ResumeLayout(false);

    }

    /// <summary>
    /// Remains null unless the designer adds components, which is why Dispose checks it.
    /// </summary>
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Panel topPanel;
    private System.Windows.Forms.Panel footPanel;
    private System.Windows.Forms.Label pageNamelabel;
    private System.Windows.Forms.Panel topHLine;
    private System.Windows.Forms.Button prevStepButton;
    private System.Windows.Forms.Button setLastButton;
    private System.Windows.Forms.Panel pageDataPanel;
    private System.Windows.Forms.Button setpButton;
}

/// <summary>
/// Static accessors over the assembly's resources; the instance constructor adds nothing.
/// </summary>
public sealed class Resources2
{
    public Resources2()
    {
    }

    /// <summary>
    /// Built once when the class is first used, for one fixed resource base name in the executing
    /// assembly.
    /// </summary>
    internal static ResourceManager resourceManager = new ResourceManager("ALVORIA.TI.TAPI2CallOut.Framework", Assembly.GetExecutingAssembly());
    /// <summary>
    /// ResourceManager.GetString returns null for a name that is absent from the resource set.
    /// </summary>
    public static string GetString(string name)
    {
        return resourceManager.GetString(name);
    }
    public static Image GetImage(string name)
    {
        // A missing name gives null, while an object that is not an Image throws
        // InvalidCastException at the cast.
        return (Image)resourceManager.GetObject(name);
    }
    public static Icon GetIcon(string name)
    {
        return (Icon)resourceManager.GetObject(name);
    }

    /// <summary>
    /// Returns null when no embedded resource matches; otherwise it builds the icon from the
    /// matching stream.
    /// </summary>
    public static Icon LoadManifestIcon(string iconName)
    {
        string[] strResources = Assembly.GetExecutingAssembly().GetManifestResourceNames();
        bool has = false;
        string resourceName = iconName;
        for (int i = 0; i < strResources.Length; i++)
        {
            // The fixed prefix plus iconName is compared case-insensitively with each name, and
            // the resource's real name is kept so the stream lookup works. For example, an
            // iconName in lower case still finds a resource whose name uses different casing.
            if (strResources[i].ToUpper() == ("ALVORIA.TI.TAPI2CallOut.pug."+iconName).ToUpper())
            {
                has = true;
                resourceName = strResources[i];
                break;
            }
        }
        if (!has) return null;
        // Asking for 16 by 16 makes Icon pick the image in the file that is closest to that size.
        Icon setIcon = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName), 16, 16);
        return setIcon;
    }
}

/*
 * Builds a hidden, draggable dialog with a caption, a text label and a Close button that hides it
 * again, then registers its window with MGUISystem as the message box window.
 */
using System.Windows.Forms;
using System.Drawing;

using ScriptingSystem;

public class GUI_MessageBox : ScriptingSystem.MGUIDialog
{
    MGUIButton CloseButton;

    public GUI_MessageBox()
    {
        InitializeComponent();

        this.EnableCaption = true;
	    this.Draggable = true;
	    this.EnableMouseInput = true;
	    this.DrawBackground = true;
	    this.Visible = false;
		this.Enabled = true;
		
        MGUISystem.SetMessageBoxWindow(this.Window);
    }

    private void InitializeComponent()
    {
        this.CloseButton = new ScriptingSystem.MGUIButton();
        this.LabelStatic = new ScriptingSystem.MGUIStatic();
        // 
        // CloseButton
        // 
        this.CloseButton.ControlID = 400;
        this.CloseButton.Location = new System.Drawing.Point(100, 70);
        this.CloseButton.Size = new System.Drawing.Size(70, 30);
        this.CloseButton.Text = "Close";
		this.CloseButton.OnClick += new ScriptingSystem.SSystem_ControlEvent(this.CloseButton_OnClick);
        // 
        // LabelStatic
        // 
        this.LabelStatic.ControlID = -1;
        this.LabelStatic.Location = new System.Drawing.Point(0, 0);
        this.LabelStatic.Size = new System.Drawing.Size(270, 70);
        this.LabelStatic.Text = "This is a message box.";
        // 
        // GUI_MessageBox
        // 
        this.Controls.Add(this.CloseButton);
        this.Controls.Add(this.LabelStatic);
        this.EnableCaption = true;
        this.EnableMouseInput = true;
        this.Location = new System.Drawing.Point(0, 0);
        this.Size = new System.Drawing.Size(270, 120);
        this.Text = "Message Box Title";

	}

    private MGUIStatic LabelStatic;

	private void CloseButton_OnClick(MGUIControl Control)
	{
		this.Visible = false;
	}
}

/*
 * Builds a window where the user enters a URL and an output folder, picks a download mode, and
 * presses Accept to launch an external command-line downloader. In standard mode it launches wget;
 * in YouTube mode it launches youtube-dl. accept_Click reads the two text boxes and the combo box
 * selection, and QuoteArgument wraps each value as one process argument. The folder button fills
 * the output box. The image buttons swap bitmaps on mouse enter and leave. Every image is loaded
 * from a path relative to the process's current directory.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

class MainForm : Form //mainform inherits form
{
    private Button accept = new Button();
    private Button exit = new Button();
    private Button dialog = new Button();
    private Label url = new Label(); // label url
    private TextBox urltext = new TextBox();
    private ProgressBar progress = new ProgressBar();
    private Label progresstxt = new Label();
    private TextBox outputtext = new TextBox();
    private Label output = new Label(); // label output
    private ComboBox combobox = new ComboBox();
    private FolderBrowserDialog folderdialog = new FolderBrowserDialog(); // picks the folder for file downloads

    public MainForm() {
        Text = "GooeyCL";
        Size = new Size(460,240);
        BackColor = Color.White;
        // The "./Resources/..." paths resolve against the current working directory, so starting
        // the program from another folder makes these Bitmap and Icon constructors throw.
        BackgroundImage = new Bitmap("./Resources/backgrounds/bg5.png");
        Icon = new Icon("./Resources/icon.ico");

        dialog = new Button();
        dialog.Image = new Bitmap("./Resources/sdb1.png");
        // Each image button is sized from its bitmap, so swapping in a hover image of another size
        // would not resize the button.
        dialog.Size = new Size(dialog.Image.Width + 1, dialog.Image.Height + 1);
        dialog.BackColor = Color.Transparent;
        dialog.Click += new EventHandler(dialog_Click);
        dialog.FlatStyle = FlatStyle.Flat;
        dialog.FlatAppearance.BorderSize = 0;
        dialog.FlatAppearance.MouseOverBackColor = Color.Transparent;
        dialog.FlatAppearance.MouseDownBackColor = Color.Transparent;
        dialog.MouseEnter += new EventHandler(dialog_MouseEnter);
        dialog.MouseLeave += new EventHandler(dialog_MouseLeave);
        dialog.Location = new Point(400, 49);

        output = new Label();
        // A transparent background lets the form's background image show through the label.
        output.BackColor = Color.Transparent;
        output.ForeColor = Color.White;
        output.Location = new Point(12, 52);
        output.AutoSize = true;
        output.Text = "Output:";

        outputtext = new TextBox();
        outputtext.Location = new Point(55, 50);
        outputtext.Size = new Size(340, 16);
        outputtext.BackColor = Color.White;
        outputtext.BorderStyle = BorderStyle.FixedSingle;


        urltext = new TextBox();
        urltext.Location = new Point(55, 20);
        urltext.Text = "";
        urltext.Size = new Size(340, 16);
        urltext.BorderStyle= BorderStyle.FixedSingle;

        url = new Label();
        url.BackColor = Color.Transparent;
        url.ForeColor = Color.White;
        url.AutoSize = true;
        // Setting Parent puts this label into the form's Controls, which is why it is missing from
        // the Controls.Add calls below.
        url.Parent = this;
        url.Text = "URL:";
        url.Location = new Point(20, 22);

        accept = new Button();
        accept.Image = new Bitmap("./Resources/rb1.png");
        accept.Size = new Size(accept.Image.Width + 1, accept.Image.Height + 1);
        accept.TabIndex = 1;
        accept.Text = "Accept";
        accept.Location = new Point(350, 146);
        accept.BackColor = Color.Transparent;
        accept.Click += new EventHandler(accept_Click);
        accept.FlatStyle = FlatStyle.Flat;
        accept.FlatAppearance.BorderSize = 0;
        accept.FlatAppearance.MouseOverBackColor = Color.Transparent;
        accept.FlatAppearance.MouseDownBackColor = Color.Transparent;
        accept.MouseEnter += new EventHandler(accept_MouseEnter);
        accept.MouseLeave += new EventHandler(accept_MouseLeave);

        exit = new Button();
        exit.Image = new Bitmap("./Resources/rb1.png");
        exit.Size = new Size(exit.Image.Width + 1, exit.Image.Height + 1);
        exit.TabIndex = 2;
        exit.Text = "Exit";
        exit.Location = new Point(350, 176);
        exit.BackColor = Color.Transparent;
        exit.FlatAppearance.MouseOverBackColor = Color.Transparent;
        exit.FlatAppearance.MouseDownBackColor = Color.Transparent;
        exit.Click += new EventHandler(exit_Click);
        exit.FlatStyle = FlatStyle.Flat;
        exit.FlatAppearance.BorderSize = 0;
        exit.MouseEnter += new EventHandler(exit_MouseEnter);
        exit.MouseLeave += new EventHandler(exit_MouseLeave);

        combobox = new ComboBox();
        combobox.FormattingEnabled = true;
        combobox.Location = new Point(10, 178);
        combobox.Size = new Size(150, 20);
        // Item order matters: accept_Click maps index 0 to wget and index 1 to youtube-dl.
        combobox.Items.Add("Standard download");
        combobox.Items.Add("Youtube download");
        // DropDownList stops free typing, so the selection is one of the two items.
        combobox.DropDownStyle = ComboBoxStyle.DropDownList;
        // Setting index 0 here makes standard download the default.
        combobox.SelectedIndex = 0;
        combobox.FlatStyle = FlatStyle.Flat;

        Controls.Add(accept);
        Controls.Add(exit);
        Controls.Add(urltext);
        Controls.Add(outputtext);
        Controls.Add(output);
        Controls.Add(combobox);
        Controls.Add(dialog);
    }

    private void dialog_Click(object sender, EventArgs e)
    {
        folderdialog = new FolderBrowserDialog();
        DialogResult result = folderdialog.ShowDialog();
        if(result == DialogResult.OK)
        {
            // The trailing directory separator lets the output template be appended directly; on
            // Windows choosing C:\dl gives C:\dl\ and then C:\dl\%(title)s... for the video download.
            outputtext.Text = folderdialog.SelectedPath + Path.DirectorySeparatorChar;
        }
    }

    private void dialog_MouseEnter(object sender, EventArgs e)
    {
        Image old = dialog.Image;
        // The new bitmap is assigned before the old one is disposed, so the button never points at
        // a disposed image; disposing releases the previous bitmap's GDI handle on every hover.
        dialog.Image = new Bitmap("./Resources/sdb2.png");
        old.Dispose();
    }

    private void dialog_MouseLeave(object sender, EventArgs e)
    {
        Image old = dialog.Image;
        dialog.Image = new Bitmap("./Resources/sdb1.png");
        old.Dispose();
    }

    private void accept_MouseEnter(object sender, EventArgs e)
    {
        Image old = accept.Image;
        accept.Image = new Bitmap("./Resources/rb2.png");
        old.Dispose();
        accept.ForeColor = Color.White;
    }

    private void exit_MouseEnter(object sender, EventArgs e)
    {
        Image old = exit.Image;
        exit.Image = new Bitmap("./Resources/rb2.png");
        old.Dispose();
        exit.ForeColor = Color.White;
    }

    private void accept_MouseLeave(object sender, EventArgs e)
    {
        Image old = accept.Image;
        accept.Image = new Bitmap("./Resources/rb1.png");
        old.Dispose();
        accept.ForeColor = Color.Black;
    }

    private void exit_MouseLeave(object sender, EventArgs e)
    {
        Image old = exit.Image;
        exit.Image = new Bitmap("./Resources/rb1.png");
        old.Dispose();
        exit.ForeColor = Color.Black;
    }

    private void exit_Click(object sender, EventArgs e)
    {
        Application.Exit();
    }

    // quotes a single command line argument so it is passed through unchanged
    private static string QuoteArgument(string value)
    {
        if (value == null) value = "";
        StringBuilder sb = new StringBuilder("\"");
        int backslashes = 0;
        // Backslashes are only counted here and written once the next character decides how many
        // are needed. For example, a\"b gives one pending backslash at the quote, so 3 are
        // written, producing "a\\\"b".
        foreach (char ch in value)
        {
            if (ch == '\\')
            {
                backslashes++;
                continue;
            }
            if (ch == '"')
            {
                sb.Append('\\', backslashes * 2 + 1);
                sb.Append('"');
            }
            else
            {
                sb.Append('\\', backslashes);
                sb.Append(ch);
            }
            backslashes = 0;
        }
        // Trailing backslashes are doubled so they don't escape the closing quote. For example,
        // C:\dl\ becomes "C:\dl\\", which parses back to C:\dl\.
        sb.Append('\\', backslashes * 2);
        sb.Append('"');
        return sb.ToString();
    }

    private void accept_Click(object sender, EventArgs e)
    {
        bool notDone = true;
        string outtext = outputtext.Text;
        string inputurl = urltext.Text;
        // Both argument strings are built before the mode is checked. The "--" ends option
        // parsing, so a URL starting with '-' is taken as the URL rather than an option.
        // %(title)s.%(ext)s is youtube-dl's output template, appended straight onto the folder
        // text.
        string youtube_dl_params = " -o " + QuoteArgument(outtext + "%(title)s.%(ext)s") + " -- " + QuoteArgument(inputurl); // youtube dl parameters
        // wget saves into the directory given by --directory-prefix. An empty output box passes an
        // empty quoted prefix.
        string wget_params = "--directory-prefix=" + QuoteArgument(outtext) + " -- " + QuoteArgument(inputurl); // wget parameters
        // Every branch sets notDone to false, so the body runs once per click.
        while(notDone)
        {
            if (combobox.SelectedIndex == 0) // Standard Download
            {
                Process exec_wget = new Process();
                // With shell execute on, the shell starts wget.exe; the youtube-dl branch instead
                // starts the executable directly, with shell execute off.
                exec_wget.StartInfo.UseShellExecute = true;
                exec_wget.StartInfo.FileName = "wget.exe";
                exec_wget.StartInfo.Arguments = wget_params;
                exec_wget.Start();
                // Dispose only frees this Process object's handle. The downloader keeps running
                // and is neither waited for nor checked for errors.
                exec_wget.Dispose();
                notDone = false;
            }
            else if (combobox.SelectedIndex == 1) // Youtube Download
            {
                Process exec_youtube_dl = new Process();
                exec_youtube_dl.StartInfo.UseShellExecute = false;
                exec_youtube_dl.StartInfo.FileName = "youtube-dl.exe";
                exec_youtube_dl.StartInfo.Arguments = youtube_dl_params;
                exec_youtube_dl.Start();
                exec_youtube_dl.Dispose();
                notDone = false;
            }
            else
            {
                // An index outside the two items only ends the loop without starting anything.
                notDone = false;
            }

        }
    }

    /// <summary>
    /// WinForms and the COM-based FolderBrowserDialog require the UI thread to be a single-threaded
    /// apartment.
    /// </summary>
    [STAThread]
    public static void Main()
    {
        MainForm app = new MainForm();  // new instance of form
        // Run blocks and pumps messages until the form closes or Application.Exit is called from
        // the Exit button.
        Application.Run(app);  // runs mainform
    }
}

using System;
using System.IO;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

public class MainFormTests
{
    // Runs the real form as Main does, with the working directory at the exe's folder, and calls
    // whenShown once the window is on screen.
    static void RunShown(Action<MainForm> whenShown)
    {
        Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
        MainForm form = new MainForm();
        form.Shown += (sender, e) => whenShown(form);
        Application.Run(form);
    }

    static Button ButtonNamed(Form form, string text)
    {
        return form.Controls.OfType<Button>().Single(b => b.Text == text);
    }

    static Color Corner(Image image)
    {
        return ((Bitmap)image).GetPixel(0, 0);
    }

    // Raises a mouse event on a control as the pointer would.
    static void Mouse(Control control, string onEvent)
    {
        typeof(Control).GetMethod(onEvent, BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(control, new object[] { EventArgs.Empty });
    }

    [Fact]
    public void WindowOpensHoverSwapsImagesAndExitClosesIt()
    {
        int controls = 0;
        Color hovered = Color.Empty, left = Color.Empty;
        RunShown(form =>
        {
            controls = form.Controls.Count;
            Button accept = ButtonNamed(form, "Accept");
            Mouse(accept, "OnMouseEnter");
            hovered = Corner(accept.Image);
            Mouse(accept, "OnMouseLeave");
            left = Corner(accept.Image);
            ButtonNamed(form, "Exit").PerformClick();
        });
        Assert.Equal(8, controls);
        Assert.Equal(Corner(new Bitmap("Resources/rb2.png")), hovered);
        Assert.Equal(Corner(new Bitmap("Resources/rb1.png")), left);
    }
}

/*
 * Tests that start the real MainForm in its own message loop, act on it from the Shown event, and
 * check the results once the loop returns. The download tests chain three helpers. Serve starts a
 * local HTTP server. Download fills the form's fields, presses Accept, closes the form and then
 * polls the output folder. The last test calls the private QuoteArgument through reflection.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

public class MainFormTests
{
    // Runs the real form as Main does, with the working directory at the exe's folder, and calls
    // whenShown once the window is on screen.
    static void RunShown(Action<MainForm> whenShown)
    {
        // Relative paths, such as Resources/rb1.png in the asserts below, resolve against the
        // exe's folder only because of this line.
        Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
        MainForm form = new MainForm();
        // Shown runs on the UI thread inside Application.Run, which blocks until the form closes,
        // so whenShown must close the form or the test never returns.
        form.Shown += (sender, e) => whenShown(form);
        Application.Run(form);
    }

    static Button ButtonNamed(Form form, string text)
    {
        return form.Controls.OfType<Button>().Single(b => b.Text == text);
    }

    static Color Corner(Image image)
    {
        // Only the top-left pixel is read, as a cheap fingerprint of which bitmap a button
        // currently shows.
        return ((Bitmap)image).GetPixel(0, 0);
    }

    // Raises a mouse event on a control as the pointer would.
    static void Mouse(Control control, string onEvent)
    {
        // OnMouseEnter and OnMouseLeave are protected, so reflection calls them to fire the form's
        // hover handlers without a real pointer.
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
        // Controls.Count covers only the form's direct children, not controls nested inside them.
        Assert.Equal(8, controls);
        Assert.Equal(Corner(new Bitmap("Resources/rb2.png")), hovered);
        Assert.Equal(Corner(new Bitmap("Resources/rb1.png")), left);
    }

    // Serves body with the given content type to every request on 127.0.0.1 at a free port and
    // returns the address of path there.
    static string Serve(string path, string contentType, byte[] body)
    {
        // Port 0 makes the OS pick a free port; the probe is stopped so HttpListener can bind that
        // same port.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                // GetContext blocks until a request arrives; every request gets the same body,
                // whatever its path.
                HttpListenerResponse response = listener.GetContext().Response;
                response.ContentType = contentType;
                response.ContentLength64 = body.Length;
                // An exception on any thread would end the test process, so a client dropping
                // mid-write is ignored.
                try { response.OutputStream.Write(body, 0, body.Length); } catch (Exception) { }
                response.Close();
            }
        }) { IsBackground = true }.Start();
        return "http://127.0.0.1:" + port + path;
    }

    // Fills URL and Output, picks the mode and presses Accept on the shown form, then waits for
    // the named file in the output folder to hold the expected bytes, and returns what it holds.
    static byte[] Download(string url, int mode, string fileName, byte[] expected)
    {
        string folder = Path.Combine(Path.GetTempPath(), "gooey dl " + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        Directory.CreateDirectory(folder);
        RunShown(form =>
        {
            // Sorted top to bottom, so index 0 is taken as the URL field and index 1 as Output.
            TextBox[] fields = form.Controls.OfType<TextBox>().OrderBy(t => t.Top).ToArray();
            fields[0].Text = url;
            fields[1].Text = folder;
            form.Controls.OfType<ComboBox>().Single().SelectedIndex = mode;
            ButtonNamed(form, "Accept").PerformClick();
            form.Close();
        });
        string file = Path.Combine(folder, fileName);
        byte[] saved = null;
        // Polls every 100 ms for up to 600 tries (60 s), stopping early once the file matches;
        // returns null if the file never appeared.
        for (int i = 0; i < 600 && (saved == null || !saved.SequenceEqual(expected)); i++)
        {
            Thread.Sleep(100);
            if (File.Exists(file)) saved = File.ReadAllBytes(file);
        }
        Directory.Delete(folder, true);
        return saved;
    }

    [Fact]
    public void StandardDownloadSavesTheFileIntoOutput()
    {
        byte[] body = Encoding.ASCII.GetBytes("hello from the test server\n");
        // Mode 0 is expected to name the file after the URL's last path segment.
        Assert.Equal(body, Download(Serve("/hello.txt", "text/plain", body), 0, "hello.txt", body));
    }

    [Fact]
    public void YoutubeDownloadSavesTheVideoAsTitleDotExt()
    {
        byte[] body = Encoding.ASCII.GetBytes("not really a video, but served as one");
        Assert.Equal(body, Download(Serve("/clip.mp4", "video/mp4", body), 1, "clip.mp4", body));
    }

    [Fact]
    public void QuoteArgumentKeepsEachArgumentWhole()
    {
        MethodInfo quote = typeof(MainForm).GetMethod("QuoteArgument", BindingFlags.NonPublic | BindingFlags.Static);
        Func<string, string> q = value => (string)quote.Invoke(null, new object[] { value });
        // Inner quotes get a backslash, so a"b becomes "a\"b".
        Assert.Equal("\"a\\\"b\"", q("a\"b"));
        // A backslash before a quote is doubled, so a\"b becomes "a\\\"b".
        Assert.Equal("\"a\\\\\\\"b\"", q("a\\\"b"));
        // A trailing backslash is doubled so it cannot escape the closing quote.
        Assert.Equal("\"C:\\dl\\\\\"", q("C:\\dl\\"));
        // Null becomes an empty quoted argument rather than vanishing.
        Assert.Equal("\"\"", q(null));
    }
}

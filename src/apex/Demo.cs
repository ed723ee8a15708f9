/*
 * Runs the whole demo: the constructor builds the shared back buffer, text writer, projection,
 * span renderer, scene graph and window, and asks whether to run fullscreen. Init marks loading as
 * pending. Run then paints, calls LoadDemo once to load music and construct every part while
 * printing progress text, and plays the parts in a fixed order, fading the screen between most of
 * them. Parts receive this object and call back into Paint and LoadImage, and they time themselves
 * against _startTime plus the static cue times. Any exception during loading or rendering sets
 * _errorOccurred, and Run then waits until stop clears _thread.
 */
using System;
using GarvoVan.apex6;
using GarvoVan.apex8;
using GarvoVan.apex10;
using GarvoVan.apex4;

namespace GarvoVan.apex
{

public class Demo
{
    public Demo()
    {
        // The back buffer is built first because the string writer, renderer, scene graph, demo
        // context and lens flare renderer all take it or its pixel array. The static _screenWidth
        // and _screenHeight (400 by 225) are already set when this instance constructor runs.
        _backBuffer = new RenderBackBuffer(_screenWidth, _screenHeight);
        _font = new Font();
        _stringWriter = new StringWriter(_backBuffer._imageBuffer, _font._fontPixels, _screenWidth, _screenHeight);
        _projection = new ProjectionInfo(5f, 1024f, 1.047198f);
        _backBuffer.AllocateSpanBuffer();
        _renderer = new SpanRenderer(_backBuffer, 1000, 1000);
        _sceneGraph = new SceneGraph(0, 0, _screenWidth, _screenHeight, _projection, _renderer);
        _demoContext = new DemoContext(_backBuffer);
        _lensFlareRenderer = new LensFlareRenderer(100, _backBuffer, _demoContext);
        // Parts read the lens flare renderer through this static field, as Part10 does with Reset
        // and Draw, so it must be assigned before any part is constructed in LoadDemo.
        SceneGraph._lensFlareRenderer = _lensFlareRenderer;
        _window = new Window();

        // Yes gives fullscreen, No gives a window, and Cancel ends the process before the window
        // is opened.
        var result = System.Windows.Forms.MessageBox.Show("Fullscreen?", "GarvoVan", System.Windows.Forms.MessageBoxButtons.YesNoCancel);
        if (result == System.Windows.Forms.DialogResult.Cancel)
        {
            Environment.Exit(0);
            return;
        }

        var fullscreen = (result == System.Windows.Forms.DialogResult.Yes);
        _window.Open(_backBuffer.GetWidth(), _backBuffer.GetHeight(), fullscreen);
    }

    /// <summary>
    /// Returns "yes" for any name, so the music check in LoadDemo always turns music on.
    /// </summary>
    public string getParameter(string name)
    {
        return "yes";
    }

    /// <summary>
    /// Only resets the flags that Run reads. Loading itself happens later in Run, and only while
    /// _needsLoading is true.
    /// </summary>
    public void Init()
    {
        try
        {
            _needsLoading = true;
            _errorOccurred = false;
        }
        catch (Exception)
        {
            _errorOccurred = true;
        }
    }

    private void LoadDemo()
    {
        // Music starts off and is turned on only when the "music" parameter equals "yes". A failed
        // lookup leaves it off.
        _enableMusic = false;

        try
        {
            var musicParam = getParameter("music");
            if (musicParam != null && musicParam.Equals("yes"))
            {
                _enableMusic = true;
            }
        }
        catch (Exception)
        {
        }

        if (_enableMusic)
        {
            Console.WriteLine("Enabling music...");
        }
        else
        {
            Console.WriteLine("Disabling music...");
        }

        try
        {
            // Each LoadString is followed by a loop that calls Paint after every DrawString call
            // that returns true, so the next step starts only after DrawString returns false.
            // Empty strings go through the same loop.
            _stringWriter.LoadString("            Welcome to APEX, the demo");
            while (_stringWriter.DrawString())
            {
                Paint();
            }

            _stringWriter.LoadString("");
            while (_stringWriter.DrawString())
            {
                Paint();
            }

            _stringWriter.LoadString("           Copyright 1998 EvbeVio");
            while (_stringWriter.DrawString())
            {
                Paint();
            }

            _stringWriter.LoadString("");
            while (_stringWriter.DrawString())
            {
                Paint();
            }

            _stringWriter.LoadString(" Released at The Party 1998, held in Aars/Denmark");
            while (_stringWriter.DrawString())
            {
                Paint();
            }

            _stringWriter.LoadString("");
            while (_stringWriter.DrawString())
            {
                Paint();
            }

            _stringWriter.LoadString("--------------------------------------------------");
            while (_stringWriter.DrawString())
            {
                Paint();
            }

            _stringWriter.LoadString("");
            while (_stringWriter.DrawString())
            {
                Paint();
            }

            _stringWriter.LoadString(" Please hang on while initializing...");
            while (_stringWriter.DrawString())
            {
                Paint();
            }

            _stringWriter.LoadString("");
            while (_stringWriter.DrawString())
            {
                Paint();
            }

            _stringWriter.LoadString("");
            while (_stringWriter.DrawString())
            {
                Paint();
            }

            _stringWriter.LoadString(" part 01 of 11...");
            while (_stringWriter.DrawString())
            {
                Paint();
            }

            // A failed audio load is caught here rather than by the outer catch, so loading goes
            // on without music. _audio stays null, and stop and Run then skip it.
            if (_enableMusic)
            {
                try
                {
                    _audio = new AudioClip("data/goa.au");
                }
                catch (Exception exception)
                {
                    Console.WriteLine("Music not loaded!");
                    Console.WriteLine("Exception during loading:");
                    Console.WriteLine(exception.ToString());
                }
            }

            _stringWriter.LoadString(" part 02 of 11...");
            while (_stringWriter.DrawString())
            {
                Paint();
            }

            // Each part is constructed right after its progress line, in order 02 to 11. A throw
            // in any constructor jumps to the outer catch, and the later parts stay null.
            _part02 = new Part02(_backBuffer, _renderer, _sceneGraph, _demoContext, _projection, this);
            _stringWriter.LoadString(" part 03 of 11...");
            while (_stringWriter.DrawString())
            {
                Paint();
            }

            _part03 = new Part03(_backBuffer, this);
            _stringWriter.LoadString(" part 04 of 11...");
            while (_stringWriter.DrawString())
            {
                Paint();
            }

            _part04 = new Part04(_backBuffer, _demoContext, this);
            _stringWriter.LoadString(" part 05 of 11...");
            while (_stringWriter.DrawString())
            {
                Paint();
            }

            _part05 = new Part05(_backBuffer, _demoContext, this);
            _stringWriter.LoadString(" part 06 of 11...");
            while (_stringWriter.DrawString())
            {
                Paint();
            }

            _part06 = new Part06(_backBuffer, _renderer, _sceneGraph, _demoContext, _projection, this);
            _stringWriter.LoadString(" part 07 of 11...");
            while (_stringWriter.DrawString())
            {
                Paint();
            }

            _part07 = new Part07(_backBuffer, _demoContext, this);
            _stringWriter.LoadString(" part 08 of 11...");
            while (_stringWriter.DrawString())
            {
                Paint();
            }

            _part08 = new Part08(_backBuffer, _demoContext, this);
            _stringWriter.LoadString(" part 09 of 11...");
            while (_stringWriter.DrawString())
            {
                Paint();
            }

            _part09 = new Part09(_backBuffer, _demoContext, this);
            _stringWriter.LoadString(" part 10 of 11...");
            while (_stringWriter.DrawString())
            {
                Paint();
            }

            _part10 = new Part10(_backBuffer, _renderer, _projection, _sceneGraph, _demoContext, this);
            _stringWriter.LoadString(" part 11 of 11...");
            while (_stringWriter.DrawString())
            {
                Paint();
            }

            _part11 = new Part11(_backBuffer, _demoContext, 1, this);
            _stringWriter.LoadString("");
            while (_stringWriter.DrawString())
            {
                Paint();
            }

            _stringWriter.LoadString(" Initialization done.");
            while (_stringWriter.DrawString())
            {
                Paint();
            }

            _stringWriter.LoadString("");
            while (_stringWriter.DrawString())
            {
                Paint();
            }

            _stringWriter.LoadString(" Ready to rape your mind!");
            while (_stringWriter.DrawString())
            {
                Paint();
            }
        }
        catch (Exception exception)
        {
            // The error is only recorded here. Run checks _errorOccurred after LoadDemo returns
            // and then calls itself to take the error path.
            _errorOccurred = true;
            Console.WriteLine("Exception during loading:");
            Console.WriteLine(exception.ToString());
        }

        // Cleared on both success and failure, so a later Run never loads twice.
        _needsLoading = false;
    }

    public void start()
    {
    }

    /// <summary>
    /// Stops any looping audio. Clearing _thread ends the wait loops in Run's error paths.
    /// </summary>
    public void stop()
    {
        if (_audio != null)
        {
            _audio.stop();
        }

        _thread = null;
    }

    public void Sleep(long milliseconds)
    {
        try
        {
            // The long is cast to int, so values above int.MaxValue wrap before being passed to
            // Thread.Sleep.
            System.Threading.Thread.Sleep((int)milliseconds);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Order matters here: an error from Init or an earlier run is handled first, then loading,
    /// then playback. _startTime is set only after loading and the first fade, so part timings
    /// count from the start of playback.
    /// </summary>
    public void Run()
    {
        if (_errorOccurred)
        {
            Console.WriteLine("Error!");
            // Waits in 100 ms steps until stop sets _thread to null.
            while (_thread != null)
            {
                try
                {
                    System.Threading.Thread.Sleep(100);
                }
                catch (Exception)
                {
                }
            }

            return;
        }

        Paint();
        Sleep(500L);
        if (_needsLoading)
        {
            LoadDemo();
            if (_errorOccurred)
            {
                // Takes the error path at the top of Run.
                Run();
                return;
            }
        }

        Paint();
        Sleep(500L);

        try
        {
            FadeOut();
            if (_audio != null)
            {
                try
                {
                    _audio.loop();
                }
                catch (Exception exception)
                {
                    Console.WriteLine("Exception during audio replay:");
                    Console.WriteLine(exception.ToString());
                }
            }

            // _startTime is taken here, just before the first part. Each part's loop compares the
            // current time against _startTime plus a cue such as _cueTimeMs5.
            Program.EndFrame();
            _startTime = Program.CurrentTimeMillis();
            // Fixed play order. There is no FadeOut between Part02 and Part03, nor between
            // PerformQuicksilver and Part11. Part05 plays twice, once through PerformFloorBlobs
            // and once through PerformQuicksilver.
            _part02.Perform();
            _part03.Perform();
            FadeOut();
            _part04.Perform();
            FadeOut();
            _part05.PerformFloorBlobs();
            FadeOut();
            _part10.Perform();
            FadeOut();
            _part07.Perform();
            FadeOut();
            _part08.Perform();
            FadeOut();
            _part06.Perform();
            FadeOut();
            _part09.Perform();
            FadeOut();
            _part05.PerformQuicksilver();
            _part11.Perform();
        }
        catch (Exception exception)
        {
            // The failing frame is still painted before the same wait loop as at the top of Run.
            _errorOccurred = true;
            Paint();
            Console.WriteLine("Exception during render:");
            Console.WriteLine(exception.ToString());
            while (_thread != null)
            {
                try
                {
                    System.Threading.Thread.Sleep(100);
                }
                catch (Exception)
                {
                }
            }

            return;
        }

        try
        {
            System.Threading.Thread.Sleep(100);
        }
        catch (Exception)
        {
        }
    }

    public void Paint()
    {
        PaintGraphics();
    }

    /// <summary>
    /// Nothing happens before the back buffer exists. Otherwise the pixels go to the window, and
    /// Program.EndFrame is called once per painted frame.
    /// </summary>
    public void PaintGraphics()
    {
        if (_backBuffer != null)
        {
            _window.Blit(_backBuffer.GetBuffer());
            Program.EndFrame();
        }
    }

    /// <summary>
    /// Paths are lowercased before loading, so callers may pass mixed-case names.
    /// </summary>
    public Image LoadImage(string path)
    {
        return new Image(path.ToLower());
    }

    /// <summary>
    /// Runs 16 passes, each painting one frame. Each pass subtracts from every pixel that pixel
    /// shifted right by two and masked with 4144959. Example: for a pixel value of 128, 128
    /// &gt;&gt; 2 = 32, 32 &amp; 4144959 = 32, and the pixel becomes 96.
    /// </summary>
    private void FadeOut()
    {
        for (var fadeOutAmount = 0; fadeOutAmount < 16; fadeOutAmount++)
        {
            var pixels = _backBuffer._imageBuffer;
            var length = pixels.Length;
            for (var i = 0; i < length; i++)
            {
                pixels[i] = pixels[i] - ((pixels[i] >> 2) & 4144959);
            }
            Paint();
        }
    }

    private System.Threading.Thread _thread;
    private RenderBackBuffer _backBuffer;
    private AudioClip _audio;
    private Font _font;
    private StringWriter _stringWriter;
    private IRenderer _renderer;
    private SceneGraph _sceneGraph;
    private DemoContext _demoContext;
    private ProjectionInfo _projection;
    private LensFlareRenderer _lensFlareRenderer;
    private Part02 _part02;
    private Part03 _part03;
    private Part04 _part04;
    private Part05 _part05;
    private Part06 _part06;
    private Part07 _part07;
    private Part08 _part08;
    private Part09 _part09;
    private Part10 _part10;
    private Part11 _part11;
    private bool _needsLoading;
    private bool _errorOccurred;
    private bool _enableMusic;
    /// <summary>
    /// Cue times in milliseconds, counted from _startTime. Parts run their loops until one of these
    /// is reached; Part10 uses _cueTimeMs5, which is 125900 ms.
    /// </summary>
    public static int _cueTimeMs1 = 45000;
    public static int _cueTimeMs2 = 53000;
    public static int _cueTimeMs3 = 66000;
    public static int _cueTimeMs4 = 93600;
    public static int _cueTimeMs5 = 125900;
    public static int _cueTimeMs6 = 135100;
    public static int _cueTimeMs7 = 156600;
    public static int _cueTimeMs8 = 184600;
    public static int _cueTimeMs9 = 221600;
    public static int _cueTimeMs10 = 259100;
    public long _startTime;
    private static int _screenWidth = 400;
    private static int _screenHeight = 225;
    private Window _window;
}

}

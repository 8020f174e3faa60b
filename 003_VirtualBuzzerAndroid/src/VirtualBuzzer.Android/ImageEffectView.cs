/*
 * Draws a bitmap through an OpenGL ES 2.0 fragment-shader effect whose strength fades as progress
 * goes from 0 to 1, so the image is gradually revealed. StartEffect stores the bitmap, timing and
 * effect type and raises _firstFrame. The next RenderFrame callback then deletes the old program
 * and textures, builds a new program, uploads the bitmap (and, for some effects, a helper image on
 * texture unit 1) and clears the flag. Once a texture exists, each frame turns stopwatch time into
 * progress, sets effect-specific uniforms and draws a letterboxed quad. RevealAnswer forces a
 * rebuild with the plain shader, and PauseEffect freezes progress by stopping the stopwatch.
 */
using System;
using System.Diagnostics;
using Android.Content;
using Android.Graphics;
using Android.Util;
using OpenTK.Graphics.ES20;
using OpenTK.Platform.Android;
using CYTEVIO.DataTypes;
using GL = OpenTK.Graphics.ES20.GL;
using Shader = VirtualBuzzer.Android.Shaders;

namespace VirtualBuzzer.Android
{
  public class ImageEffectView : AndroidGameView
  {
    private int _viewportWidth;
    private int _viewportHeight;
    private Bitmap _bitmap;
    private float[] _vertices;

    /// <summary>
    /// Second texture, sampled as HelperMap on unit 1 by the Spotlight, Checker and Puzzle effects,
    /// and rebuilt from a resource image on each rebuild.
    /// </summary>
    private uint _helperTexture;
    private uint _texture;

    private float _blurRate;
    private float _spiralRate;
    private int _program;
    private int _effectDuration;
    private float _spotX;
    private float _spotY;

    private float _bitmapAspectRatio = 1;
    private Stopwatch _stopWatch = new Stopwatch();

    /// <summary>
    /// Seconds already used before StartEffect (duration - currentTime), added to stopwatch time so
    /// progress can start partway; e.g. duration 20 and currentTime 15 give 5, so progress starts
    /// at 0.25.
    /// </summary>
    private int _offsetInSeconds;

    /// <summary>
    /// Several effects multiply progress by this, so they complete at about 1/1.2 of the duration
    /// (about 83%).
    /// </summary>
    private float _revealTimeMultiplier = 1.2f;

    private QuestionSummary.EffectEnum _effect;

    /// <summary>
    /// Set by StartEffect and RevealAnswer; tells the render callback to rebuild the shader program
    /// and textures before drawing.
    /// </summary>
    private bool _firstFrame;

    System.Drawing.Color _clearColor = System.Drawing.Color.White;
    private Random _rng = new Random();
    /// <summary>
    /// Stopwatch time of the last spotlight move, used to limit moves to one per second.
    /// </summary>
    private double _lastElapsedSecondsValue = 0;

    public ImageEffectView(Context context, IAttributeSet attrs) : base(context, attrs){}

    public ImageEffectView(IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer){}

    public System.Drawing.Color ClearColor
    {
      get { return _clearColor; }
      set { _clearColor = value; }
    }

    protected override void CreateFrameBuffer()
    {
      // Requests an ES 2.0 context before the base class creates the surface, since all drawing
      // here goes through shaders.
      ContextRenderingApi = OpenTK.Graphics.GLVersion.ES2;

      base.CreateFrameBuffer();
    }

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);

      _viewportHeight = Height;
      _viewportWidth = Width;

      // Starts the render loop at a requested rate of 20 per second.
      Run(20.0);

      // Removing before adding keeps a repeated OnLoad from attaching the handler twice.
      RenderFrame -= OpenGLTest_RenderFrame;
      RenderFrame += OpenGLTest_RenderFrame;

      // This background is shown until the first rebuild removes it.
      SetBackgroundColor(new global::Android.Graphics.Color(ClearColor.ToArgb()));
    }

    private void OpenGLTest_RenderFrame(object sender, OpenTK.FrameEventArgs e)
    {
      if (_firstFrame)
      {
        // Releases the previous effect's objects; before any effect these names are 0, which GL
        // silently ignores.
        GL.DeleteProgram(_program);
        GL.DeleteTextures(1, ref _texture);
        GL.DeleteTextures(1, ref _helperTexture);

        // removing the layout background
        SetBackgroundResource(0);

        string fragmentShader;

        switch (_effect)
        {
          case QuestionSummary.EffectEnum.Blur:
            fragmentShader = Shader.BlurShader;
            break;

          case QuestionSummary.EffectEnum.Twist:
            fragmentShader = Shader.TwistShader;
            break;

          case QuestionSummary.EffectEnum.Mosaic:
            fragmentShader = Shader.MosaicShader;
            break;

          case QuestionSummary.EffectEnum.Tile:
            fragmentShader = Shader.TileShader;
            break;

          case QuestionSummary.EffectEnum.Zoom:
            fragmentShader = Shader.ZoomShader;
            break;

          case QuestionSummary.EffectEnum.Water:
            fragmentShader = Shader.RippleShader;
            break;

          case QuestionSummary.EffectEnum.Spotlight:
            {
              // LoadTexture reads the _bitmap field, so the helper image is swapped in
              // temporarily. The disposed bitmap is the helper, or the scaled copy LoadTexture
              // made of it, and the original is then restored.
              var originalBitmap = _bitmap;
              _bitmap = BitmapFactory.DecodeResource(Resources, Resource.Mipmap.lansatec);

              GL.ActiveTexture(TextureUnit.Texture1);
              _helperTexture = LoadTexture();

              GL.ActiveTexture(TextureUnit.Texture0);
              _bitmap.Dispose();
              _bitmap = originalBitmap;
            }
            fragmentShader = Shader.SpotLightShader;
            break;

          case QuestionSummary.EffectEnum.Checker:
          case QuestionSummary.EffectEnum.Puzzle:
            {
              var originalBitmap = _bitmap;
              // Checker and Puzzle share one shader and differ only in the helper image and how
              // fast progress runs.
              _bitmap = BitmapFactory.DecodeResource(Resources, _effect == QuestionSummary.EffectEnum.Checker ? Resource.Drawable.puzzle_half : Resource.Drawable.puzzle2);

              GL.ActiveTexture(TextureUnit.Texture1);
              _helperTexture = LoadTexture();

              GL.ActiveTexture(TextureUnit.Texture0);
              _bitmap.Dispose();
              _bitmap = originalBitmap;
            }
            fragmentShader = Shader.PuzzleShader;
            break;

          // None and any unknown value draw the image unchanged.
          case QuestionSummary.EffectEnum.None:
            fragmentShader = Shader.FragmentShaderSrc;
            break;

          default:
            fragmentShader = Shader.FragmentShaderSrc;
            break;
        }

        int vertex = LoadShader(ShaderType.VertexShader, Shader.VertexShaderSrc);
        int fragment = LoadShader(ShaderType.FragmentShader, fragmentShader);

        _program = GL.CreateProgram();
        if (_program == 0)
        {
          throw new InvalidOperationException("Unable to create program");
        }
        GL.AttachShader(_program, vertex);
        GL.AttachShader(_program, fragment);

        // Attribute locations must be bound before LinkProgram to take effect.
        GL.BindAttribLocation(_program, 0, "vPosition");
        GL.BindAttribLocation(_program, 1, "vTexCoord");

        GL.LinkProgram(_program);
        // Shaders can be deleted once linked; the program keeps what it needs.
        GL.DeleteShader(vertex);
        GL.DeleteShader(fragment);
        int linked;
        GL.GetProgram(_program, ProgramParameter.LinkStatus, out linked);
        // On failure the log is written and the exception thrown, with _firstFrame still true.
        if (linked == 0)
        {
          int infoLength;
          GL.GetProgram(_program, ProgramParameter.InfoLogLength, out infoLength);
          if (infoLength > 0)
          {
            var log = new System.Text.StringBuilder(infoLength);
            GL.GetProgramInfoLog(_program, infoLength, out infoLength, log);
            Log.Debug("GL2", "Couldn't link program: " + log);
          }
          GL.DeleteProgram(_program);
          throw new InvalidOperationException("Unable to link program");
        }
        // May replace _bitmap with a power-of-two copy. _bitmapAspectRatio was already computed,
        // so the quad keeps the original shape.
        _texture = LoadTexture();

        _firstFrame = false;
      }


      // _texture stays 0 until the first rebuild, so before any StartEffect the view only clears
      // to ClearColor.
      if (_texture != 0)
      {
        RenderImageWithEffect();
      }
      else
      {
        GL.ClearColor(ClearColor);
        GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
        SwapBuffers();
      }
    }

    /// <summary>
    /// Compiles one shader stage. On failure it logs the info log, deletes the shader and throws
    /// with the stage type in the message.
    /// </summary>
    private static int LoadShader(ShaderType type, string source)
    {
      int shader = GL.CreateShader(type);
      if (shader == 0)
      {
        throw new InvalidOperationException("Unable to create shader");
      }
      GL.ShaderSource(shader, 1, new[] { source }, (int[])null);
      GL.CompileShader(shader);

      int compiled;
      GL.GetShader(shader, ShaderParameter.CompileStatus, out compiled);
      if (compiled == 0)
      {
        int infoLength;
        GL.GetShader(shader, ShaderParameter.InfoLogLength, out infoLength);
        if (infoLength > 0)
        {
          var log = new System.Text.StringBuilder(infoLength);
          GL.GetShaderInfoLog(shader, infoLength, out infoLength, log);
          Log.Debug("GL2", "Couldn't compile shader: " + log);
        }
        GL.DeleteShader(shader);

        throw new InvalidOperationException("Unable to compile shader of type : " + type);
      }

      return shader;
    }

    /// <summary>
    /// Only records state. All GL work waits for the next frame through _firstFrame, and clearing
    /// _vertices makes the quad refit the new aspect ratio. The previous bitmap is disposed and
    /// this one is owned from here on.
    /// </summary>
    public void StartEffect(Bitmap bm, int currentTime, int duration, QuestionSummary.EffectEnum effectType)
    {
      _offsetInSeconds = duration - currentTime;
      _effectDuration = duration;
      _effect = effectType;
      _bitmap?.Dispose();
      _bitmap = bm;
      _bitmapAspectRatio = (float) _bitmap.Width / _bitmap.Height;
      _stopWatch.Restart();
      _firstFrame = true;
      _vertices = null;

      _lastElapsedSecondsValue = 0;
    }

    /// <summary>
    /// Rebuilds with the plain shader from the stored bitmap. The stopwatch is left running.
    /// </summary>
    public void RevealAnswer()
    {
      _effect = QuestionSummary.EffectEnum.None;
      _firstFrame = true;
    }

    /// <summary>
    /// Frames keep rendering while paused; only progress stops advancing.
    /// </summary>
    public void PauseEffect(bool pause = true)
    {
      if (pause)
      {
        _stopWatch.Stop();
      }
      else
      {
        _stopWatch.Start();
      }
    }

    private unsafe void RenderImageWithEffect()
    {
      var elapsedMilliseconds = _stopWatch.Elapsed;
      // Example: offset 5, duration 20 and 3 s elapsed give (3 + 5) / 20 = 0.4. Only the upper end
      // is clamped.
      var progress = ((float) elapsedMilliseconds.TotalSeconds + _offsetInSeconds) / _effectDuration;
      if (progress > 1) progress = 1;

      if (_vertices == null)
      {
        // Fits the quad inside normalized device coordinates while keeping the bitmap's shape. For
        // a bitmap of aspect 2.0 in a view of 0.5, the ratio is 4, so the y range shrinks to
        // ±0.25. A ratio at or below 1 narrows x instead.
        float x1 = -1, x2 = 1, y1 = 1, y2 = -1;
        var viewAspectRatio = (float) _viewportWidth / _viewportHeight;

        var ratio = _bitmapAspectRatio / viewAspectRatio;
        if (ratio > 1)
        {
          y1 /= ratio;
          y2 /= ratio;
        }
        else
        {
          x1 *= ratio;
          x2 *= ratio;
        }

        // Two triangles, each vertex being x, y, z, u, v. A v of 0 at the top edge (y1) matches
        // bitmap rows, which are stored top first.
        _vertices = new[]
        {
          x1, y1, 0, 0, 0,
          x1, y2, 0, 0, 1,
          x2, y2, 0, 1, 1,
          x1, y1, 0, 0, 0,
          x2, y2, 0, 1, 1,
          x2, y1, 0, 1, 0
        };
      }

      GL.ClearColor(ClearColor);
      GL.Clear(ClearBufferMask.ColorBufferBit);
      GL.Viewport(0, 0, _viewportWidth, _viewportHeight);
      GL.UseProgram(_program);

      GL.ActiveTexture(TextureUnit.Texture0);

      int samplerLoc = GL.GetUniformLocation(_program, "DiffuseMap");
      GL.BindTexture(TextureTarget.Texture2D, _texture);
      GL.Uniform1(samplerLoc, 0);

      switch (_effect)
      {
        case QuestionSummary.EffectEnum.Blur:
          // Blur amount goes from 0.1 at the start to 0 at the end.
          _blurRate = 0.1f * (1 - progress);
          GL.Uniform1(GL.GetUniformLocation(_program, "BlurAmount"), _blurRate);
          break;

        case QuestionSummary.EffectEnum.Zoom:
          {
            // TileScale rises linearly from 0.05 to 1.0.
            var currentValue = 0.05f + 0.95f * progress;
            GL.Uniform1(GL.GetUniformLocation(_program, "TileScale"), currentValue);
          }
          break;

        case QuestionSummary.EffectEnum.Twist:
          // Example: progress 0.5 gives 50 * (1 - 0.6) = 20. The value hits 0 near progress 0.83
          // and is clamped there.
          _spiralRate = 50 * (1 - progress * _revealTimeMultiplier);
          if (_spiralRate < 0) _spiralRate = 0;
          GL.Uniform1(GL.GetUniformLocation(_program, "SpiralStrength"), _spiralRate);
          break;

        case QuestionSummary.EffectEnum.Mosaic:
        {
          progress *= _revealTimeMultiplier;
          if (progress > 1) progress = 1;
          // Time is progress * 20000 over a 20000 span, which makes the exponential branch return
          // 5 + 110^progress. That runs from 6 at the start to 115 at the end.
          var count = CalculateCurrentValue(5.0f, 110.0f, 0.0f, progress * 1000.0f * 20.0f, 20000, true);
          var counts = new OpenTK.Vector2(count, count);
          GL.Uniform2(GL.GetUniformLocation(_program, "PixelCounts"), counts);
          break;
        }

        case QuestionSummary.EffectEnum.Tile:
          {
            // Truncated to whole tiles and never below 1; e.g. progress 0.5 gives (int)(20 * 0.4)
            // = 8.
            var currentValue = (int)(20 * (1 - progress * _revealTimeMultiplier));
            if (currentValue < 1) currentValue = 1;
            GL.Uniform1(GL.GetUniformLocation(_program, "TileScale"), (float)currentValue);
          }
          break;

        case QuestionSummary.EffectEnum.Water:
        {
          progress *= _revealTimeMultiplier;
          if (progress > 1) progress = 1;
          // Ripple frequency falls from 50 to 0 and phase from 0.5 to 0 as progress completes.
          var count = 50 * (1 - progress);
          var phase = 0.5f * (1 - progress);
          GL.Uniform1(GL.GetUniformLocation(_program, "Frequency"), count);
          GL.Uniform1(GL.GetUniformLocation(_program, "Phase"), phase);
          break;
        }

        case QuestionSummary.EffectEnum.Puzzle:
        case QuestionSummary.EffectEnum.Checker:
          // Checker doubles progress, so it finishes at half the duration; Puzzle uses the 1.2
          // multiplier. The shader receives the remaining amount, 1 - progress.
          progress *= _effect == QuestionSummary.EffectEnum.Checker ? 2 : _revealTimeMultiplier;
          if (progress > 1) progress = 1;

          GL.Uniform1(GL.GetUniformLocation(_program, "progress"), 1 - progress);

          // Binds the helper texture to unit 1 for HelperMap, then makes unit 0 active again so
          // later texture calls target the main image.
          GL.ActiveTexture(TextureUnit.Texture1);
          samplerLoc = GL.GetUniformLocation(_program, "HelperMap");
          GL.BindTexture(TextureTarget.Texture2D, _helperTexture);
          GL.Uniform1(samplerLoc, 1);
          GL.ActiveTexture(TextureUnit.Texture0);
          break;

        case QuestionSummary.EffectEnum.Spotlight:
          // Moves the spot at most once per second, so the highlighted area jumps rather than
          // glides.
          ChangeSpotLightPosition(progress);

          GL.ActiveTexture(TextureUnit.Texture1);
          samplerLoc = GL.GetUniformLocation(_program, "HelperMap");
          GL.BindTexture(TextureTarget.Texture2D, _helperTexture);
          GL.Uniform1(samplerLoc, 1);
          GL.ActiveTexture(TextureUnit.Texture0);

          GL.Uniform1(GL.GetUniformLocation(_program, "spotx"), _spotX);
          GL.Uniform1(GL.GetUniformLocation(_program, "spoty"), _spotY);
          break;

        case QuestionSummary.EffectEnum.None:
          break;
      }

      // Alpha blending lets transparent texels show the cleared background.
      GL.Enable(EnableCap.Blend);
      GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
      GL.BlendEquation(BlendEquationMode.FuncAdd);


      // Pins _vertices because the attribute pointers refer to client memory. GL.Finish inside the
      // block waits until drawing has read it.
      fixed (float* vPtr = _vertices)
      {
        int positionLoc = GL.GetAttribLocation(_program, "vPosition");
        GL.EnableVertexAttribArray(positionLoc);
        // A stride of 20 bytes is 5 floats; texture coordinates start 3 floats in.
        GL.VertexAttribPointer(positionLoc, 3, VertexAttribPointerType.Float, false, 20, new IntPtr(vPtr));

        int texCoordLoc = GL.GetAttribLocation(_program, "vTexCoord");
        GL.EnableVertexAttribArray(texCoordLoc);
        GL.VertexAttribPointer(texCoordLoc, 2, VertexAttribPointerType.Float, false, 20, new IntPtr(vPtr + 3));


        GL.DrawArrays(BeginMode.Triangles, 0, 6);

        GL.Finish();
      }

      SwapBuffers();
    }

    protected override void OnResize(EventArgs e)
    {
      _viewportHeight = Height;
      _viewportWidth = Width;
      // Forces the quad to be refitted to the new viewport on the next frame.
      _vertices = null;

      MakeCurrent();
    }

    /// <summary>
    /// Rounds up to a power of two and caps the result at 512; e.g. 300 gives 512 (log2 ≈ 8.23,
    /// ceiling 9), and 1000 gives 1024, capped to 512.
    /// </summary>
    public int GetClosestBiggerPowerOfTwo(int number)
    {
      var result = (int)Math.Pow(2, Math.Ceiling(Math.Log(number, 2)));
      if (result > 512) result = 512;

      return result;
    }

    /// <summary>
    /// Rescales _bitmap so each side is a power of two no larger than 512, disposing the old one
    /// and replacing the field. It then uploads the pixels as RGBA bytes into a new texture on the
    /// currently active unit and returns its name.
    /// </summary>
    public uint LoadTexture()
    {
      int widthToUse = GetClosestBiggerPowerOfTwo(_bitmap.Width);
      int heightToUse = GetClosestBiggerPowerOfTwo(_bitmap.Height);

      if (_bitmap.Width != widthToUse || _bitmap.Height != heightToUse)
      {
        var bm = Bitmap.CreateScaledBitmap(_bitmap, widthToUse, heightToUse, false);
        _bitmap.Dispose();
        _bitmap = bm;
      }

      GL.Hint(HintTarget.GenerateMipmapHint, HintMode.Nicest);

      uint texture;
      GL.GenTextures(1, out texture);
      GL.BindTexture(TextureTarget.Texture2D, texture);
      GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)All.Linear);
      GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)All.Linear);

      IntPtr pixel = _bitmap.LockPixels();
      int width = _bitmap.Width;
      int height = _bitmap.Height;
      GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, width, height, 0, PixelFormat.Rgba, PixelType.UnsignedByte, pixel);
      _bitmap.UnlockPixels();

      return texture;
    }

    /// <summary>
    /// Linear with from &lt; to gives from + to * percent. Exponential gives from + to^(time /
    /// timespan), since the integer (timespan / 1000)-th root of to is raised to time / 1000. With
    /// to &lt; from it interpolates down, and equal bounds return from.
    /// </summary>
    private float CalculateCurrentValue(float from, float to, float startLevel, float time, int timespan, bool exponential = false)
    {
      float current;
      float percent = time / timespan;
      if (from < to)
      {
        float maxDelta = from;
        if (exponential == false) current = maxDelta + to * percent;
        else
        {
          double realBase = NthRoot(to, timespan / 1000);
          double exponent = time / 1000.0f;
          current = maxDelta + (float)Math.Pow(realBase, exponent);
        }
      }
      else if (to < from)
      {
        current = from - ((from - to) * percent);
      }
      else
      {
        return from;
      }

      return current;
    }

    private double NthRoot(double A, int N)
    {
      return Math.Pow(A, 1.0 / N);
    }

    public void ChangeSpotLightPosition(float progress)
    {
      // Once the reveal is complete the spot stays where it is.
      if (progress >= 1) return;

      if (_stopWatch.Elapsed.TotalSeconds - _lastElapsedSecondsValue < 1) return;
      _lastElapsedSecondsValue = _stopWatch.Elapsed.TotalSeconds;

      // Each coordinate is uniformly random in [-0.35, 0.35).
      _spotX = -0.35f + (float)_rng.NextDouble() * 0.7f;
      _spotY = -0.35f + (float)_rng.NextDouble() * 0.7f;

      Console.WriteLine($"_spotX: {_spotX}, _spotY: {_spotY}, _lastElapsedSecondsValue: {_lastElapsedSecondsValue}");
    }

    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);

      // The view owns _bitmap, so it is released here.
      _bitmap?.Dispose();
      _bitmap = null;
    }
  }
}

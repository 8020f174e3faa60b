// Stand-in for OpenTK on Android (AndroidGameView, GL ES 2.0): a renderer whose calls do nothing and report nothing; no frame is ever rendered.
using System;
using System.Text;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace OpenTK
{
	public class FrameEventArgs : EventArgs { }

	public struct Vector2
	{
		public float X, Y;

		public Vector2(float x, float y) { X = x; Y = y; }
	}
}

namespace OpenTK.Graphics
{
	public enum GLVersion { ES1 = 1, ES2 = 2 }
}

namespace OpenTK.Platform.Android
{
	public class AndroidGameView : global::Android.Views.View
	{
		public AndroidGameView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public AndroidGameView(IntPtr handle, JniHandleOwnership transfer) : base((Context)null) { }

		public OpenTK.Graphics.GLVersion ContextRenderingApi { get; set; }

		public event EventHandler<FrameEventArgs> RenderFrame;

		protected virtual void CreateFrameBuffer() { }
		protected virtual void OnLoad(EventArgs e) { }
		protected virtual void OnResize(EventArgs e) { }
		/// <summary>
		/// Run does nothing in this stub, so RenderFrame is never raised; OpenTK's Run starts the
		/// loop that raises it every frame.
		/// </summary>
		public void Run(double updatesPerSecond) { }
		public void MakeCurrent() { }
		public void SwapBuffers() { }
	}
}

namespace OpenTK.Graphics.ES20
{
	public enum All { Linear = 9729 }
	public enum TextureUnit { Texture0 = 33984, Texture1 }
	public enum ShaderType { FragmentShader = 35632, VertexShader }
	public enum ProgramParameter { LinkStatus = 35714, InfoLogLength = 35716 }
	public enum ShaderParameter { CompileStatus = 35713, InfoLogLength = 35716 }
	[Flags] public enum ClearBufferMask { DepthBufferBit = 256, ColorBufferBit = 16384 }
	public enum TextureTarget { Texture2D = 3553 }
	public enum TextureParameterName { TextureMagFilter = 10240, TextureMinFilter }
	public enum EnableCap { Blend = 3042 }
	public enum BlendingFactorSrc { SrcAlpha = 770 }
	public enum BlendingFactorDest { OneMinusSrcAlpha = 771 }
	public enum BlendEquationMode { FuncAdd = 32774 }
	public enum VertexAttribPointerType { Float = 5126 }
	public enum BeginMode { Triangles = 4 }
	public enum HintTarget { GenerateMipmapHint = 33170 }
	public enum HintMode { Nicest = 4354 }
	public enum PixelInternalFormat { Rgba = 6408 }
	public enum PixelFormat { Rgba = 6408 }
	public enum PixelType { UnsignedByte = 5121 }

	public static class GL
	{
		/// <summary>
		/// Every program, shader and texture name in this stub is 1, where GL hands out a new name
		/// for each.
		/// </summary>
		public static int CreateProgram() => 1;
		public static int CreateShader(ShaderType type) => 1;
		public static void AttachShader(int program, int shader) { }
		public static void BindAttribLocation(int program, int index, string name) { }
		public static void LinkProgram(int program) { }
		/// <summary>
		/// Link status always reads 1 (success) in this stub, as does compile status in GetShader,
		/// so checks for a failed link or compile always pass; GL reports the real result.
		/// </summary>
		public static void GetProgram(int program, ProgramParameter pname, out int @params) => @params = 1;
		public static void GetProgramInfoLog(int program, int bufSize, out int length, StringBuilder infoLog) => length = 0;
		public static void DeleteProgram(int program) { }
		public static void ShaderSource(int shader, int count, string[] @string, int[] length) { }
		public static void CompileShader(int shader) { }
		public static void GetShader(int shader, ShaderParameter pname, out int @params) => @params = 1;
		public static void GetShaderInfoLog(int shader, int bufSize, out int length, StringBuilder infoLog) => length = 0;
		public static void DeleteShader(int shader) { }
		public static void UseProgram(int program) { }
		public static int GetUniformLocation(int program, string name) => 0;
		public static int GetAttribLocation(int program, string name) => 0;
		public static void Uniform1(int location, int v0) { }
		public static void Uniform1(int location, float v0) { }
		public static void Uniform2(int location, Vector2 vector) { }
		public static void ActiveTexture(TextureUnit texture) { }
		public static void GenTextures(int n, out uint textures) => textures = 1;
		public static void DeleteTextures(int n, ref uint textures) { }
		public static void BindTexture(TextureTarget target, uint texture) { }
		public static void TexParameter(TextureTarget target, TextureParameterName pname, int param) { }
		public static void TexImage2D(TextureTarget target, int level, PixelInternalFormat internalformat, int width, int height, int border, PixelFormat format, PixelType type, IntPtr pixels) { }
		public static void Hint(HintTarget target, HintMode mode) { }
		public static void ClearColor(System.Drawing.Color color) { }
		public static void ClearColor(float red, float green, float blue, float alpha) { }
		public static void Clear(ClearBufferMask mask) { }
		public static void Viewport(int x, int y, int width, int height) { }
		public static void Enable(EnableCap cap) { }
		public static void BlendFunc(BlendingFactorSrc sfactor, BlendingFactorDest dfactor) { }
		public static void BlendEquation(BlendEquationMode mode) { }
		public static void EnableVertexAttribArray(int index) { }
		public static void VertexAttribPointer(int index, int size, VertexAttribPointerType type, bool normalized, int stride, IntPtr pointer) { }
		public static void DrawArrays(BeginMode mode, int first, int count) { }
		public static void Finish() { }
	}
}

/*
 * Static logging facade that forwards every call to a replaceable LogProvider. The provider is
 * created on first use, and a null assigned to it is replaced, so the getter never returns null
 * and callers never need to check it.
 */
namespace VALMEBEX
{
	public class Log
	{
		private static LogProvider _Provider;

		public static LogProvider Provider {
			get {
				// Until a provider is assigned, a NullLogProvider is created on first read and
				// kept.
				if (_Provider == null) {
					_Provider = new NullLogProvider ();
				}
				return _Provider;
			}

			set {
				// Assigning null stores a new NullLogProvider instead of null.
				if (value == null) {
					value = new NullLogProvider ();
				}
				_Provider = value;
			}
		}

		/// <summary>
		/// Each level flag is read from the current provider at call time, so replacing Provider
		/// changes the result right away.
		/// </summary>
		public static bool IsDebugEnabled {
			get {
				return Provider.IsDebugEnabled;
			}
		}

		public static bool IsInfoEnabled {
			get {
				return Provider.IsInfoEnabled;
			}
		}

		public static bool IsWarnEnabled {
			get {
				return Provider.IsWarnEnabled;
			}
		}

		public static bool IsErrorEnabled {
			get {
				return Provider.IsErrorEnabled;
			}
		}

		public static bool IsFatalEnabled {
			get {
				return Provider.IsFatalEnabled;
			}
		}

		public static void Debug (string message)
		{
			Provider.Debug (message);
		}

		public static void Info (string message)
		{
			Provider.Info (message);
		}

		public static void Warn (string message)
		{
			Provider.Warn (message);
		}

		public static void Error (string message)
		{
			Provider.Error (message);
		}

		public static void Fatal (string message)
		{
			Provider.Fatal (message);
		}

		public static void Debug (string message, System.Exception ex)
		{
			Provider.Debug (message, ex);
		}

		public static void Info (string message, System.Exception ex)
		{
			Provider.Info (message, ex);
		}

		public static void Warn (string message, System.Exception ex)
		{
			Provider.Warn (message, ex);
		}

		public static void Error (string message, System.Exception ex)
		{
			Provider.Error (message, ex);
		}

		public static void Fatal (string message, System.Exception ex)
		{
			Provider.Fatal (message, ex);
		}

		/// <summary>
		/// Format arguments are strings only; the format string and the args are passed to the
		/// provider unchanged.
		/// </summary>
		public static void DebugFormat (string format, params string[] args)
		{
			Provider.DebugFormat (format, args);
		}

		public static void InfoFormat (string format, params string[] args)
		{
			Provider.InfoFormat (format, args);
		}

		public static void WarnFormat (string format, params string[] args)
		{
			Provider.WarnFormat (format, args);
		}

		public static void ErrorFormat (string format, params string[] args)
		{
			Provider.ErrorFormat (format, args);
		}

		public static void FatalFormat (string format, params string[] args)
		{
			Provider.FatalFormat (format, args);
		}

		public static void WriteLine (string text)
		{
			Provider.WriteLine (text);
		}

		public static void WriteLine (string format, params string[] args)
		{
			Provider.WriteLine (format, args);
		}
	}
}

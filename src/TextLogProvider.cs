using System;
using System.Text;

namespace VALMEBEX
{
   /// <summary>
   /// Logging provider with in-memory storage.
   /// </summary>
   public class TextLogProvider: LogProvider
   {
      StringBuilder _Text = new StringBuilder();
      /// <summary>
      /// Guards every access to the builder, so concurrent writes do not interleave inside a line
      /// and reads never see a half-appended entry.
      /// </summary>
      object _TextLock = new Object();

      /// <summary>
      /// The entire text block written to the output.
      /// </summary>
      public string Text
      {
         get
         {
            lock (_TextLock)
            {
               // Returns a snapshot. Later writes do not change a string already returned.
               return _Text.ToString();
            }
         }
      }

      /// <summary>
      /// Creates a new provide specifying only <see cref="LogProvider.Level"/>.
      /// </summary>
      public TextLogProvider() : this(LogLevel.Warn) 
      { 
      }

      /// <summary>
      /// Creates a new provide specifying its <see cref="LogProvider.Level"/>.
      /// </summary>
      public TextLogProvider(LogLevel level) 
      {
         Level = level;
      }

      /// <summary>
      /// Writes a string followed by a newline character.
      /// </summary>
      public override void WriteLine(string text)
      {
         lock (_TextLock)
         {
            // Uses "\n" rather than Environment.NewLine, so the stored text has the same line
            // ending on every platform.
            _Text.Append(text + "\n");
         }
      }

      protected override void Log(LogLevel level, string message, Exception ex)
      {
         // The message goes on one line and the exception's text on the following lines. A null
         // exception formats as an empty string, which leaves a trailing empty line.
         Log(level, string.Format("{0}\n{1}", message, ex));
      }

      protected override void Log(LogLevel level, string message)
      {
         // Each entry is prefixed with the level text from GetPrefix, then a space, then the
         // message.
         WriteLine(string.Format("{0} {1}", GetPrefix(level, true), message));
      }
   }
}
